using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Tree : LittleMissBehaviour
{
	public static List<Mesh> meshesToCleanup = new List<Mesh>();
	[HideInInspector] public Dictionary<int, TreeBranch> branches = new Dictionary<int, TreeBranch>();
	[HideInInspector] public bool brokeThroughSurface, currentlyGrowing, finishedGrowing, dontResetOnEnable, isDecaying, placementMode;
	[HideInInspector] public int currentFruitTotal, currentRegularFruitTotal, currMaxDepth, maxDepth, nextOpenBranchID, pollenCount;
	[HideInInspector] public Signal onPruned;
	public TreeParms parms;
	[HideInInspector] public Player player;
	[HideInInspector] public Tree roots;
	[HideInInspector] public Seed seed;
	[HideInInspector] public float startTime, treenglishSwipeTime;
	[HideInInspector] public Vector2 treenglishSwipePower;
	[HideInInspector] public TreeBranch trunkBranch;
	public void AddEnergy(float amount, bool inShadow = false) { throw new NotImplementedException("issue 4"); }
	public void AddEnergyFirstLevel(float amount, bool onMinibranch) { throw new NotImplementedException("issue 4"); }
	public void AdjustHeliotropism(float amount) { throw new NotImplementedException("issue 4"); }
	public bool CanBranch() { throw new NotImplementedException("issue 4"); }
	public void CancelPlacement() { throw new NotImplementedException("issue 4"); }
	public void Decay(float time) { throw new NotImplementedException("issue 4"); }
	public bool FruitInReserve() { throw new NotImplementedException("issue 4"); }
	public void FruitReserveAdd(int amount) { throw new NotImplementedException("issue 4"); }
	public void FruitReserveAddPotential(TreeBranch branch) { throw new NotImplementedException("issue 4"); }
	public bool FruitReserveRemove(int amount) { throw new NotImplementedException("issue 4"); }
	public Bounds GetCamBounds() { throw new NotImplementedException("issue 4"); }
	public float GetEnergy() { throw new NotImplementedException("issue 4"); }
	public TreeBranch GetFirstNonTrunkBranch(bool onRight) { throw new NotImplementedException("issue 4"); }
	public Bounds GetFullBounds() { throw new NotImplementedException("issue 4"); }
	public float GetHeliotropism() { throw new NotImplementedException("issue 4"); }
	public TreeBranch GetTreeBranch(GameObject obj) { throw new NotImplementedException("issue 4"); }
	public TreeBranch[] GetTreeBranches() { throw new NotImplementedException("issue 4"); }
	public TreeNode GetTreeNode() { throw new NotImplementedException("issue 4"); }
	public Zone GetZone() { throw new NotImplementedException("issue 4"); }
	public bool IsBoosted() { throw new NotImplementedException("issue 4"); }
	public bool IsFruitTree() { throw new NotImplementedException("issue 4"); }
	public bool IsInFullBounds(Bounds bounds) { throw new NotImplementedException("issue 4"); }
	public bool IsPlanted() { throw new NotImplementedException("issue 4"); }
	public bool IsTreeLost() { throw new NotImplementedException("issue 4"); }
	public void OnPruned(TreeBranch branch) { throw new NotImplementedException("issue 4"); }
	public void OnWin(float delay) { throw new NotImplementedException("issue 4"); }
	public void Planted() { throw new NotImplementedException("issue 4"); }
	public IEnumerator ReleasePollen(Zone zone) { throw new NotImplementedException("issue 4"); }
	public void SetRandomSeed(TreeBranch branch) { throw new NotImplementedException("issue 4"); }
	public void Setup(Seed seed, Zone zone, bool autoGrow) { throw new NotImplementedException("issue 4"); }
	public void StartPlacement() { throw new NotImplementedException("issue 4"); }
	public void UpdateFruitCashedIn(int amount) { throw new NotImplementedException("issue 4"); }
	public float UseEnergy(float amount) { throw new NotImplementedException("issue 4"); }
}
