using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A tree: its branches by id (the trunk is id 0), the energy that grows them past their default
/// size, its flower reserve, its bounds, and its life from placement by a Seed through growth to
/// decay. Trees are pooled, spawned from the player's tree prefab, so Setup puts every field back.
/// </summary>
public class Tree : LittleMissBehaviour
{
	const float FINISHED_GROWING_DELAY = 1.5f;
	const float TRUNK_ANGLE_LIMIT = 40f;
	const float SHADOW_ENERGY_RATIO = 0.5f;
	const int MAX_BRANCHES = 400;

	/// <summary>
	/// Mesh copies made by the branches of every tree, destroyed when the last tree goes.
	/// </summary>
	public static List<Mesh> meshesToCleanup = new List<Mesh>();
	static int numTrees;

	/// <summary>
	/// Settings used when neither the zone, the tree node nor the level overrides them.
	/// </summary>
	public TreeParms parms;

	[HideInInspector] public Dictionary<int, TreeBranch> branches = new Dictionary<int, TreeBranch>();
	[HideInInspector] public TreeBranch trunkBranch;
	[HideInInspector] public Tree roots;
	[HideInInspector] public Seed seed;
	[HideInInspector] public Player player;
	[HideInInspector] public Signal onPruned;

	[HideInInspector] public bool placementMode;
	[HideInInspector] public bool brokeThroughSurface;
	[HideInInspector] public bool currentlyGrowing;
	[HideInInspector] public bool finishedGrowing;
	[HideInInspector] public bool isDecaying;
	[HideInInspector] public bool dontResetOnEnable;

	[HideInInspector] public int maxDepth;
	[HideInInspector] public int currMaxDepth;
	[HideInInspector] public int nextOpenBranchID;
	[HideInInspector] public int pollenCount;
	[HideInInspector] public int currentFruitTotal;
	[HideInInspector] public int currentRegularFruitTotal;

	[HideInInspector] public float startTime;
	[HideInInspector] public Vector2 treenglishSwipePower;
	[HideInInspector] public float treenglishSwipeTime;

	TreeParms defaultParms;
	Zone zone;
	Tree mainTree;
	bool planted;
	bool cancelled;
	float energy;
	float heliotropism;
	int randomSeed;
	int fruitReserve;
	int fruitReservePotential;
	int fruitCashedIn;
	float lastGrowingTime;
	float decayEndTime;

	TreeBranch[] branchArray = new TreeBranch[0];
	int branchArrayFrame = -1;
	Bounds fullBounds;
	int fullBoundsFrame = -1;

	//--------------------
	// Setup
	//--------------------
	void Awake()
	{
		defaultParms = parms;
		numTrees++;
	}

	void ResetState()
	{
		branches.Clear();
		branchArray = new TreeBranch[0];
		branchArrayFrame = fullBoundsFrame = -1;
		trunkBranch = null;
		roots = mainTree = null;
		zone = null;
		placementMode = brokeThroughSurface = currentlyGrowing = finishedGrowing = isDecaying = dontResetOnEnable = false;
		planted = cancelled = false;
		currMaxDepth = nextOpenBranchID = pollenCount = currentFruitTotal = currentRegularFruitTotal = 0;
		fruitReserve = fruitReservePotential = fruitCashedIn = 0;
		energy = heliotropism = 0f;
		startTime = lastGrowingTime = Time.time;
		treenglishSwipePower = Vector2.zero;
		treenglishSwipeTime = 0f;
		player = GameState.Instance.player;
	}

