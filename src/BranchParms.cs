using UnityEngine;

/// <summary>
/// Growth settings of a tree's branches; the curves are evaluated at the branch depth.
/// </summary>
[System.Serializable]
public class BranchParms : ScriptableObject {

	/// <summary>
	/// Indexed by TreeBranch.GetDepthIndex(), so it needs one entry per depth up to the tree's
	/// maxDepth.
	/// </summary>
	public BranchDepthParms[] branchDepths;

	// size
	public AnimationCurve branchLengths;
	public AnimationCurve branchWidths;
	public AnimationCurve maxLength;
	public AnimationCurve maxWidth;
	public float lengthVariance;
	public float widthVariance;
	public float startThicknessRatio;

	// timing
	public float branchLengthenTimeVariance;
	public float branchSplitTimeRatio = 0.5f;
	public float branchSplitTimeVariance;
	public AnimationCurve extraGrowthAccel;
	public AnimationCurve extraGrowthMaxRate;
	public AnimationCurve extraThickenAccel;
	public AnimationCurve extraThickenMaxRate;

	// branching
	public AnimationCurve branchAngles;
	public float angleRandom;
	public AnimationCurve chanceSkipBranch;
	public AnimationCurve chanceContinueTrunk;
	public bool enableBranchesPerDepth;
	public AnimationCurve branchesPerDepth;
	public int minLengthToSplit;
	public bool useOrderedIDs = true;

	// minibranches
	public int maxMiniBranchesPerBranch;
	public float miniBranchChance;
	public int miniBranchMinDepth;
	public float miniBranchFruitChance;

	// angles
	public float maxAngleRelativeToParent = 45f;
	public float minAngleRelativeToSister = 10f;
	public float ratioOfMaxAngleToStartCurving = 1f;
	public float maxCurveAmount;

	// mesh
	public bool makeLeafBranchesPointy;
	public bool flattenTopOnLengthen;
	public bool snapToParent;
	public bool snapTrunkVertsToGround;

	// audio
	public AudioClip[] branchBreakClips;
	public AudioClip[] pollenClips;
}

/// <summary>
/// Seconds a branch of one depth takes to reach its default length and width.
/// </summary>
[System.Serializable]
public class BranchDepthParms {
	public float growthTime = 1f;
	public float thickenTime = 1f;
}