	/// <summary>
	/// Right after the pool hands the tree out: takes its settings, places the trunk at the seed
	/// and registers. An auto-grown tree is planted at once.
	/// </summary>
	public void Setup(Seed _seed, Zone _zone, bool autoGrow)
	{
		ResetState();
		seed = _seed;
		zone = _zone != null ? _zone : seed.GetZone();
		TreeNode node = GetTreeNode();
		parms = zone != null && zone.treeParmsOverride != null ? zone.treeParmsOverride
			: node != null && node.treeParms != null ? node.treeParms
			: LevelState.Instance.treeParmsOverride != null ? LevelState.Instance.treeParmsOverride
			: defaultParms;

		Vector3 pos = autoGrow ? seed.fingerPos : seed.transform.position;
		pos.z = 0f;
		float angle = zone != null ? zone.direction : (node != null ? Util.VectorToAngle(pos - node.transform.position) : 0f);
		transform.position = pos;
		transform.rotation = Quaternion.Euler(0f, 0f, angle);
		randomSeed = zone != null && zone.randomSeedOverride >= 0 ? zone.randomSeedOverride
			: parms.randomSeed >= 0 ? parms.randomSeed
			: LevelState.Instance.randomSeedOverride >= 0 ? LevelState.Instance.randomSeedOverride
			: Random.Range(0, 100000);

		SpawnTrunkAndRoots();

		if (autoGrow)
		{
			seed.SetPos(pos);
			brokeThroughSurface = true;
			Planted();
		}
	}

	/// <summary>
	/// A tree placed in the scene rather than planted, whose settings say it grows by itself,
	/// grows where it stands once it starts.
	/// </summary>
	void Start()
	{
		if (seed != null || mainTree != null || !parms.autoGrow) return;
		ResetState();
		randomSeed = Random.Range(0, 100000);
		SpawnTrunkAndRoots();
		brokeThroughSurface = true;
		Planted();
	}

	/// <summary>
	/// Registers the tree (as the white tree when its settings say so) and spawns its trunk, and
	/// its roots when its settings have them.
	/// </summary>
	void SpawnTrunkAndRoots()
	{
		if (parms.isWhite) GameState.Instance.whiteTree = this;
		else GameState.Instance.trees.Add(this);
		SpawnTrunk();
		if (parms.rootsParms != null)
		{
			roots = player.treePrefab.Spawn();
			roots.SetupRoots(this);
		}
	}

	void SetupRoots(Tree main)
	{
		ResetState();
		mainTree = main;
		seed = main.seed;
		zone = main.zone;
		parms = main.parms.rootsParms;
		randomSeed = main.randomSeed + 1;
		transform.position = main.transform.position;
		transform.rotation = main.transform.rotation * Quaternion.Euler(0f, 0f, 180f);
		SpawnTrunk();
	}

	void SpawnTrunk()
	{
		maxDepth = parms.branchParms.branchDepths.Length - 1;
		// branches up to maxDepth take ordered ids (a binary heap below the trunk's 0); the
		// others count on from the first id past the heap
		nextOpenBranchID = (1 << (maxDepth + 1)) - 1;
		Transform container = parms.branchPrefab.Spawn(transform.position, transform.rotation);
		trunkBranch = GetTreeBranch(container.gameObject);
		trunkBranch.Setup(true, this, 0, null);
	}

	/// <summary>
	/// Unity's seeding of the shared random generator from this tree and a branch, so a branch's
	/// rolls come out the same each time.
	/// </summary>
	public void SetRandomSeed(TreeBranch branch)
	{
		Random.seed = randomSeed + branch.id * 997 + branch.depth * 13;
	}

	//--------------------
	// Placement
	//--------------------
	public void StartPlacement()
	{
		placementMode = true;
	}

	public void CancelPlacement()
	{
		placementMode = false;
		cancelled = true;
		RecycleBranches();
		if (roots != null) roots.CancelPlacement();
	}

	public void Planted()
	{
		placementMode = false;
		planted = true;
		startTime = lastGrowingTime = Time.time;
		GameState.Instance.activeTree = this;
		if (roots != null) roots.Planted();
		if (mainTree == null && parms.plantClips.Length > 0 && audio != null)
		{
			audio.PlayOneShot(parms.plantClips[Random.Range(0, parms.plantClips.Length)], 0.5f);
		}
	}

	public bool IsPlanted()
	{
		return planted;
	}

	//--------------------
	// Branches
	//--------------------
	/// <summary>
	/// Every branch, front-packed; callers stop at the first null. Rebuilt once a frame, or when
	/// the count changed.
	/// </summary>
	public TreeBranch[] GetTreeBranches()
	{
		if (branchArrayFrame != Time.frameCount || branchArray.Length != branches.Count)
		{
			branchArray = new TreeBranch[branches.Count];
			branches.Values.CopyTo(branchArray, 0);
			branchArrayFrame = Time.frameCount;
		}
		return branchArray;
	}

	public TreeBranch GetTreeBranch(GameObject obj)
	{
		return obj.GetComponentInChildren<TreeBranch>();
	}

	public TreeBranch GetFirstNonTrunkBranch(bool onRight)
	{
		if (trunkBranch == null) return null;
		foreach (TreeBranch b in trunkBranch.directChildren)
		{
			if (b != null && !b.prunedOff && !b.IsDirectMinibranch() && b.IsRight() == onRight) return b;
		}
		return null;
	}

	public bool CanBranch()
	{
		return planted && !isDecaying && branches.Count < MAX_BRANCHES;
	}

	public Zone GetZone()
	{
		return zone;
	}

	public TreeNode GetTreeNode()
	{
		return seed != null ? seed.GetTreeNode() : null;
	}

	public bool IsFruitTree()
	{
		return mainTree == null && !parms.isRoots && parms.hasFruit && parms.fruitParms != null;
	}

	public bool IsBoosted()
	{
		foreach (TreeBranch b in GetTreeBranches())
		{
			if (b == null) break;
			if (b.boosted) return true;
		}
		return false;
	}

	public bool IsTreeLost()
	{
		return isDecaying || (planted && finishedGrowing && branches.Count <= 1);
	}

	public void OnPruned(TreeBranch branch)
	{
		onPruned.Invoke(branch);
	}

	//--------------------
	// Energy
	//--------------------
	public float GetEnergy()
	{
		return energy;
	}

	/// <summary>
	/// Takes what it can of amount from the tree's energy and returns the part it could not cover.
	/// </summary>
	public float UseEnergy(float amount)
	{
		float used = Mathf.Min(energy, amount);
		energy -= used;
		return amount - used;
	}

	/// <summary>
	/// A pruned branch's energy back to the tree; a branch that grew in shade returns half.
	/// </summary>
	public void AddEnergy(float amount, bool inShadow = false)
	{
		energy += inShadow ? amount * SHADOW_ENERGY_RATIO : amount;
	}

	/// <summary>
	/// On the first level a prune returns double, so the lesson shows; minibranches return only
	/// their own.
	/// </summary>
	public void AddEnergyFirstLevel(float amount, bool onMinibranch)
	{
		AddEnergy(onMinibranch ? amount : amount * 2f);
	}

	public float GetHeliotropism()
	{
		return heliotropism;
	}

	public void AdjustHeliotropism(float amount)
	{
		heliotropism += amount;
	}

	//--------------------
	// Flowers
	//--------------------
	/// <summary>
	/// Counts the flowers a pruned branch could still have grown.
	/// </summary>
	public void FruitReserveAddPotential(TreeBranch branch)
	{
		fruitReservePotential += branch.GetPotentialFruit();
	}

	public void FruitReserveAdd(int amount)
	{
		fruitReserve += amount;
	}

	public bool FruitInReserve()
	{
		return fruitReserve > 0;
	}

	/// <summary>
	/// Takes amount flowers from the reserve; false, taking none, when it holds fewer.
	/// </summary>
	public bool FruitReserveRemove(int amount)
	{
		if (fruitReserve < amount) return false;
		fruitReserve -= amount;
		return true;
	}

	public void UpdateFruitCashedIn(int amount)
	{
		fruitCashedIn += amount;
	}

	//--------------------
	// Bounds
	//--------------------
	/// <summary>
	/// The box around every branch, worked out once a frame.
	/// </summary>
	public Bounds GetFullBounds()
	{
		if (fullBoundsFrame != Time.frameCount)
		{
			fullBounds = new Bounds(transform.position, Vector3.zero);
			foreach (TreeBranch b in GetTreeBranches())
			{
				if (b == null) break;
				if (b.falling || b.recycled) continue;
				fullBounds.Encapsulate(b.GetStartPos());
				fullBounds.Encapsulate(b.GetEndPos());
			}
			fullBoundsFrame = Time.frameCount;
		}
		return fullBounds;
	}

	public bool IsInFullBounds(Bounds bounds)
	{
		return GetFullBounds().Intersects(bounds);
	}

	public Bounds GetCamBounds()
	{
		return GetFullBounds();
	}

	//--------------------
	// Life
	//--------------------
	public void OnWin(float delay)
	{
		StartCoroutine(OnWin_Internal(delay));
	}

	IEnumerator OnWin_Internal(float delay)
	{
		if (delay > 0f) yield return new WaitForSeconds(delay);
		foreach (TreeBranch b in GetTreeBranches())
		{
			if (b == null) break;
			b.OnWin();
		}
	}

	/// <summary>
	/// Pollen on the branches flies to the zone; done when it has landed.
	/// </summary>
	public IEnumerator ReleasePollen(Zone target)
	{
		bool released = false;
		foreach (TreeBranch b in GetTreeBranches())
		{
			if (b == null) break;
			if (!b.HasPollen(target)) continue;
			b.ReleasePollen(target);
			released = true;
		}
		if (released) yield return new WaitForSeconds(4f);
	}

	/// <summary>
	/// The whole tree withers over time: its branches, its seed and its roots; then the tree
	/// recycles its branches and itself. Its flowers leave the score: the ones cashed in for a win
	/// blow away instead of being lost, so the tree takes them off itself.
	/// </summary>
	public void Decay(float time)
	{
		if (isDecaying) return;
		isDecaying = true;
		decayEndTime = Time.time + time;
		player.UpdateFruitScore(-fruitCashedIn);
		foreach (TreeBranch b in GetTreeBranches())
		{
			if (b == null) break;
			b.Decay(time);
		}
		if (seed != null && seed.myTree == this && mainTree == null) seed.Decay(time);
		if (roots != null) roots.Decay(time);
		TreeNode node = GetTreeNode();
		if (node != null && mainTree == null) node.RemoveTree(this);
	}

	/// <summary>
	/// Once its branches are gone the tree goes back to the pool; a withered tree gives its seed
	/// back to its zone or tree node.
	/// </summary>
	void Recycle()
	{
		if (isDecaying && mainTree == null)
		{
			TreeNode node = GetTreeNode();
			if (zone != null) zone.IncrementSeeds();
			else if (node != null) node.IncrementSeeds();
		}
		isDecaying = cancelled = false;
		this.Recycle<Tree>();
	}

	void RecycleBranches()
	{
		foreach (TreeBranch b in GetTreeBranches())
		{
			if (b == null) break;
			b.RecycleMe(true);
		}
	}

	void Update()
	{
		if (placementMode && seed != null)
		{
			Vector3 pos = seed.transform.position;
			pos.z = 0f;
			transform.position = pos;
			if (brokeThroughSurface && trunkBranch != null)
			{
				float angle = Util.VectorToAngle(seed.fingerPos - pos);
				float up = transform.eulerAngles.z;
				Util.SetRotZ(trunkBranch.containerTransform, up + Mathf.Clamp(Mathf.DeltaAngle(up, angle), -TRUNK_ANGLE_LIMIT, TRUNK_ANGLE_LIMIT));
			}
		}

		if ((isDecaying && Time.time >= decayEndTime) || cancelled)
		{
			RecycleBranches();
			if (branches.Count == 0) Recycle();
			return;
		}

		if (!planted || isDecaying) return;
		currentlyGrowing = false;
		foreach (TreeBranch b in GetTreeBranches())
		{
			if (b == null) break;
			if (b.currentlyGrowing) { currentlyGrowing = true; break; }
		}
		if (currentlyGrowing) lastGrowingTime = Time.time;
		finishedGrowing = Time.time - lastGrowingTime > FINISHED_GROWING_DELAY;
	}

	void OnDisable()
	{
		if (GameState.Instance == null) return;
		GameState.Instance.trees.RemoveSwapLast(this);
		if (GameState.Instance.whiteTree == this) GameState.Instance.whiteTree = null;
		if (GameState.Instance.activeTree == this) GameState.Instance.activeTree = null;
	}

	void OnDestroy()
	{
		if (--numTrees > 0) return;
		foreach (Mesh mesh in meshesToCleanup) Destroy(mesh);
		meshesToCleanup.Clear();
	}
}
