/*
 * Grows, steers, cuts and tears down one pooled segment of a procedural tree. Its own transform's
 * X and Y scale hold width and length, while a parent container transform carries position and Z
 * angle. Setup resets the pooled state, links the segment into its tree and parent, builds a
 * per-instance mesh, and derives size, timing, colour and id. Update runs timers every frame, but
 * growth, mesh shaping and branching run only on the segment's round-robin frame; LateUpdate
 * steers the angle. Infection, boost and grow permission travel across parent, child and sister
 * links, and pruning returns energy to the tree.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TreeBranch : LittleMissBehaviour {

	//////////////
	// CONSTANTS
	//////////////

	// time
	private const float BOOST_SPREAD_TIME = 0.75f; // time in seconds for boost to completely spread through a branch
	/// <summary>
	/// UpdateRate takes deltaTime / RATE_DECAY_TIME off any rate above 1, so a rate of 1.6 left by
	/// a boost is back to 1 after 0.9 seconds.
	/// </summary>
	private const float RATE_DECAY_TIME = 1.5f; // time in seconds for rate to return to 1
	/// <summary>
	/// Infect lerps from MAX_INFECT_TIME down to MIN_INFECT_TIME as infectDist goes from 0 to this
	/// value; Lerp clamps, so any branch 4 or more units from the direct hit burns for the minimum,
	/// before the level's infectTimeFactor is applied.
	/// </summary>
	private const float DIST_TO_LERP_INFECT = 4f; // distance over which infection time lerps from max to min
	private const float MIN_INFECT_TIME = 0.5f;		// min a branch will burn for after infection
	private const float MAX_INFECT_TIME = 1.66f;	// max a branch will burn for after infection
	/// <summary>
	/// Regrow schedules the next split this much lifeTime after a stump starts growing again;
	/// SetupSize also writes it as the branching time of the hidden red bush branches.
	/// </summary>
	private const float LOCKIN_SPREAD_TIME = 0.1f; // time after which stuff locks in and goes to default state

	// round robin frequency
	private const int ROUND_ROBIN_SIZE = 3; // how many frames apart to run expensive Update() code
	/// <summary>
	/// Tree-to-tree collision checks run only on frames where Time.frameCount modulo 50 equals id
	/// modulo 50.
	/// </summary>
	private const int INTRATREE_ROUND_ROBIN_SIZE = 50; // how many frames apart to run expensive cross-Tree Update() code
	/// <summary>
	/// Red infection checks run only on frames where Time.frameCount modulo 64 equals id modulo 64.
	/// </summary>
	private const int RED_ROUND_ROBIN_SIZE = 64; // how many frames apart to run expensive red Update() code

	// debounce
	private const float BREAK_SOUND_DEBOUNCE = 0.4f; // rate at which to play flower break sound
	/// <summary>
	/// Both timestamps these debounce are static, so the gap applies across every branch at once,
	/// not per branch.
	/// </summary>
	private const float POLLEN_SOUND_DEBOUNCE = 1f; // rate at which to play pollen sound

	// angle
	private const float AVOID_TIME = 0.5f; // time before an avoid angle is released
	/// <summary>
	/// UpdateAngle drops an attract or avoid target once this long has passed since the last
	/// Attract or Avoid call, so a target lasts only while callers keep refreshing it.
	/// </summary>
	private const float ATTRACT_TIME = 0.25f; // time before an attract angle is released
	private const float TAPER_FACTOR = 0.25f;

	// misc
	private const float PRUNE_DEBOUNCE_TIME = 0.25f; // time before a stump can be pruned again
	/// <summary>
	/// UpdateShrink removes SHRINK_RATE of length and a tenth of it of width per second of
	/// lifeTime, clamping both at 0.
	/// </summary>
	private const float SHRINK_RATE = 2f;
	/// <summary>
	/// StumpMe arms regrowTimer with REGROW_DELAY on trees whose parms allow regrowth, else with
	/// RED_REGROW_DELAY on red trees; other stumps get no timer.
	/// </summary>
	private const float REGROW_DELAY = 1f; // delay before a pruned stump starts growing again
	private const float RED_REGROW_DELAY = 7f;
	private const float SMOG_TIME = 0.2f;
	/// <summary>
	/// Red bush branches shallower than this depth are hidden by SetupColor, sized to full default
	/// at setup, and excluded from growth and pruning.
	/// </summary>
	private const int RED_DISPLAY_DEPTH = 4; // for seeing the red spread within a tree
	/// <summary>
	/// UpdateColors blends toward the boost colour by 1 - boostColorTimer / this, so with 0.25 s
	/// left the blend target is halfway to the boost colour.
	/// </summary>
	private const float BOOST_COLOR_LERP_TIME = 0.5f; // time for boost color to linearly lerp
	/// <summary>
	/// OnWin sets winColorTimer to this and tweens the mesh to winColor over the same time; while
	/// it runs, UpdateColors skips its other colour rules and CanInfect refuses.
	/// </summary>
	private const float WIN_COLOR_TIME = 1.33f; // duration of the win color
	/// <summary>
	/// FruitManagerThrottle holds back a spawn until a random delay in this range has passed since
	/// the last fruit spawned by any branch; on the first level RunSpawnFruit widens the range to
	/// 0.5–1 s.
	/// </summary>
	private const float MIN_FRUIT_SPAWN_TIME = 0.125f;
	private const float MAX_FRUIT_SPAWN_TIME = 0.2f;
	private const float maxSlope = 0.5f;

	///////////
	// PUBLIC
	///////////

	private Vector2[] meshVertexOffsets;
	/// <summary>
	/// localEndPos is the default mesh's vertex 7 and localStartPos stays at zero, so the recorded
	/// vertex offsets equal each vertex's local XY; trunk curving runs its bezier between these two
	/// points.
	/// </summary>
	private Vector3 localEndPos;
	private Vector3 localStartPos = Vector3.zero;

	// color
	public Color baseColor;
	public Color infectColor;
	public Color fallColor;
	public Color slowColor;
	public Color boostColor;
	public Color attractColor;
	public Color fallbackDefaultColor;
	public Color secretColor;
	public Color decayColor;
	public Color winColor;

	// mesh
	public Mesh defaultMesh;

	// id
	public int id;
	/// <summary>
	/// roundRobinID, redRoundRobinID and intraTreeRoundRobinID are the id modulo the matching cycle
	/// size, set in SetupID.
	/// </summary>
	private int roundRobinID;
	[HideInInspector] public Transform containerTransform;
	/// <summary>
	/// A negative cache means unknown: the width and length getters reread the transform's local
	/// scale, and LateUpdate resets both each frame so scale changes made elsewhere are picked up.
	/// </summary>
	private float cachedLength = -1f;
	private float cachedWidth = -1f;
	private Color lastSetColor = Color.black;

	// status
	[HideInInspector] public bool currentlyGrowing = false;
	/// <summary>
	/// Reset clears every status flag when the branch is taken from the pool; prunedOff marks a
	/// branch cut away from its tree, and StumpMe clears it again on the remaining stump so that
	/// stays live.
	/// </summary>
	[HideInInspector] public bool prunedOff = false;
	[HideInInspector] public bool infected = false;
	[HideInInspector] public bool fullyInfected = false;
	[HideInInspector] public bool boosted = false;
	[HideInInspector] public bool thickened = false;
	[HideInInspector] public bool shrinking = false;
	[HideInInspector] public bool shriveling = false;
	[HideInInspector] public bool recycled = false;
	[HideInInspector] public bool spawningFruit = false;
	[HideInInspector] public bool falling = false;
	[HideInInspector] public bool attracted = false;
	[HideInInspector] public bool avoided = false;
	[HideInInspector] public bool hitObstacle = false;

	// heirarchy
	[HideInInspector] public TreeBranch parentBranch = null;
	/// <summary>
	/// sisterBranch is found lazily in Update and stays null for solo branches; it drives minimum
	/// angle spacing, faster growth after the sister is cut, and the spread of infection and boost.
	/// </summary>
	[HideInInspector] public TreeBranch sisterBranch = null;
	/// <summary>
	/// directChildren holds every branch set up with this one as parent, including minibranches,
	/// continued trunks and a reflection branch; RemoveChild swap-removes, so order is not kept.
	/// </summary>
	[HideInInspector] public List<TreeBranch> directChildren;
	/// <summary>
	/// Rebuilt by UpdateFruitBearingChildren from the whole subtree plus this branch, holding those
	/// whose CanSpawnFruit passed at that moment.
	/// </summary>
	private List<TreeBranch> allFruitBearingChildren;
	[HideInInspector] public Tree tree = null;

	// spring
	[HideInInspector] public float lengthenTime;
	/// <summary>
	/// lengthenTime and thickenTime are the seconds of lifeTime the timed phase takes to reach
	/// default length and width; both are divided by growthRateFactor in SetupGrowthAndThickenTime.
	/// </summary>
	[HideInInspector] public float thickenTime;
	private BranchParms branchParms;
	/// <summary>
	/// Default sizes are reached by timed growth alone; maxLength and maxWidth cap further growth
	/// that is paid for with tree or growth-node energy. area caches GetArea.
	/// </summary>
	private float defaultMaxLength, defaultMaxWidth, area;
	[HideInInspector] public float maxWidth { get; private set; }
	private float maxLength, startLength, startWidth;
	/// <summary>
	/// Acceleration and top speed of the energy-paid growth phase, read from depth curves and
	/// scaled by growthRateFactor.
	/// </summary>
	private float extraGrowthAccel, extraGrowthMaxRate, extraThickenAccel, extraThickenMaxRate;
	/// <summary>
	/// Once GetArea computes an area while the branch is not growing, this stays set and the stored
	/// area is returned from then on.
	/// </summary>
	private bool isFinalArea = false;
	public int depth = 0;
	private Color defaultColor, currColor, lastSetBoostColor;
	/// <summary>
	/// Growth multiplier. A boost sets it above 1, and it decays back to 1 at 1/RATE_DECAY_TIME per
	/// second. Shadow applies 0.8 once the rate is back to 1 or below.
	/// </summary>
	[HideInInspector] public float rate = 1f;
	[HideInInspector] public float growthRate = 1f;
	/// <summary>
	/// canGrow is cleared by Stop, infection, pruning and decay; Regrow and UpdateCanGrow can set
	/// it again.
	/// </summary>
	private bool canGrow = true;
	private bool canPrune = true;
	private bool canInfect = true;
	/// <summary>
	/// A stump never lengthens or branches and only thickens, until Regrow clears the flag.
	/// </summary>
	private bool isStump = false;
	private bool isRight = true;
	/// <summary>
	/// A direct minibranch attaches at parentOffset along its parent and follows the parent's
	/// curve, instead of sitting at the parent's end point.
	/// </summary>
	private bool directMinibranch = false;
	private bool hasSpawnerBranchSpawnedFruit = false;
	/// <summary>
	/// Counts pending god-ray bonus fruit in RunSpawnFruit: it starts at 1, each god-ray fruit uses
	/// one and each reserve fruit adds one.
	/// </summary>
	private int bonusFruitToSpawn = 1;
	/// <summary>
	/// Solo branches never look up a sister; Branch sets this for every child spawned when a side
	/// was skipped or the trunk continued.
	/// </summary>
	private bool solo = false;
	private Vector3 startScale, startLocalPos;
	private float infectDir = 1f;
	/// <summary>
	/// Fraction along the parent where this branch's container is placed; Setup replaces -1 with
	/// the tree's trunkTopOffset.y.
	/// </summary>
	[HideInInspector] public float parentOffset;
	/// <summary>
	/// Level or chapter speed multiplier: lengthen and thicken times are divided by it and extra
	/// growth rates multiplied, so 2 makes a branch grow twice as fast.
	/// </summary>
	private float growthRateFactor = 1f;

	// fruit
	[HideInInspector] public List<Fruit> myFruit;

	// destroy
	private LTDescr fallMoveLT;
	/// <summary>
	/// Tweens started by Fall; Stop cancels every tween on the container, these included.
	/// </summary>
	private LTDescr fallRotLT;

	// angle
	private float avoidSmoothTime = 1f;

	// shadow
	private List<Shadow> shadows;

	// god ray
	private GodRay godRay;

	// used for dictating which branches run red infection checks for any given frame
	private int redRoundRobinID;

	// used for dictating which branches have to check tree collisions for any given frame
	private int intraTreeRoundRobinID;

	// angle
	[HideInInspector] public float currAngle;
	/// <summary>
	/// Zero means no target: UpdateAngle only steers toward a non-zero attract or avoid angle, so a
	/// request for exactly 0 degrees is treated as none.
	/// </summary>
	private float avoidAngle, attractAngle;
	/// <summary>
	/// Time.time of the last Attract or Avoid call, compared against ATTRACT_TIME and AVOID_TIME.
	/// </summary>
	private float lastAvoidTime, lastAttractTime;

	// score
	[HideInInspector] public float extraEnergyUsed;

	// position
	private Vector3 startPos, midPos, endPos;

	// branching
	private float lifeTime, branchingTime;
	/// <summary>
	/// Set when Branch runs so a branch splits once; Regrow clears it so a regrown stump can split
	/// again.
	/// </summary>
	private bool hasBranched;
	/// <summary>
	/// Update stores lifeTime here after each round-robin turn, so growth and shrink use the
	/// lifeTime elapsed since the last turn, including frames this branch skipped.
	/// </summary>
	private float lastLifeTime;
	/// <summary>
	/// ratioOfDefault* track progress 0 to 1 through the timed growth phase; ratioOfMax* are
	/// current size over the energy cap and feed mesh curving and the children's curve weight.
	/// </summary>
	private float ratioOfDefaultMaxLength, ratioOfDefaultMaxWidth;
	[HideInInspector] public float ratioOfMaxLength, ratioOfMaxWidth;
	/// <summary>
	/// Current speed of energy-paid lengthening and thickening; it ramps up by the extra accel each
	/// turn and is capped.
	/// </summary>
	private float currGrowthRate, currThickenRate;
	/// <summary>
	/// Seconds of lifeTime a minibranch waits before growing; also added to its branching time.
	/// </summary>
	private float growthDelay;

	// time
	private float pruneDebounceTimer;
	/// <summary>
	/// Each timer counts down in UpdateTimers on real deltaTime and fires its action once when it
	/// crosses zero.
	/// </summary>
	private float fallRecycleTimer;
	private float fallDecayTimer;
	private float regrowTimer;
	private float smogTimer;
	private float boostSpreadTimer;
	/// <summary>
	/// infectTimer counts down from infectTime; UpdateInfect turns their ratio into the colour
	/// blend and FinishInfect runs at zero.
	/// </summary>
	private float infectTimer, infectTime;

	// mesh
	private Mesh mesh;
	/// <summary>
	/// Untouched copy of the default mesh vertices, used by SetupMesh to undo the reshaping of the
	/// instance's previous use.
	/// </summary>
	private Vector3[] defaultMeshVertices;
	private Vector3[] meshVertices;
	/// <summary>
	/// Vertex indices that the corner getters read; SetupMesh sets bottom-left 12, bottom-right 6,
	/// top-left 9 and top-right 11.
	/// </summary>
	private int bottomLeftVertexIndex, bottomRightVertexIndex, topLeftVertexIndex, topRightVertexIndex;
	/// <summary>
	/// Set by UpdateMesh when the angle to the parent or to the children passes the curve
	/// threshold; GetPos and minibranch placement then follow the bezier.
	/// </summary>
	[HideInInspector] public bool isCurving;
	/// <summary>
	/// Bezier end and control points written by UpdateMesh for the vertex it is moving; the curve
	/// point getters read whatever the last pass left.
	/// </summary>
	private Vector3 curveLeftStartPos;
	private Vector3 curveLeftControlPos1, curveLeftControlPos2;
	private Vector3 curveLeftEndPos;
	private Vector3 curveRightStartPos;
	private Vector3 curveRightControlPos1, curveRightControlPos2;
	private Vector3 curveRightEndPos;
	/// <summary>
	/// Vertex colour buffer shared with the colour helpers, which fill it and write it back to the
	/// mesh.
	/// </summary>
	private Color32[] meshColors;

	// recycle
	private bool markedForRecycle = false;

	// reflect
	private TreeBranch reflectionBranch;
	/// <summary>
	/// Growth node whose energy this branch spends while boosted; null when not boosted.
	/// </summary>
	private GrowthNode myGrowthNode;
	[HideInInspector] public WindVolume windVolume;
	private Obstacle reflectionObstacle;
	[HideInInspector] public FlowVolume flowVolume;

	// infect
	private float infectDist;
	/// <summary>
	/// Branch colour when infection began; UpdateColors lerps from it to infectColor.
	/// </summary>
	private Color infectStartColor;

	// pollen
	private PollenEffect pollenEffect;

	// info
	private int currBranchesAtDepth = 1;
	/// <summary>
	/// Result of GetMaxBranchesPerDepth, cached so its random rounding is drawn once per branch; -1
	/// until then. currBranchesAtDepth counts this branch and its same-depth ancestors.
	/// </summary>
	private int maxBranchesAtDepth = -1;

	// fruit spawn
	private float minFruitSpawnTime, maxFruitSpawnTime;

	// ratio
	private float infectRatio, attractRatio;

	// color
	private float boostColorTimer = 0f;
	/// <summary>
	/// decayColorTimer counts down over decayColorDuration, both set to half the decay time in
	/// Decay_Internal.
	/// </summary>
	private float decayColorTimer = 0f;
	private float decayColorDuration = 0f;
	private bool attractHighlight = false;
	/// <summary>
	/// UpdateColors runs only on round-robin frames, so it measures its own step in Time.time since
	/// its last call.
	/// </summary>
	private float lastColorUpdateTime;
	/// <summary>
	/// While positive, UpdateColors only ticks this down; it is copied from the parent at setup so
	/// new growth during a win shows the same colour.
	/// </summary>
	[HideInInspector] public float winColorTimer = 0f;
	/// <summary>
	/// A branch born during a win copies its parent's colour on each colour update until the timer
	/// runs out.
	/// </summary>
	private bool bornDuringWin = false;

	// wind
	private float angleBeforeWind;
	/// <summary>
	/// Gust set by Wind: -1 in windStartTime means none, and UpdateAngle plays the gust and resets
	/// all four fields to -1 when it ends.
	/// </summary>
	private float windTargetAngle;
	private float windStartTime;
	private float windDuration;

	// swipe
	private float angleBeforeSwipe;
	private float swipeTargetAngle;
	private float swipeStartTime;
	private float swipeDuration;

	// sound
	private static float lastBreakSoundTime = 0f;
	/// <summary>
	/// Static so that break and pollen sounds are debounced across all branches at once.
	/// </summary>
	private static float lastPollenSoundTime = 0f;

	// color
	private static Color branchFadeColor = new Color(1f, 1f, 1f, 0f);

	// fruit spawn
	private static float lastFruitSpawnTime = 0f;

	// fall
	private static float branchFallTime_Short = 0.75f;
	/// <summary>
	/// Fall uses branchFallTime, or branchFallTime_Short for a short fall, and sets the recycle
	/// timer to the same time.
	/// </summary>
	private static float branchFallTime = 4.25f;
	private static float branchFallTime_Long = 6f;

	// god ray fruit candidates
	List<TreeBranch> branchesInGodRay;
	float topVertsAngle;

	/// <summary>
	/// Left and right vertex index pairs of the mesh; pair 0 is the two bottom corners, which
	/// FlareTrunk widens, while variation and curving move only pairs 1 onward.
	/// </summary>
	private static readonly int[][] meshVertexPairs = new int[][] {
		new int[]{12, 6}, new int[]{5, 4}, new int[]{2, 1}, new int[]{ 0, 3 }
	};

	/// <summary>
	/// Vertices PruneTopMesh treats as the cap and gives the top edge slope; the top-left and
	/// top-right corners and vertex 7 are among them.
	/// </summary>
	private static readonly int[] meshCapVertices = new int[] {
		9, 8, 7, 10, 11
	};

	////////////////
	// INIT METHODS
	////////////////

	void Awake () {
		// Runs once per instance: the branch's own transform holds size while its parent, the
		// container, is moved and rotated. Scale, local position and the mesh copy are captured
		// here so Reset and SetupMesh can restore them on each reuse.
		containerTransform = transform.parent;
		myFruit = new List<Fruit>(3);
		startScale = transform.localScale;
		startLocalPos = transform.localPosition;
		// currColor has not been set yet, so these start from its initial value until SetupColor
		// runs.
		defaultColor = lastSetColor = GetColor();
		lastSetBoostColor = boostColor;
		directChildren = new List<TreeBranch>(3);
		shadows = new List<Shadow>(5);

		renderer.sortingLayerName = "Tree";
		renderer.sortingOrder = 0;

		CacheMesh();
	}

	void OnEnable() {

	}

	// called when pulled out of pool
	private void Reset() {
		// Setup calls this first, so every flag, timer, list, link and size from the instance's
		// last use is cleared before the new values are derived.
		shriveling
			= shrinking
			= thickened
			= boosted
			= fullyInfected
			= infected
			= prunedOff
			= currentlyGrowing
			= avoided
			= hitObstacle
			= attracted
			= falling
			= spawningFruit
			= recycled
			= false;

		// A reused branch shows again and draws at its start order, whatever its last tree did.
		renderer.enabled = true;
		renderer.sortingOrder = 0;

		sisterBranch = null;
		directChildren.Clear();
		// Fresh lists are allocated for the fruit candidates and the god-ray scratch on each
		// reuse.
		allFruitBearingChildren = new List<TreeBranch>(50);
		branchesInGodRay = new List<TreeBranch>(50);

		// -1 makes the width and length getters reread the restored scale.
		cachedWidth = cachedLength = -1f;

		defaultMaxWidth = defaultMaxLength = 0f;
		maxWidth = 0f;
		maxLength = 0f;
		startWidth = startLength = 0f;
		area = 0f;
		extraGrowthAccel
			= extraGrowthMaxRate
			= extraThickenAccel
			= extraThickenMaxRate
			= 0f;
		isFinalArea = false;

		rate = 1f;
		canGrow
			= canPrune
			= canInfect
			= true;
		isStump = false;
		isRight = true;
		solo
			= hasSpawnerBranchSpawnedFruit
			= directMinibranch
			= false;
		bonusFruitToSpawn = 1;

		myFruit.Clear();
		parentBranch = null;
		// The container leaves any old parent and returns to the origin at unit scale; SetParent
		// attaches it again during Setup.
		containerTransform.parent = null;
		branchParms = null;
		containerTransform.localScale = Vector3.one;
		containerTransform.position = Vector3.zero;
		tree = null;
		parentOffset = 0f;
		transform.localScale = startScale;
		transform.localPosition = startLocalPos;
		lengthenTime = 0f;
		id = 0;
		fallMoveLT = fallRotLT = null;

		shadows.Clear();
		godRay = null;
		redRoundRobinID = 0;
		intraTreeRoundRobinID = 0;

		currAngle
			= attractAngle
			= avoidAngle
			= lastAttractTime
			= lastAvoidTime
			= 0f;

		extraEnergyUsed = 0f;

		startPos
			= midPos
			= endPos
			= Vector3.zero;

		lifeTime
			= branchingTime
			= 0f;
		hasBranched = false;
		lastLifeTime = 0f;

		ratioOfDefaultMaxLength
			= ratioOfDefaultMaxWidth
			= 0f;

		ratioOfMaxLength
			= ratioOfMaxWidth
			= 0f;

		currGrowthRate
			= currThickenRate
			= 0f;

		growthDelay = 0f;

		pruneDebounceTimer
			= fallRecycleTimer
			= fallDecayTimer
			= regrowTimer
			= smogTimer
			= boostSpreadTimer
			= infectTimer
			= 0f;
		infectTime = 0f;

		isCurving = false;
		markedForRecycle = false;
		reflectionBranch = null;
		myGrowthNode = null;
		windVolume = null;
		reflectionObstacle = null;
		flowVolume = null;
		infectDist = 0f;
		infectDir = 1f;
		pollenEffect = null;
		currBranchesAtDepth = 1;
		maxBranchesAtDepth = -1;
		minFruitSpawnTime = MIN_FRUIT_SPAWN_TIME;
		maxFruitSpawnTime = MAX_FRUIT_SPAWN_TIME;
		avoidSmoothTime = 1f;

		infectRatio
			= attractRatio
			= 0f;

		attractHighlight = false;

		decayColorTimer = 0f;
		lastColorUpdateTime = 0f;
		winColorTimer = 0f;
		bornDuringWin = false;

		// -1 marks no pending wind or swipe motion; UpdateAngle compares windStartTime against -1.
		windDuration
			= windStartTime
			= windTargetAngle
			= angleBeforeWind
			= -1f;

		swipeDuration
			= swipeStartTime
			= swipeTargetAngle
			= angleBeforeSwipe
			= -1f;
	}

	/// <summary>
	/// Each step feeds the next: tree and parms must exist before SetParent attaches the container,
	/// and the parent link before colour, id and boost are read from it. The id is needed before
	/// AddChild and the round-robin slots, and growth time and size before SetupBranchingTime.
	/// Positions are refreshed at the end so collisions and children see the new branch at once,
	/// and top pieces pass prunedOff so their copied mesh is kept.
	/// </summary>
	public void Setup (
		bool _isRight,
		Tree _tree,
		int _depth,
		TreeBranch _parentBranch,
		float _parentOffset = -1f,
		bool _minibranch = false,
		bool _solo = false,
		float _delay = 0f,
		bool _prunedOff = false)
	{
		Reset();
		isRight = _isRight;
		solo = _solo;
		tree = _tree;
		branchParms = tree.parms.branchParms;
		depth = _depth;
		// -1 selects the tree's trunk top offset, the spot every non-minibranch child takes along
		// its parent.
		parentOffset = _parentOffset == -1f ? tree.parms.trunkTopOffset.y : _parentOffset;
		directMinibranch = _minibranch;
		growthDelay = _delay;
		prunedOff = _prunedOff;
		// Spawn already rotated the container, so its Z angle is the starting angle.
		currAngle = containerTransform.eulerAngles.z;

		SetParent(_parentBranch);

		if (!prunedOff) {
			SetupMesh();
		}

		SetupColor();
		SetupID();

		if (parentBranch != null) {
			parentBranch.AddChild(this);
		}

		// Seeds the random draws for size, timing and branching from this branch via the tree.
		tree.SetRandomSeed(this);
		// Counts this branch plus its unbroken chain of same-depth ancestors, as the
		// branchesPerDepth rule needs.
		currBranchesAtDepth = GetCurrBranchesAtDepth(depth);

		SetupGrowthAndThickenTime();
		SetupSize();
		SetupBranchingTime();
		SetupBoost();
		
		// Restores the local position, then places the container on its parent and caches start,
		// middle and end, so collision and fruit code see the branch this frame.
		transform.localPosition = startLocalPos;
		UpdateRelativeToParent(true);
		UpdateCachedPositions();

		// A young branch of a tree that has just started picks up the tree's swipe right away.
		HandleTreenglishSwipe();

		// Every branch on a fruit tree starts the spawn coroutine; RunSpawnFruit itself exits
		// early for depths that do not act as spawners.
		if (tree.IsFruitTree()) {
			StartCoroutine(RunSpawnFruit());
		}

		// lastLifeTime starts at 0 so the first growth turn counts all lifeTime since setup.
		lastLifeTime = 0f;
	}

	/// <summary>
	/// defaultColor is picked by the first rule that matches: roots or white trees are white; after
	/// the first star, a child of a white parent stays white; red trees get a fixed red and start
	/// fully infected; anything else uses baseColor. The shown colour starts as the parent's
	/// current colour, and UpdateColors later drifts it toward defaultColor.
	/// </summary>
	private void SetupColor() {
		lastColorUpdateTime = Time.time;

		if (tree.parms.isRoots || tree.parms.isWhite) {
			defaultColor = Color.white;

		} else if (LevelState.Instance.postCivTouchedFirstStar && parentBranch != null 
			&& parentBranch.GetColor() == Color.white) {
			defaultColor = Color.white;

		} else if( tree.parms.isRed ) {
			defaultColor = new Color(240 / 255f, 0f, 0f);
			// Red branches count as infected from birth, so CanInfect rejects them and Update runs
			// their red spread checks.
			fullyInfected = infected = true;

			if (tree.parms.isBush && depth < RED_DISPLAY_DEPTH) {
				// Shallow red bush branches are not drawn.
				renderer.enabled = false;
			}

		} else {
			defaultColor = baseColor;
		}
		
		lastSetColor = defaultColor;

		if (parentBranch != null) {
			SetColor(parentBranch.GetColor());
			// A branch born while its parent still shows the win colour inherits the remaining win
			// time.
			if (parentBranch.winColorTimer > 0f) {
				bornDuringWin = true;
				winColorTimer = parentBranch.winColorTimer;
			}
		} else {
			SetColor(defaultColor);
		}
	}

	/// <summary>
	/// Default sizes come from depth curves with symmetric random variance; widths are scaled by
	/// 1.25, which GetArea divides back out. With a branch length curve value of 1 and length
	/// variance 0.1, defaultMaxLength falls between 0.9 and 1.1.
	/// </summary>
	private void SetupSize() {
		float WORLD_TO_MESH_SCALE_RATIO = 1.25f;

		defaultMaxLength = branchParms.branchLengths.Evaluate(depth);
		defaultMaxLength *= 1f + Random.Range(-branchParms.lengthVariance, branchParms.lengthVariance);
		defaultMaxWidth = WORLD_TO_MESH_SCALE_RATIO * branchParms.branchWidths.Evaluate(depth);
		defaultMaxWidth *= 1f + Random.Range(-branchParms.widthVariance, branchParms.widthVariance);


		// MAX LENGTH //////////////////

		maxLength = branchParms.maxLength.Evaluate(depth);

		// ROOT LENGTH ADJUST
		if (tree.parms.isRoots && isTrunk) {
			// Applied after the variance, so a root trunk's default length is exactly 0.15.
			defaultMaxLength = 0.15f;
		}


		// MAX WIDTH /////////////////

		maxWidth = WORLD_TO_MESH_SCALE_RATIO * branchParms.maxWidth.Evaluate(depth);


		// START SIZE ///////////////////

		startLength = 0f;
		startWidth = branchParms.startThicknessRatio * defaultMaxWidth;

		// Instant trees show full default size at once; others start at zero length and
		// startThicknessRatio of their default width.
		if (tree.parms.instant) {
			transform.localScale = new Vector3(defaultMaxWidth, defaultMaxLength, 1f);
		} else {
			transform.localScale = new Vector3(startWidth, startLength, 1f);
		}

		// The timed growth ratios resume from the start size; with startLength 0 the length ratio
		// starts at 0.
		ratioOfDefaultMaxLength = startLength / defaultMaxLength;
		ratioOfDefaultMaxWidth = startWidth / defaultMaxWidth;

		// SPECIAL CASE FOR RED BUSH ////////

		if (tree.parms.isRed && tree.parms.isBush && depth < RED_DISPLAY_DEPTH) {
			// Shallow red bush branches start at full default size; ShouldUpdateGrowth keeps them
			// from growing further.
			startLength = defaultMaxLength;
			startWidth = defaultMaxWidth;
			transform.localScale = new Vector3(startWidth, startLength, 1f);
			branchingTime = LOCKIN_SPREAD_TIME;
		}
	}

	/// <summary>
	/// A branch splits when lifeTime reaches a fraction of its lengthen time, jittered by the split
	/// variance and pushed back by any growth delay. For a trunk with lengthenTime 5 and length 0
	/// the fraction is 0.4, giving 2 seconds before variance; a trunk already partly grown
	/// subtracts its grown fraction, and Max keeps the result from going negative.
	/// </summary>
	public void SetupBranchingTime() {
		float parentRatio = isTrunk ? length / defaultMaxLength : 0f;
		float branchSpawnRatio = branchParms.branchSplitTimeRatio;
		if (isTrunk) {
			branchSpawnRatio = 0.40f;

			if (LevelState.Instance.isTeaser) {
				branchSpawnRatio = 0.2f;
			}
		}

		branchingTime = Mathf.Max(0f, lengthenTime * (branchSpawnRatio - parentRatio));
		branchingTime *= Random.Range(1f - branchParms.branchSplitTimeVariance, 1f + branchParms.branchSplitTimeVariance);
		branchingTime += growthDelay;
	}

	/// <summary>
	/// The per-instance mesh is reset to the default vertices, given random variation and, for a
	/// rootless branch, a flared base. Offsets are recorded before MakePointy, so UpdateMesh can
	/// later lerp the pointed tip back toward these un-pointed offsets.
	/// </summary>
	private void SetupMesh() {

		// Marks the mesh for frequent vertex updates, which UpdateMesh and the cut reshaping
		// perform.
		mesh.MarkDynamic();

		// reset variables
		for (int i = 0; i < meshVertices.Length; i++) {
			meshVertices[i] = defaultMeshVertices[i];
		}

		bottomLeftVertexIndex = 12;
		bottomRightVertexIndex = 6;
		topLeftVertexIndex = 9;
		topRightVertexIndex = 11;
		localEndPos = meshVertices[7];

		AddMeshVariation();

		// flare trunk out at start
		if (parentBranch == null) {
			FlareTrunk();
		}

		for (int i = 0; i < meshVertices.Length; i++) {
			meshVertexOffsets[i] = (Vector2)(meshVertices[i] - localStartPos);
		}

		MakePointy();
		mesh.vertices = meshVertices;
	}

	/// <summary>
	/// Assigning the shared default mesh and then reading meshFilter.mesh makes Unity give this
	/// instance its own copy, which is registered for cleanup. Its vertices are copied once so
	/// SetupMesh can restore them on every reuse.
	/// </summary>
	private void CacheMesh() {
		meshFilter.sharedMesh = defaultMesh;

		mesh = meshFilter.mesh;
		Tree.meshesToCleanup.Add(mesh);

		meshVertices = mesh.vertices;
		meshColors = mesh.colors32;

		meshVertexOffsets = new Vector2[mesh.vertexCount];
		defaultMeshVertices = new Vector3[meshVertices.Length];

		for (int i = 0; i < meshVertices.Length; i++) {
			defaultMeshVertices[i] = meshVertices[i];
		}
	}

	/// <summary>
	/// Pushes the base pair outward and lowers the inner pairs so the trunk widens at the ground.
	/// Ranges depend on chapter, checked in order with chapter index 2 first, and teaser levels
	/// replace every range with fixed values. An offset of 0.2 on the first pair moves its left
	/// vertex 0.2 left and its right 0.2 right, widening the base by 0.4.
	/// </summary>
	private void FlareTrunk() {
		float flareOffset;

		// outer-most piece: x == -0.4, 1.1
		flareOffset = Random.Range(0.15f, 0.33f);
		if (GameState.Instance.chapterIndex == 2) {	
			flareOffset = Random.Range(0.08f, 0.15f);
		} else if (GameState.Instance.IsCivEnd()) {
			flareOffset = Random.Range(0.05f, 0.1f);
		} else if (GameState.Instance.chapterIndex == 3
			|| GameState.Instance.chapterIndex == 4) {
			flareOffset = Random.Range(0.125f, 0.25f);
		}

		if (LevelState.Instance.isTeaser) {
			flareOffset = 0.35f;
		}

		meshVertices[meshVertexPairs[0][0]].x -= flareOffset;
		meshVertices[meshVertexPairs[0][1]].x += flareOffset;

		// next: x == -0.25, 0.7
		flareOffset = Random.Range(0.1f, 0.14f);
		if (LevelState.Instance.isTeaser) {
			flareOffset = 0.2f;
		}
		meshVertices[meshVertexPairs[1][0]].x -= flareOffset;
		meshVertices[meshVertexPairs[1][1]].x += flareOffset;

		// next: x == -0.914, 0.92
		flareOffset = Random.Range(0.015f, 0.033f);
		if (LevelState.Instance.isTeaser) {
			flareOffset = 0.05f;
		}
		meshVertices[meshVertexPairs[2][0]].x -= flareOffset;
		meshVertices[meshVertexPairs[2][1]].x += flareOffset;

		// raise up inner pieces: y == 1.04 and 1.23
		flareOffset = Random.Range(0.05f, 0.15f);
		if (LevelState.Instance.isTeaser) {
			flareOffset = 0.13f;
		}
		// One random drop lowers pair 1 and, outside teasers, pair 2 by the same amount; teasers
		// drop pair 2 by 0.25 instead.
		meshVertices[meshVertexPairs[1][0]].y -= flareOffset; // left
		meshVertices[meshVertexPairs[1][1]].y -= flareOffset; // right
		if (LevelState.Instance.isTeaser) {
			flareOffset = 0.25f;
		}
		meshVertices[meshVertexPairs[2][0]].y -= flareOffset; // left
		meshVertices[meshVertexPairs[2][1]].y -= flareOffset; // right
	}

	/// <summary>
	/// In 70% of cases each side pair above the base gets one random shift, applied to its left and
	/// right vertex independently with a 60% chance each; when both move the segment shifts, when
	/// one moves it widens or narrows.
	/// </summary>
	private void AddMeshVariation() {
		// do nothing
		if (Random.value < 0.3f) {
			return;
		}

		for (int i = 1; i < meshVertexPairs.Length; i++) {
			Vector3 diff = new Vector3(
				Random.Range(-0.065f, 0.065f),
				Random.Range(-0.05f, 0.05f),
				0f);

			// left
			if (Random.value < 0.6f) {
				int leftIndex = meshVertexPairs[i][0];
				Vector3 origPos = meshVertices[leftIndex];
				meshVertices[leftIndex] = new Vector3(
					origPos.x + diff.x,
					origPos.y + diff.y,
					origPos.z);
			}

			// right 
			if (Random.value < 0.6f) {
				int rightIndex = meshVertexPairs[i][1];
				Vector3 origPos = meshVertices[rightIndex];
				meshVertices[rightIndex] = new Vector3(
					origPos.x + diff.x,
					origPos.y + diff.y,
					origPos.z);
			}
		}
	}

	/// <summary>
	/// Only branches at depth 4 or more with the parms flag get a narrowed tip: vertices 0, 9 and 8
	/// move +x and vertices 3, 11 and 10 move -x from their recorded offsets, by 0.15, 0.3 and 0.05
	/// per pair.
	/// </summary>
	private void MakePointy () {
		// only makes top part pointy, because otherwise it will look incorrect
		if (depth < 4 || !branchParms.makeLeafBranchesPointy) {
			return;
		}

		// outer-most piece: x == -0.4, 1.1
		float pointyOffset = 0.15f;
		meshVertices[0].x = meshVertexOffsets[0].x + pointyOffset;
		meshVertices[3].x = meshVertexOffsets[3].x - pointyOffset;

		// next: x == -0.25, 0.7
		pointyOffset = 0.3f;
		meshVertices[9].x = meshVertexOffsets[9].x + pointyOffset;
		meshVertices[11].x = meshVertexOffsets[11].x - pointyOffset;

		// next: x == -0.914, 0.92
		pointyOffset = 0.05f;
		meshVertices[8].x = meshVertexOffsets[8].x + pointyOffset;
		meshVertices[10].x = meshVertexOffsets[10].x - pointyOffset;
	}

	/// <summary>
	/// Sets both the start width and the live width, which writes the transform's X scale.
	/// </summary>
	public void SetupStartWidth(float val) {
		startWidth = val;
		width = val;
	}

	/// <summary>
	/// Growth times come from the depth table at GetDepthIndex, with the trunk taking half the
	/// lengthen-time variance. A level growthRateFactor other than 1 overrides the chapter rate and
	/// white trees use 0.5; with a table time of 4 and a factor of 2 the branch lengthens in 2
	/// seconds of lifeTime.
	/// </summary>
	private void SetupGrowthAndThickenTime() {
		lengthenTime = branchParms.branchDepths[GetDepthIndex()].growthTime;
		float shortenVariance = depth == 0 ? 0.5f : 1f;
		lengthenTime *= 1f + shortenVariance * Random.Range(-branchParms.branchLengthenTimeVariance, branchParms.branchLengthenTimeVariance);

		growthRateFactor = LevelState.Instance.growthRateFactor != 1f
			? LevelState.Instance.growthRateFactor : GameState.Instance.perChapterGrowthRates[GameState.Instance.chapterIndex];
		if (tree.parms.isWhite) {
			growthRateFactor = 0.5f;
		}
		lengthenTime /= growthRateFactor;

		thickenTime = branchParms.branchDepths[GetDepthIndex()].thickenTime;
		thickenTime /= growthRateFactor;

		extraGrowthAccel = branchParms.extraGrowthAccel.Evaluate(depth) * growthRateFactor;
		extraGrowthMaxRate = branchParms.extraGrowthMaxRate.Evaluate(depth) * growthRateFactor;
		extraThickenAccel = branchParms.extraThickenAccel.Evaluate(depth) * growthRateFactor;
		extraThickenMaxRate = branchParms.extraThickenMaxRate.Evaluate(depth) * growthRateFactor;
	}

	/// <summary>
	/// Ordered ids number branches like a binary heap, so parent p has left child 2p+1 and right
	/// child 2p+2: the trunk 0 has 1 and 2, and the right child of 2 is 6. Minibranches and their
	/// descendants, branches past maxDepth, reflection branches, red trees and unordered parms take
	/// the tree's next open id instead.
	/// </summary>
	private void SetupID() {
		if (parentBranch == null) {
			id = 0;
		} else {
			int parentID = parentBranch.id;
			if (!branchParms.useOrderedIDs || IsOnMinibranch() || depth > tree.maxDepth || parentBranch.reflectionBranch == this || tree.parms.isRed) {
				id = tree.nextOpenBranchID;
				tree.nextOpenBranchID++;
			} else {
				id = parentID * 2 + (isRight ? 2 : 1);
			}
		}

		// Round-robin slots are the id modulo each cycle size; id 57 gets slot 0 of 3, 7 of 50 and
		// 57 of 64.
		roundRobinID = id % ROUND_ROBIN_SIZE;
		redRoundRobinID = id % RED_ROUND_ROBIN_SIZE;
		intraTreeRoundRobinID = id % INTRATREE_ROUND_ROBIN_SIZE;

		if (id < 0) {
			Debug.LogError("Negative branch id!");
		}

		// add branch id to dict
		// pruned branches do not actively apply to the tree branch data - once they are removed from heirarchy,
		// the branch should no longer be accessible.
		if (!prunedOff) {
			tree.branches.Add(id, this);
		}
	}

	/// <summary>
	/// With no parent the container is placed at the tree's origin. Otherwise it becomes a child of
	/// the parent's container, so it moves and rotates with it, and the branch starts inside every
	/// shadow the parent is in.
	/// </summary>
	public void SetParent(TreeBranch _parentBranch) {
		if (_parentBranch == null) {
			parentBranch = null;
			containerTransform.parent = tree.transform;
			containerTransform.localPosition = Vector3.zero;
			return;
		}

		parentBranch = _parentBranch;
		containerTransform.parent = _parentBranch.containerTransform;

		for (int i = 0; i < parentBranch.GetShadows().Count; i++) {
			InShadow(parentBranch.GetShadows()[i]);
		}
	}

	public void AddChild(TreeBranch child) {
		directChildren.Add(child);
	}

	/// <summary>
	/// Swap-removes, so the last child takes the removed one's place.
	/// </summary>
	public void RemoveChild(TreeBranch child) {
		Util.RemoveSwapLast(directChildren, child);
	}

	/// <summary>
	/// A branch born under a boosted parent is boosted by the same growth node, subject to
	/// CanBoost.
	/// </summary>
	private void SetupBoost() {
		if (parentBranch == null) {
			return;
		}

		if (parentBranch.boosted) {
			Boost(parentBranch.GetMyGrowthNode());
		}
	}

	public GrowthNode GetMyGrowthNode() {
		return myGrowthNode;
	}





	/////////////////////////
	// LIFE CYCLE METHODS //
	/////////////////////////

	private void Update () {
		// Inactive pooled instances do nothing. Rate, lifeTime, timers, collisions and red spread
		// run every frame they are allowed; everything after the round-robin gate runs only on
		// this branch's turn, and because growth uses the lifeTime since the last turn, skipped
		// frames are made up.
		if (gameObject.activeInHierarchy == false) {
			return;
		}

		if (GameState.debugCollision && GameState.DEBUG_MODE) {
			Util.DrawLine(startPos, GetEndPos(), Color.green);
		}

		float deltaTime = Time.deltaTime;
		UpdateRate(deltaTime);
		if (tree.IsPlanted()) {
			// lifeTime, the clock for growth, branching and delays, advances only once the tree is
			// planted, scaled by the boost or shadow rate.
			lifeTime += deltaTime * rate;
		}

		// The sister is looked up after setup because Branch sets up the left child before the
		// right one exists; solo branches skip the search.
		if (!solo && sisterBranch == null && lifeTime > 0f) {
			sisterBranch = GetSister();
		}

		UpdateTimers(deltaTime);

		// Collisions with other trees are checked on one frame in 50, spread across branches by
		// id.
		if (CanCheckTreeCollision() && IsIntraTreeRoundRobinTurn()) {
			UpdateTreeCollisions();
		}

		// Red trees and fully infected branches of any tree spread red to other trees' branches
		// they cross.
		if (tree.parms.isRed || fullyInfected) {
			if (CanRedInfect() && IsRedRoundRobinTurn()) {
				UpdateRed();
			}
		}

		if ( !IsRoundRobinTurn()) {
			return;
		}

		if (GameState.Instance.ShouldSleep()) {
			return;
		}

		UpdateRecycle();
		UpdateBoosted();
		UpdateColors();
		// Cleared before growth so children reposition only on turns where this branch's scale
		// changed.
		currentlyGrowing = false;

		if (ShouldUpdateGrowth()) {
			UpdateGrowth();
		}

		if (shrinking) {
			UpdateShrink();
		}

		// Order matters: the container follows the parent first, then cached positions and the
		// mesh are refreshed from the new transforms.
		UpdateRelativeToParent();
		UpdateCachedPositions();
		UpdateMesh();

		if (IsReflecting()) {
			UpdateReflection();
		}

		// Splits at most once per growth cycle, on a round-robin turn.
		if (CanBranch()) {
			Branch();
		}

		// Marks the lifeTime this turn consumed, so the next turn's growth step starts here.
		lastLifeTime = lifeTime;
	}

	/// <summary>
	/// While boosted the rate is recomputed each frame from the node's energy: Lerp from 1 to the
	/// chapter boost rate by energy / 2, so energy 1 with a boost rate of 3 gives 2, halved in
	/// excess to 1.5 on the last level. After the boost ends the rate decays to 1 before shadow can
	/// lower it.
	/// </summary>
	private void UpdateRate(float deltaTime) {
		if (tree == null || tree.parms.isRoots) {
			return;
		}

		// Shadow slows the rate to 0.8 while the branch is in it and not the trunk, once any boost
		// has decayed to 1; out of the shadow the rate goes back to 1.
		float shadowFactor = IsInShadow() && !isTrunk ? 0.8f : 1f;
		if (boosted) {
			float boostRate = GameState.Instance.perChapterGrowthNodeBoostRate[GameState.Instance.chapterIndex];
			float boostFactor = Mathf.Lerp(1f, boostRate, myGrowthNode.GetAvailableEnergy() / 2f);
			if (GameState.Instance.IsLastLevel()) {
				boostFactor = (boostFactor - 1f) * 0.5f + 1f; 
			}
			rate = boostFactor;
		} else if (rate <= 1f) {
			rate = shadowFactor;
		}

		// Also runs in boosted frames, so the applied rate is already slightly below the computed
		// boost.
		if (rate > 1f) {
			rate = Mathf.Max(rate - deltaTime / RATE_DECAY_TIME, 1f);
		}
	}

	/// <summary>
	/// One colour rule applies per call, checked in this order: falling, win timer, won level with
	/// a secret, decay, infection, star boost, boost or attract highlight, then a slow return to
	/// defaultColor. Most rules lerp from the current colour by speed times dt, an easing approach:
	/// at speed 0.4 and dt 0.05 each call closes 2% of the gap.
	/// </summary>
	private void UpdateColors() {
		float dt = Time.time - lastColorUpdateTime;
		lastColorUpdateTime = Time.time;

		Color newColor = GetColor();

		if (falling) {
			return;

		} else if (winColorTimer > 0f) {
			winColorTimer = Mathf.Max(winColorTimer - dt, 0f);

			if (bornDuringWin && parentBranch != null) {
				SetColor(parentBranch.GetColor());
			}

			return;

		} else if (winColorTimer <= 0f && LevelState.Instance.HasWonLevel()
			&& GameState.Instance.player != null
			&& GameState.Instance.player.secretScore > 0
			&& GameState.showConstellation) {

			SetColor(winColor);
			return;

		} else if (decayColorTimer > 0f) {
			decayColorTimer = Mathf.Max(decayColorTimer - dt, 0f);
			// ratio goes from 0 to 1 as the timer runs down, blending from the colour saved when
			// decay began; with 1 s left of 2 it is halfway.
			float ratio = 1 - decayColorTimer / decayColorDuration;

			SetColor(Color.Lerp(lastSetColor, decayColor, ratio));

		} else if (infectRatio > 0f) {

			SetColor(Color.Lerp(infectStartColor, infectColor, infectRatio));

		} else if (boosted && myGrowthNode != null && myGrowthNode.star) {

			SetColor(Color.Lerp(newColor, Color.white, 1f * dt));
					
		} else if (boostColorTimer > 0f || (attracted && attractHighlight)) {

			Color nextColor = newColor;

			if (boostColorTimer > 0f) {
				boostColorTimer = Mathf.Max(boostColorTimer - dt, 0f);
				float ratio = 1 - boostColorTimer / BOOST_COLOR_LERP_TIME;

				Color boostColorLerp = lastSetBoostColor;

				nextColor = Color.Lerp(nextColor, boostColorLerp, ratio);
			}

			if (attracted && attractHighlight) {
				Color attractLerpColor = Color.Lerp(defaultColor, attractColor, attractRatio);
				// A boosted branch mixes the highlight half-and-half with the boost blend instead
				// of replacing it.
				if (boosted) {								
					nextColor = Color.Lerp(nextColor, attractLerpColor, 0.5f);
				} else {
					nextColor = attractLerpColor;
				}
			}

			float colorSpeed = 3f;
			SetColor(Color.Lerp(newColor, nextColor, colorSpeed * dt));
			
		} else if (newColor != defaultColor) {
			float returnToNormalColorSpeed = 0.4f;
			SetColor(Color.Lerp(newColor, defaultColor, returnToNormalColorSpeed * dt));
		}
	}

	/// <summary>
	/// A boost from a non-star node ends when the node has no energy left or the tree has finished
	/// growing; star boosts are not ended here.
	/// </summary>
	private void UpdateBoosted() {
		if (tree.parms.isRoots) {
			return;
		}

		if (boosted && !myGrowthNode.star) {
			if (!myGrowthNode.HasAvailableEnergy() || tree.finishedGrowing) {
				StopBoost();
			}
		}
	}

	/// <summary>
	/// Runs every frame on real deltaTime, outside the round-robin gate, so prune debounce,
	/// infection, falling, regrowth and boost spreading keep real time whatever the rate.
	/// </summary>
	private void UpdateTimers(float deltaTime) {
		if (pruneDebounceTimer > 0f) {
			pruneDebounceTimer -= deltaTime;
			if (pruneDebounceTimer <= 0f) {
				canPrune = true;
			}
		}

		if (infectTimer > 0f) {
			infectTimer -= deltaTime;

			// UpdateInfect runs before the zero check so the colour ratio is updated on the frame
			// the infection finishes.
			UpdateInfect();

			if (infectTimer <= 0f) {
				FinishInfect();
			}
		}

		if (fallRecycleTimer > 0f) {
			fallRecycleTimer -= deltaTime;

			// When the fall ends, the branch's fruit is recycled and then the branch with all its
			// children.
			if (fallRecycleTimer <= 0f) {

				for (int i = 0; i < myFruit.Count; i++) {
					Fruit f = myFruit[i];
					f.RecycleMe();
				}

				RecycleMe(true);
			}
		}

		if (fallDecayTimer > 0f) {
			fallDecayTimer -= deltaTime;

			if (fallDecayTimer <= 0f) {
				FallDecay_Internal();
			}
		}

		if (regrowTimer > 0f) {
			regrowTimer -= deltaTime;

			if (regrowTimer <= 0f) {
				Regrow();
			}
		}

		// Boost spreads to neighbours once per countdown and only while this branch is still
		// boosted.
		if (boosted && boostSpreadTimer > 0f) {
			boostSpreadTimer -= deltaTime;

			if (boostSpreadTimer <= 0f) {
				BoostSpread();
			}
		}
	}

	/// <summary>
	/// infectRatio rises from 0 to 1 as the timer runs down; with infectTime 1.66 and 0.83 left it
	/// is 0.5.
	/// </summary>
	private void UpdateInfect() {
		if (prunedOff || recycled) {
			return;
		}

		infectRatio = 1f - infectTimer / infectTime;
	}

	/// <summary>
	/// &amp;&amp; binds tighter than ||, so the branch finishes recycling when marked, or when it
	/// is a pruned piece off screen below ground. Any direct child not yet recycled defers it to a
	/// later turn.
	/// </summary>
	private void UpdateRecycle() {
		if (markedForRecycle || prunedOff && !renderer.isVisible && LevelState.Instance.IsUnderground(this)) {

			for (int i = 0; i < directChildren.Count; i++) {
				if (!directChildren[i].recycled) {
					return;
				}
			}

			RecycleMe_Internal();
		}
	}

	// this could be expensive
	private void UpdateRelativeToParent(bool forceUpdate = false) {
		// Moves the container to parentOffset along the parent at Z 0. It runs only when forced,
		// when the parent grew this turn, or for a minibranch on a curving parent, which it places
		// on the parent's curve.
		if (parentBranch == null) {
			return;
		}

		if (forceUpdate || parentBranch.currentlyGrowing ||
			(directMinibranch && parentBranch.isCurving)) {
			Vector3 pos = parentBranch.GetPos(parentOffset, directMinibranch);
			pos.z = 0f;
			containerTransform.position = pos;
		}
	}

	/// <summary>
	/// GetPos(0) returns the parent's end for non-minibranch children, so startPos is that point
	/// rather than the container position.
	/// </summary>
	private void UpdateCachedPositions() {
		startPos = GetPos(0f);
		midPos = GetPos(0.5f);
		endPos = GetPos(1f);
	}

	private void UpdateReflection() {
		
	}

	/// <summary>
	/// Shrinking, infected, falling, pruned or recycling branches are left out of collisions on
	/// both sides of a check.
	/// </summary>
	public bool CanCheckTreeCollision() {
		if (shrinking || infected || fullyInfected || falling ||
			prunedOff || recycled || markedForRecycle) {
			return false;
		}

		// Branches shorter than 0.1 never collide.
		if (length < 0.1f) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Tests this branch's cached segment against branches of other trees that are not red, not
	/// decaying, not in the same zone and whose bounds overlap. Only a strictly wider branch breaks
	/// the other, so of two crossing branches only the thinner one is cut, a little below the
	/// crossing.
	/// </summary>
	private void UpdateTreeCollisions() {
		Vector2 intersection = Vector2.zero;
		for (int t = 0; t < GameState.Instance.trees.Count; t++) {
			Tree otherTree = GameState.Instance.trees[t];

			if (otherTree == tree || otherTree.parms.isRed || otherTree.isDecaying) {
				continue;
			}

			if (otherTree.GetZone() != null && otherTree.GetZone() == tree.GetZone()) {
				continue;
			}

			if (!otherTree.IsInFullBounds(tree.GetFullBounds())) {
				continue;
			}

			for (int i = 0; i < otherTree.GetTreeBranches().Length; i++) {
				TreeBranch bb = otherTree.GetTreeBranches()[i];

				if (bb == null) {
					// A null entry ends the scan of that tree's branch array.
					break;
				}

				if (!bb.CanCheckTreeCollision()) {
					continue;
				}

				// debounce making otherTree break constantly
				if (width <= bb.width) {
					continue;
				}

				if (IntersectsLine(bb.GetStartPos(), bb.GetEndPos(), ref intersection)) {
					bb.Break(intersection, true);
				}
			}
		}
	}

	/// <summary>
	/// With id 57 the slot is 7, so the check passes on frames 7, 57, 107 and so on; indexOverride
	/// lets a caller test a given frame number.
	/// </summary>
	public bool IsIntraTreeRoundRobinTurn(int indexOverride = -1) {
		int frameCount = indexOverride >= 0 ? indexOverride : Time.frameCount;
		return (frameCount % INTRATREE_ROUND_ROBIN_SIZE) == intraTreeRoundRobinID;
	}

	/// <summary>
	/// Same filters as the collision pass, but any crossed branch that CanInfect accepts is
	/// infected directly, whatever its width.
	/// </summary>
	private void UpdateRed() {
		Vector2 intersection = Vector2.zero;
		for (int t = 0; t < GameState.Instance.trees.Count; t++) {
			Tree otherTree = GameState.Instance.trees[t];

			if (otherTree.isDecaying) {
				continue;
			}

			if (otherTree == tree || otherTree.parms.isRed) {
				continue;
			}

			if (otherTree.GetZone() != null && otherTree.GetZone() == tree.GetZone()) {
				continue;
			}

			if (!otherTree.IsInFullBounds(tree.GetFullBounds())) {
				continue;
			}

			for (int i = 0; i < otherTree.GetTreeBranches().Length; i++) {
				TreeBranch bb = otherTree.GetTreeBranches()[i];

				if (bb == null) {
					break;
				}

				if (!bb.CanInfect()) {
					continue;
				}

				if (IntersectsLine(bb.GetStartPos(), bb.GetEndPos(), ref intersection)) {
					GameState.Instance.GooglePlay_UpdateAchievement_ShareInfection(false);
					bb.Infect(true);
				}
			}
		}
	}





	/////////////////////////////
	// END LIFE CYCLE METHODS //
	///////////////////////////

	private void LateUpdate() {
		// Runs after every Update, so steering sees this frame's growth and tweens; clearing the
		// size caches makes the next frame reread the scale.
		if (gameObject.activeInHierarchy == false) {
			return;
		}
		UpdateAngle();
		cachedWidth = cachedLength = -1;
	}

	/// <summary>
	/// Builds one target angle from the sources in order, each later one overriding earlier ones:
	/// flow volume, wind gust, attract, avoid, then the parent, sister and trunk limits, shriveling
	/// and the last-level upright pull. Only if any applied does it ease the container toward the
	/// target; velocity starts at 0 each call, so each frame is one SmoothDampAngle step with that
	/// frame's smooth time.
	/// </summary>
	private void UpdateAngle() {
		if (falling || tree == null || containerTransform == null || tree.parms.isRoots || IsDead()) {
			return;
		}

		bool updateAngleValue = false;

		// Read back from the container every frame so swipe and other tweens show up in currAngle.
		currAngle = containerTransform.eulerAngles.z;
		float targetAngle = currAngle;

		// for flow volume use
		float flowSmoothFactor = 0.066f;
		if (flowVolume != null) {
			targetAngle = flowVolume.angle;
			flowSmoothFactor = 1f;
			updateAngleValue = true;
		}

		// Wind - do this manually because we don't want to trigger updateCallback on the inital rotation tween
		if (windStartTime != -1f && Time.time >= windStartTime) {
			float timeSinceWindStart = Time.time - windStartTime;
			float ratio = 0.66f;
			float windHalfTime = ratio * windDuration * 0.5f;
			updateAngleValue = true;
			flowSmoothFactor = 0f;

			if (timeSinceWindStart < windHalfTime) { // going
				float factor = timeSinceWindStart / windHalfTime;
				targetAngle = Mathf.SmoothStep(angleBeforeWind, windTargetAngle, factor);

			} else if (timeSinceWindStart <= windDuration) { // coming back
				float factor = (timeSinceWindStart - windHalfTime) / (windDuration - windHalfTime);
				targetAngle = Mathf.SmoothStep(windTargetAngle, angleBeforeWind, factor);

			} else { // finished
				// When the gust ends, all four wind fields return to the -1 sentinel and the
				// target stays at the current angle.
				windStartTime = windDuration 
					= angleBeforeWind 
					= windTargetAngle = -1f;
			}

			// Adds a small sine wobble while a gust is active.
			targetAngle += Mathf.Sin(0.5f * Time.time) * 4f * Time.deltaTime;
		}

		// Attract
		if (attractAngle != 0f) {
			targetAngle = attractAngle;
			updateAngleValue = true;
			if (Time.time - lastAttractTime >= ATTRACT_TIME) {
				attractAngle = 0f;
				attracted = false;
				attractHighlight = false;
			}
		}
		
		// Avoid
		if (avoidAngle != 0f) {
			targetAngle = avoidAngle;
			// The avoid smooth time is scaled by deltaTime times 60, so at 60 fps it is used as
			// set.
			flowSmoothFactor = avoidSmoothTime;
			flowSmoothFactor *= Time.deltaTime * 60f;
			updateAngleValue = true;
			if (Time.time - lastAvoidTime >= AVOID_TIME) {
				avoidAngle = 0f;
			}
		}

		/////////////////////////////////
		// COMPENSATE TO RESTRAINT ANGLES
		/////////////////////////////////

		// parent
		if (parentBranch != null && !IsReflectionBranch()) {
			// Clamps the target to within maxAngleRelativeToParent of the parent's angle;
			// reflection branches are exempt.
			float offsetFromParent = Mathf.Abs(Mathf.DeltaAngle(targetAngle, parentBranch.currAngle));
			if (offsetFromParent >= branchParms.maxAngleRelativeToParent) {
				float left = Mathf.DeltaAngle(0f, parentBranch.currAngle - branchParms.maxAngleRelativeToParent);
				float right = Mathf.DeltaAngle(0f, parentBranch.currAngle + branchParms.maxAngleRelativeToParent);
				targetAngle = Util.ClampAngle(targetAngle, left, right);
				updateAngleValue = true;
			}
		}

		// sister
		if (sisterBranch != null && !sisterBranch.isStump) {
			float offsetFromSister = Mathf.Abs(Mathf.DeltaAngle(targetAngle, sisterBranch.currAngle));
			// A target too close to the sister is pushed to exactly the minimum spacing: right
			// branches to the sister angle minus the minimum, left ones to plus. With the sister
			// at 10, minimum 30 and this right branch aiming at 20, the target becomes -20.
			if (offsetFromSister < branchParms.minAngleRelativeToSister) {
				float left = Mathf.DeltaAngle(0f, sisterBranch.currAngle - branchParms.minAngleRelativeToSister);
				float right = Mathf.DeltaAngle(0f, sisterBranch.currAngle + branchParms.minAngleRelativeToSister);
				targetAngle = isRight ? left : right;
				updateAngleValue = true;
				flowSmoothFactor = 0.33f;
			}
		}

		// encourage left/right trunking
		if (isTrunk) {
			// The trunk is kept within 40 degrees of the tree's own rotation.
			float offsetFromTrunk = Mathf.Abs(Mathf.DeltaAngle(targetAngle, tree.transform.eulerAngles.z));
			if (offsetFromTrunk >= 40f) {
				float left = Mathf.DeltaAngle(0f, tree.transform.eulerAngles.z - 40f);
				float right = Mathf.DeltaAngle(0f, tree.transform.eulerAngles.z + 40f);
				targetAngle = Util.ClampAngle(targetAngle, left, right);
				updateAngleValue = true;
			}
		}

		// shriveling
		if (shriveling) {
			// Shriveling tilts 15 degrees toward the branch's side of the tree; solo branches draw
			// a random sign on each call.
			float sideOfTree = GetSideOfTree();
			if (solo) {
				sideOfTree = Util.RandomSign();
			}
			targetAngle += sideOfTree * 15f;
			flowSmoothFactor = 0.5f;
			updateAngleValue = true;
		}

		// prelim branches for winning level
		if (GameState.Instance.IsLastLevel()
			&& !LevelState.Instance.postCivTouchedFirstStar 
			&& tree.GetEnergy() > 0f) {
			// On the last level before the first star is touched, branches are pulled upright
			// while the tree has energy, with a shorter smooth time as energy approaches 1.
			targetAngle = 0f;
			flowSmoothFactor = Mathf.Lerp(0.55f, 0.35f, tree.GetEnergy());
			flowSmoothFactor *= Time.deltaTime * 60f;
			updateAngleValue = true;
		}

		// update angle
		if (updateAngleValue) {
			float flowCurrVelocity = 0f;
			float newAngle = Mathf.SmoothDampAngle(
				currAngle,
				targetAngle,
				ref flowCurrVelocity,
				flowSmoothFactor);
			currAngle = newAngle;

			Util.SetRotZ(containerTransform, newAngle);
		}
	}

	/////////////////
	// RENDER METHODS
	/////////////////

	public Vector3 GetBottomLeftVertexWorldPos() {
		// The four corner getters transform the current local vertices by this branch's transform,
		// so they include scale and any reshaping.
		return transform.TransformPoint(meshVertices[bottomLeftVertexIndex]);
	}

	public Vector3 GetBottomRightVertexWorldPos() {
		return transform.TransformPoint(meshVertices[bottomRightVertexIndex]);
	}

	public Vector3 GetTopLeftVertexWorldPos() {
		return transform.TransformPoint(meshVertices[topLeftVertexIndex]);
	}

	public Vector3 GetTopRightVertexWorldPos() {
		return transform.TransformPoint(meshVertices[topRightVertexIndex]);
	}

	/// <summary>
	/// Reshapes the per-instance mesh each turn: flattens the tip as the branch lengthens, snaps
	/// trunk bases to the ground and other bases to the parent's top corners, then bends the side
	/// vertices along beziers when the angle to the parent or children is large. Vertices are
	/// written back only if something changed, and stumps stop after the parent snap.
	/// </summary>
	private void UpdateMesh () {
		if (IsDead() || 
			length < 0.05f || 
			tree.placementMode) {
			return;
		}

		bool meshChanged = false;
		mesh.MarkDynamic();

		float y_buffer = 0.01f;

		// adjust angles of slightly-decayed trees
		if (branchParms.flattenTopOnLengthen) {
			// As ratioOfDefaultMaxLength goes from 0 to 1, deep inner branches lose their pointed
			// tip and cap vertices 8, 10 and 7 rise toward the top corners' height plus 0.01. At
			// ratio 0.5, vertex 0 sits 0.075 right of its offset.
			if (!isStump) {
				if (depth >= 4 && !IsLeaf()) {
					float offset = 0.15f;
					meshVertices[0].x = Mathf.Lerp(meshVertexOffsets[0].x + offset, meshVertexOffsets[0].x, ratioOfDefaultMaxLength);
					meshVertices[3].x = Mathf.Lerp(meshVertexOffsets[3].x - offset, meshVertexOffsets[3].x, ratioOfDefaultMaxLength);

					offset = 0.3f;
					meshVertices[9].x = Mathf.Lerp(meshVertexOffsets[9].x + offset, meshVertexOffsets[9].x, ratioOfDefaultMaxLength);
					meshVertices[11].x = Mathf.Lerp(meshVertexOffsets[11].x - offset, meshVertexOffsets[11].x, ratioOfDefaultMaxLength);

					offset = 0.05f;
					meshVertices[8].x = Mathf.Lerp(meshVertexOffsets[8].x + offset, meshVertexOffsets[8].x, ratioOfDefaultMaxLength);
					meshVertices[10].x = Mathf.Lerp(meshVertexOffsets[10].x - offset, meshVertexOffsets[10].x, ratioOfDefaultMaxLength);
				}
				meshVertices[8].y = Mathf.Lerp(meshVertexOffsets[8].y, meshVertexOffsets[9].y + y_buffer, ratioOfDefaultMaxLength);
				meshVertices[10].y = Mathf.Lerp(meshVertexOffsets[10].y, meshVertexOffsets[11].y + y_buffer, ratioOfDefaultMaxLength);
				meshVertices[7].y = Mathf.Lerp(meshVertexOffsets[7].y, meshVertexOffsets[9].y + y_buffer, ratioOfDefaultMaxLength);
				meshChanged = true;
			}
		}

		// align roots to ground
		if (branchParms.snapTrunkVertsToGround) {
			// Projects the bottom corners onto the zone's surface line in world space and takes
			// their local Y, set 0.01 below it.
			if (isTrunk || parentBranch == null) {
				if (tree.GetZone() != null) {
					Vector4 groundLine = tree.GetZone().surfaceLine;

					Vector3 leftGroundPos = Util.ClampToRay(GetBottomLeftVertexWorldPos(), groundLine);
					Vector3 rightGroundPos = Util.ClampToRay(GetBottomRightVertexWorldPos(), groundLine);

					// adjust these to not place like huge chunks in the ground - just a few mesh verts off
					float y_buffer2 = -0.01f;
					meshVertices[bottomLeftVertexIndex].y = transform.InverseTransformPoint(leftGroundPos).y + y_buffer2;
					meshVertices[bottomRightVertexIndex].y = transform.InverseTransformPoint(rightGroundPos).y + y_buffer2;

					meshChanged = true;
				}
			}
		}

		// snap to any point growing from
		if (branchParms.snapToParent && !directMinibranch && parentBranch != null) {
			// The base corners are set to the parent's top corners so no gap shows at the joint.
			meshVertices[bottomLeftVertexIndex] = transform.InverseTransformPoint(parentBranch.GetTopLeftVertexWorldPos());
			meshVertices[bottomRightVertexIndex] = transform.InverseTransformPoint(parentBranch.GetTopRightVertexWorldPos());
			meshChanged = true;
			if (isStump) {
				mesh.vertices = meshVertices;
				return;
			}
		}

		// figure out offsets
		float parentOffset = parentBranch != null ? Mathf.DeltaAngle(parentBranch.currAngle, currAngle) : 0f;
		// The local parentOffset above is the signed angle from the parent, not the field of that
		// name; childOffset and avgStartPercent summarise the children that are neither
		// minibranches nor stumps.
		float childOffset = 0f;
		float avgStartPercent = 0f;
		bool hasChild = false;

		for (int i = 0; i < directChildren.Count; i++) {
			if (directChildren[i].IsDirectMinibranch() || directChildren[i].isStump) {
				continue;
			}

			float diff = Mathf.DeltaAngle(currAngle, directChildren[i].currAngle);
			// The first counted child seeds the values, even when minibranches or stumps come
			// before it; later ones are averaged in at half weight.
			if (!hasChild) {
				childOffset = diff;
				avgStartPercent = directChildren[i].ratioOfMaxLength; // adding this in for smoother trunk curve
			} else {
				childOffset = Mathf.LerpAngle(childOffset, diff, 0.5f);
				avgStartPercent = (avgStartPercent + directChildren[i].ratioOfMaxLength) / 2f;
			}
			hasChild = true;
		}

		// curve states
		float collapsedAngleThreshold = branchParms.ratioOfMaxAngleToStartCurving * branchParms.maxAngleRelativeToParent;
		isCurving = false;
		if (branchParms.ratioOfMaxAngleToStartCurving >= 1f) { // if it's more than 1, never allow curving
			// do nothing, curving never allowed
		} else if (Mathf.Abs(parentOffset) >= collapsedAngleThreshold ||
			(hasChild && Mathf.Abs(childOffset) >= collapsedAngleThreshold)) {
			isCurving = true;
		}

		// curve!
		if (isCurving) {
			meshChanged = true;

			// The bend grows with how far the offset passes the threshold: a 45 degree parent
			// offset with threshold 30 and limit 60 gives half of maxCurveAmount, signed by the
			// offset. The child side is further weighted by the children's average growth.
			float leftAdjust = 0f;
			float leftSign = parentOffset > 0f ? 1f : -1f;
			float leftDiffAboveThreshold = Mathf.Abs(parentOffset) - collapsedAngleThreshold;
			float leftDiffMax = branchParms.maxAngleRelativeToParent - collapsedAngleThreshold;
			float leftCurveAmount = leftSign * Mathf.Lerp(
				0f,
				branchParms.maxCurveAmount,
				leftDiffAboveThreshold / leftDiffMax
			);

			float rightAdjust = 0f;
			float rightSign = childOffset > 0f ? 1f : -1f;
			float rightDiffAboveThreshold = Mathf.Abs(childOffset) - collapsedAngleThreshold;
			float rightDiffMax = branchParms.maxAngleRelativeToParent - collapsedAngleThreshold;
			float rightCurveAmount = rightSign * Mathf.Lerp(
				0f,
				branchParms.maxCurveAmount,
				rightDiffAboveThreshold / rightDiffMax
			);
			rightCurveAmount *= avgStartPercent;

			// regardless of actual branch width, keep curving limited by max length
			leftCurveAmount *= ratioOfMaxLength;
			rightCurveAmount *= ratioOfMaxLength;

			// if a branch has reached it's max thickness, cap debt
			if (ratioOfMaxWidth > 0f) {
				// Dividing by the width ratio strengthens the local bend on thinner branches: 0.4
				// times length ratio 0.5 divided by width ratio 0.25 gives 0.8.
				leftCurveAmount /= ratioOfMaxWidth;
				rightCurveAmount /= ratioOfMaxWidth;
			}

			// Vertex heights are divided by the top corner's offset height to give each vertex's t
			// along the bezier; the loop below starts at pair 1, so the base stays where the snaps
			// put it.
			float parentBaseMaxY = meshVertexOffsets[11].y;

			// do all edges in triangle
			for (int i = 1; i < meshVertexPairs.Length; i++) {
				int leftOuterIndex = meshVertexPairs[i][0];
				float vertX = meshVertexOffsets[leftOuterIndex].x;

				// The trunk bends each side along a straight start-to-end line with both control
				// points at its midpoint, pushed by the child-side amount; other branches run from
				// their bottom to top corner with controls at one and two thirds, pushed by the
				// parent-side and child-side amounts.
				if (isTrunk) {
					curveLeftStartPos = localStartPos + Vector3.right * vertX;
					curveLeftEndPos = localEndPos + Vector3.right * vertX;
					curveLeftControlPos1 = curveLeftControlPos2 = Vector3.Lerp(curveLeftStartPos, curveLeftEndPos, 0.5f) + rightCurveAmount * Vector3.right;
				} else {
					// big flower created by flowers on trunk need different curving options
					curveLeftStartPos = meshVertices[bottomLeftVertexIndex];
					curveLeftEndPos = meshVertices[topLeftVertexIndex];
					curveLeftControlPos1 = Vector3.Lerp(curveLeftStartPos, curveLeftEndPos, 0.33f) + leftCurveAmount * Vector3.right;
					curveLeftControlPos2 = Vector3.Lerp(curveLeftStartPos, curveLeftEndPos, 0.66f) + rightCurveAmount * Vector3.right;
				}

				float percent = meshVertexOffsets[leftOuterIndex].y / parentBaseMaxY;
				meshVertices[leftOuterIndex] = GetLeftLocalCurvePoint(percent);

				int rightOuterIndex = meshVertexPairs[i][1];
				float vertX2 = meshVertexOffsets[rightOuterIndex].x;

				if (isTrunk) {
					curveRightStartPos = localStartPos + Vector3.right * vertX2;
					curveRightEndPos = localEndPos + Vector3.right * vertX2;
					curveRightControlPos1 = curveRightControlPos2 = Vector3.Lerp(curveRightStartPos, curveRightEndPos, 0.5f) + rightCurveAmount * Vector3.right;
				} else {
					curveRightStartPos = meshVertices[bottomRightVertexIndex];
					curveRightEndPos = meshVertices[topRightVertexIndex];
					curveRightControlPos1 = Vector3.Lerp(curveRightStartPos, curveRightEndPos, 0.33f) + leftCurveAmount * Vector3.right;
					curveRightControlPos2 = Vector3.Lerp(curveRightStartPos, curveRightEndPos, 0.66f) + rightCurveAmount * Vector3.right;
				}

				float percent2 = meshVertexOffsets[rightOuterIndex].y / parentBaseMaxY;
				meshVertices[rightOuterIndex] = GetRightLocalCurvePoint(percent2);
			}
		}

		// apply changes
		if (meshChanged) {
			mesh.vertices = meshVertices;
		}
	}

	// local (x,y) of a curved point
	private Vector3 GetLeftLocalCurvePoint(float t) {
		// Evaluates the left bezier left by the last UpdateMesh pass at t, flattened to Z 0.
		Vector3 point = CubicBezier.Curve(
			curveLeftStartPos,
			curveLeftControlPos1,
			curveLeftControlPos2,
			curveLeftEndPos,
			t);
		point.z = 0f;
		return point;
	}

	private Vector3 GetRightLocalCurvePoint(float t) {
		Vector3 point = CubicBezier.Curve(
			curveRightStartPos,
			curveRightControlPos1,
			curveRightControlPos2,
			curveRightEndPos,
			t);
		point.z = 0f;
		return point;
	}

	/// <summary>
	/// Averages the left and right control points into a centre curve from localStartPos to
	/// localEndPos; GetPos uses it to place points on a curving branch, reading the fields from the
	/// last mesh pass.
	/// </summary>
	private Vector3 GetCenterLocalCurvePoint(float t) {
		Vector3 leftControl = (curveLeftControlPos1 + curveRightControlPos1) * 0.5f;
		Vector3 rightControl = (curveLeftControlPos2 + curveRightControlPos2) * 0.5f;

		Vector3 point = CubicBezier.Curve(
			localStartPos,
			leftControl,
			rightControl,
			localEndPos,
			t);
		point.z = 0f;

		return point;
	}

	/// <summary>
	/// Sets length directly, resets width to the start ratio, and marks the branch as growing so
	/// children reposition on their next turn.
	/// </summary>
	public void ManualGrow(float _length) {
		currentlyGrowing = true;
		startLength = length = _length;
		width = branchParms.startThicknessRatio * defaultMaxWidth;
	}

	public bool CanGrow() {
		return canGrow;
	}

	/// <summary>
	/// Growth is skipped for instant or decaying trees, pruned or blocked branches, a trunk whose
	/// tree is not planted, a minibranch still in its delay and shallow red bush branches.
	/// </summary>
	private bool ShouldUpdateGrowth() {
		if (tree.parms.instant || !canGrow || prunedOff ||
			containerTransform == null || tree.isDecaying) {
			return false;
		}

		if (isTrunk && !tree.IsPlanted()) {
			return false;
		}

		if (growthDelay > 0f && lifeTime < growthDelay) {
			return false;
		}

		if (tree.parms.isRed && tree.parms.isBush && depth < RED_DISPLAY_DEPTH) {
			return false;
		}

		return true;
	}

	private void UpdateGrowth () {
		// Each axis grows in two phases: timed growth to its default size by adding dt over the
		// phase time to a ratio, then slower growth up to the max size paid for with energy. dt is
		// the lifeTime since the last turn, so rate and skipped frames are already in it.
		// currentlyGrowing ends true only if the scale changed.
		currentlyGrowing = true;
		float dt = lifeTime - lastLifeTime;

		Vector3 scale = transform.localScale;
		bool hasScaleChanged = false;
		float lengthVelocity = 0f;
		float energyAvail = GetTotalEnergyAvail();

		// Stumps skip lengthening and only thicken.
		bool canLengthen = !isStump;
		// Lengthen
		if (canLengthen) {
			if (length < defaultMaxLength) {
				float time = dt;
				// A branch whose sister became a stump lengthens twice as fast; with dt 0.05 and
				// growth time 2 the ratio climbs by 0.025, or by 0.05 when doubled.
				if (IsSisterPruned()) {
					time *= 2f;
				}

				float growthTime = lengthenTime;
				if (depth > tree.maxDepth) {
					// make the lower minibranches grow faster
					growthTime = 0.5f * lengthenTime;
				}

				ratioOfDefaultMaxLength = Mathf.Clamp01(ratioOfDefaultMaxLength + (time / growthTime));
				// The trunk and first split ease in with a one-step SmoothDamp from zero velocity
				// and snap to the default length when within 0.0001; deeper branches take the
				// ratio directly.
				if (depth <= 1) {
					scale.y = Mathf.SmoothDamp(scale.y, ratioOfDefaultMaxLength * defaultMaxLength, ref lengthVelocity, 0.1f);
					if (Util.Approximately(scale.y, defaultMaxLength, 0.0001f)) {
						scale.y = defaultMaxLength;
					}
				} else {
					scale.y = ratioOfDefaultMaxLength * defaultMaxLength;
				}
				hasScaleChanged = true;
			} else if (length < maxLength && energyAvail > 0f) {
				float maxLengthenGrowthRateAmount = Mathf.Lerp(0.01f, extraGrowthMaxRate, energyAvail / 1.5f);
				currGrowthRate = Mathf.Min(Mathf.Min(currGrowthRate + dt * extraGrowthAccel, extraGrowthMaxRate), maxLengthenGrowthRateAmount);

				float amt = dt * currGrowthRate;
				if (IsSisterPruned()) {
					amt *= 2f;
				}
				float energy = Mathf.Min(width * amt, energyAvail);
				amt = energy / width;
				scale.y = Mathf.Min(scale.y + amt, maxLength);

				// The cost is drawn first from the growth node when boosted, then from the tree;
				// whatever the tree call returns is added to extraEnergyUsed, which pruning
				// refunds.
				float leftOver = energy;
				if (boosted) {
					leftOver = myGrowthNode.UseEnergyAndReturnLeftover(leftOver);
				}
				if (leftOver > 0f) {
					leftOver = tree.UseEnergy(leftOver);
				}
				extraEnergyUsed += leftOver;

				hasScaleChanged = true;
			}
		}

		// Thicken
		if (width < defaultMaxWidth) {
			ratioOfDefaultMaxWidth = Mathf.Clamp01(ratioOfDefaultMaxWidth + (dt / thickenTime));
			scale.x = ratioOfDefaultMaxWidth * defaultMaxWidth;
			hasScaleChanged = true;
		} else if (width < maxWidth && energyAvail > 0f && IsParentThicker()) {
			float maxThickenGrowthRateAmount = Mathf.Lerp(0.01f, extraThickenMaxRate, energyAvail / 1.5f);
			currThickenRate = Mathf.Min(Mathf.Min(currThickenRate + dt * extraThickenAccel, extraThickenMaxRate), maxThickenGrowthRateAmount);

			// Thicker default branches thicken faster: the factor runs from 0.03 to 0.2 as default
			// width goes from 0 to 0.2, so 0.1 gives 0.115. The cost is length times the width
			// step.
			float widthFactor = Mathf.Lerp(0.03f, 0.2f, defaultMaxWidth / 0.2f);
			float amt = dt * currThickenRate * widthFactor;
			float energy = Mathf.Min(length * amt, energyAvail);
			amt = energy / length;
			scale.x = Mathf.Min(scale.x + amt, maxWidth);

			float leftOver = energy;
			if (boosted) {
				leftOver = myGrowthNode.UseEnergyAndReturnLeftover(leftOver);
			}
			if (leftOver > 0f) {
				leftOver = tree.UseEnergy(leftOver);
			}
			extraEnergyUsed += leftOver;

			hasScaleChanged = true;
		}

		// Ratios are recomputed and the caches set to the new scale, so later reads this frame
		// skip the transform.
		if (hasScaleChanged) {
			ratioOfMaxLength = length / maxLength;
			ratioOfMaxWidth = width / maxWidth;
			transform.localScale = scale;
			cachedWidth = scale.x;
			cachedLength = scale.y;
		}

		currentlyGrowing = hasScaleChanged;
	}

	/// <summary>
	/// Re-evaluates this branch's flag from its subtree unless it is already false, then asks every
	/// ancestor up to the trunk to do the same, so a cut or blocked tip can stop ancestors that
	/// have no other growing descendants.
	/// </summary>
	public void UpdateCanGrow() {
		if (!canGrow) {
			if (parentBranch != null) {
				parentBranch.UpdateCanGrow();
			}
			return;
		}

		canGrow = UpdateCanGrow_Internal();

		// report to node the growth state has been updated
		if (parentBranch != null) {
			parentBranch.UpdateCanGrow();
		}
	}

	// should this node be allowed to grow
	public bool UpdateCanGrow_Internal() {
		// a childless branch that can grow has no reason to NOT grow!
		if (directChildren.Count == 0 && CanGrow()) {
			return true;
		}

		// A childless branch returns its own flag; a branch with children ignores its own flag and
		// returns true if any unpruned child's subtree has a leaf that can grow.
		bool continueGrowing = false;
		for (int i = 0; i < directChildren.Count; i++) {

			TreeBranch bb = directChildren[i];
			if (bb == null) {
				continue;
			}
			if (bb.prunedOff) {
				continue;
			}

			continueGrowing |= bb.UpdateCanGrow_Internal();

		}
		return continueGrowing;
	}

	/// <summary>
	/// Shrinks by the lifeTime since the last turn, then re-pins every direct child to the
	/// shrinking parent.
	/// </summary>
	private void UpdateShrink() {
		if (tree.parms.isRoots) {
			return;
		}

		Vector3 scale = transform.localScale;
		float dt = lifeTime - lastLifeTime;
		scale.x = Mathf.Max(width - dt * (SHRINK_RATE / 10f), 0f);
		scale.y = Mathf.Max(length - dt * SHRINK_RATE, 0f);
		transform.localScale = scale;
		cachedWidth = scale.x;
		cachedLength = scale.y;

		for (int i = 0; i < directChildren.Count; i++) {
			directChildren[i].UpdateRelativeToParent(true);
		}
	}

	/// <summary>
	/// Instant trees skip every other check here. Otherwise a branch splits once lifeTime reaches
	/// branchingTime, while it can grow, is not a stump, pruned or infected (unless on a red tree),
	/// and the tree allows it; at or past maxDepth it must also be long enough.
	/// </summary>
	public bool CanBranch() {
		if (tree.parms.instant) {
			return true;
		}

		// reflection branch is children etc
		if (parentBranch != null && !parentBranch.gameObject.activeInHierarchy) {
			return false;
		}

		if (hasBranched || !canGrow || recycled || isStump ||
			(infected && !tree.parms.isRed) || prunedOff ||
			tree.isDecaying) {
			return false;
		}

		if (lifeTime < branchingTime) {
			return false;
		}

		if (!tree.CanBranch()) {
			return false;
		}

		if (depth >= tree.maxDepth && length < branchParms.minLengthToSplit) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Picks one heading from attraction, wind and a steering rule, then spawns children around it:
	/// a continued trunk, a left and a right split, and random minibranches. hasBranched is set
	/// first so this runs once per growth cycle, and the random seed is reset from this branch.
	/// </summary>
	public void Branch() {
		hasBranched = true;

		tree.SetRandomSeed(this);

		float branchAngle = currAngle;

		// tracking any attractors
		if (!tree.parms.isRoots) {
			branchAngle = AngleAfterAttract();
		}

		// wind
		if (!tree.parms.isRoots && LevelState.Instance.IsWind()) {
			if (!LevelState.Instance.IsWindVolumes() || windVolume != null) {
				branchAngle = AngleAfterWind(branchAngle);
			}
		}

		// modify angle
		if (tree.GetHeliotropism() != 0f) {
			// given in input, adjust immediately
			float range = Mathf.Abs(tree.GetHeliotropism()) * Mathf.Lerp(10f, 40f, (float)GetDepthIndex() / tree.maxDepth);
			// Heliotropism turns the heading toward the tree's up, or opposite when negative, by
			// up to its size times 10 to 40 degrees by depth; 0.5 at depth index 2 of 4 allows
			// 12.5 degrees.
			float newAngle = tree.transform.eulerAngles.z + Random.Range(-15f, 15f);
			if (tree.GetHeliotropism() < 0f) {
				newAngle += 180f;
			}

			branchAngle = Mathf.MoveTowardsAngle(branchAngle, newAngle, range);
		} else if (tree.parms.isRoots) {
			// aim towards the sky
			branchAngle = Mathf.MoveTowardsAngle(branchAngle, tree.transform.eulerAngles.z + Random.Range(-15f, 15f), Mathf.Lerp(5f, 40f, (float)GetDepthIndex() / tree.maxDepth));
		} else if (HasAvoidedObstacle() && Mathf.Abs(Mathf.DeltaAngle(branchAngle, 0f)) > Random.Range(38f, 45f)) {
			// steer back towards vertical
			branchAngle = Mathf.MoveTowardsAngle(branchAngle, 0f + Random.Range(-15f, 15f), 15f);
		}

		// calculate next depth
		int nextDepth = Mathf.Min(depth + 1, tree.parms.maxExtendedDepth);
		// nextDepth is capped at maxExtendedDepth and the tree's current max depth is raised to
		// it.
		tree.currMaxDepth = Mathf.Max(tree.currMaxDepth, nextDepth);

		// calculate new attributes
		float defaultBranchAngle = branchAngle;

		// split/minibranch spawn angle
		float splitAngle = branchParms.branchAngles.Evaluate(depth);

		// calculate branch skip chance
		bool skipLeft = false, skipRight = false, continueTrunk = false;

		// On teasers only branches at depth 2 or more skip, and at most one side; elsewhere a
		// single chance picks one side by coin toss.
		if (LevelState.Instance.isTeaser) {
			skipLeft = depth >= 2 && Random.value <= branchParms.chanceSkipBranch.Evaluate(depth);
			skipRight = depth >= 2 && !skipLeft && Random.value <= branchParms.chanceSkipBranch.Evaluate(depth);
			continueTrunk = depth >= 2 && Random.value < branchParms.chanceContinueTrunk.Evaluate(depth);
		} else {
			if (Random.value <= branchParms.chanceSkipBranch.Evaluate(depth)) {
				// cointoss
				bool sideToSkip = Util.Cointoss();
				skipLeft = sideToSkip;
				skipRight = !sideToSkip;
			}
			continueTrunk = Random.value < branchParms.chanceContinueTrunk.Evaluate(depth);
		}

		// enforce branchesPerDepth
		if (branchParms.enableBranchesPerDepth) {
			// With branchesPerDepth on, the trunk continues exactly while the same-depth chain is
			// shorter than the allowed count, and the continued branch keeps this depth so the
			// chain keeps counting.
			continueTrunk = currBranchesAtDepth < GetMaxBranchesPerDepth();
		}

		// spawn trunk
		bool hasMiniBranches = skipLeft || skipRight || continueTrunk;
		bool definitelyMiniBranch = false;
		float minibranchOffset = -1f;
		// A continued trunk goes nearly straight with twice the angle jitter, takes this branch's
		// side and suppresses both splits; the -1 offset places it at the trunk top offset like
		// other end children.
		if (continueTrunk) {
			// override default angle, use a straight branch with small variance
			branchAngle = defaultBranchAngle + 2f * Random.Range(-branchParms.angleRandom, branchParms.angleRandom);

			// left & right are handled by front
			skipLeft = skipRight = true;

			// must allow for depth to match
			if (branchParms.enableBranchesPerDepth) {
				nextDepth = depth;
			}

			TreeBranch bb = tree.GetTreeBranch(tree.parms.branchPrefab.Spawn(transform.position, Quaternion.Euler(0f, 0f, branchAngle)).gameObject);
			bb.Setup(isRight, tree, nextDepth, this, minibranchOffset, definitelyMiniBranch, hasMiniBranches);
		}

		// left & right branches
		if (!skipLeft) {
			// The left child turns by +splitAngle and the right by -splitAngle, each with its own
			// jitter.
			branchAngle = defaultBranchAngle + splitAngle + Random.Range(-branchParms.angleRandom, branchParms.angleRandom);
			TreeBranch bb = tree.GetTreeBranch(tree.parms.branchPrefab.Spawn(transform.position, Quaternion.Euler(0f, 0f, branchAngle)).gameObject);
			bb.Setup(false, tree, nextDepth, this, minibranchOffset, definitelyMiniBranch, hasMiniBranches);
		}
		if (!skipRight) {
			branchAngle = defaultBranchAngle - splitAngle + Random.Range(-branchParms.angleRandom, branchParms.angleRandom);
			TreeBranch bb = tree.GetTreeBranch(tree.parms.branchPrefab.Spawn(transform.position, Quaternion.Euler(0f, 0f, branchAngle)).gameObject);
			bb.Setup(true, tree, nextDepth, this, minibranchOffset, definitelyMiniBranch, hasMiniBranches);
		}

		// minibranches
		for (int minibranches = 0; minibranches < branchParms.maxMiniBranchesPerBranch; minibranches++) {
			if (CanSpawnMiniBranch()) {
				// Each attempt is independent. Random.Range with ints excludes the upper bound, so
				// a minibranch sits 3 or 4 depths deeper, attaches 20–80% along this branch, waits
				// 0.5–3 s of lifeTime and angles out at twice the split angle on a random side.
				int minis = Random.Range(3, 5);
				float side = Util.RandomSign();
				float miniAngle = defaultBranchAngle + 2f * side * splitAngle + Random.Range(-branchParms.angleRandom, branchParms.angleRandom);
				nextDepth = depth + minis;
				minibranchOffset = Random.Range(0.2f, 0.8f);

				float delay = Random.Range(0.5f, 3f);

				definitelyMiniBranch = true;
				TreeBranch bb = tree.GetTreeBranch(tree.parms.branchPrefab.Spawn(transform.position, Quaternion.Euler(0f, 0f, miniAngle)).gameObject);
				bb.Setup(side < 0f, tree, nextDepth, this, minibranchOffset, definitelyMiniBranch, hasMiniBranches, delay);
			}
		}
	}

	/// <summary>
	/// Whole values are used as they are; a fractional value rounds up with probability equal to
	/// its fraction in both cases, so 2.3 gives 3 about 30% of the time and 2.7 gives 3 about 70%.
	/// The result is cached.
	/// </summary>
	private int GetMaxBranchesPerDepth() {
		if (maxBranchesAtDepth != -1) {
			return maxBranchesAtDepth;
		}

		float val = branchParms.branchesPerDepth.Evaluate(depth);
		float rounded = Mathf.Round(val);
		if (Mathf.Approximately(val, rounded)) {
			return (int)rounded;
		}

		float floor = Mathf.Floor(val);
		float ceil = Mathf.Ceil(val);
		float remainder = val - floor;

		int branches;
		if (remainder < 0.5f) {
			// probability of floor decreases as remainder approaches 0.5f
			if (Random.value > remainder) {
				branches = (int)floor;
			} else {
				branches = (int)ceil;
			}
		} else {
			// probability of ceil increases as remainder approaches 1f
			if (Random.value < remainder) {
				branches = (int)ceil;
			} else {
				branches = (int)floor;
			}
		}

		maxBranchesAtDepth = branches;

		return branches;
	}

	/// <summary>
	/// Counts this branch and each ancestor in turn while the depth matches, stopping at the first
	/// differing depth or the root; a chain of three same-depth branches gives 3.
	/// </summary>
	private int GetCurrBranchesAtDepth(int _depth, int cnt = 0) {
		if (depth != _depth) {
			return cnt;
		}

		if (parentBranch == null) {
			return cnt + 1;
		}

		return parentBranch.GetCurrBranchesAtDepth(_depth, cnt + 1);
	}

	/// <summary>
	/// Chooses the nearest attract node within its radius, shrinking the distance by 10% for nodes
	/// on this branch's own side; a later node wins ties. The heading moves toward the node by up
	/// to twice the split angle, with ±10 degrees of noise; repel nodes use the arctangent of the
	/// offset instead.
	/// </summary>
	private float AngleAfterAttract() {
		float future = currAngle;

		Vector3 branchPos = containerTransform.position;

		AttractNode bestNode = null;
		float bestDist = Mathf.Infinity;
		for (int i = 0; i < GameState.Instance.attractNodes.Count; i++) {

			AttractNode an = GameState.Instance.attractNodes[i];
			float dist = Vector2.Distance(branchPos, an.transform.position);
			if (dist > an.radius) {
				continue;
			}

			// slight preference to attract on your own side
			if (!IsRight()) {
				if (an.transform.position.x < branchPos.x - 0.1f) {
					dist *= 0.9f;
				}
			} if (IsRight()) {
				if (an.transform.position.x > branchPos.x + 0.1f) {
					dist *= 0.9f;
				}
			}

			// best one
			if (dist > bestDist) {
				continue;
			}
			bestDist = dist;
			bestNode = an;
		}

		if (bestNode == null) {
			return future;
		}

		future = Mathf.DeltaAngle(0f, future);
		Vector2 vector = bestNode.transform.position - branchPos;
		// The signed angle from straight up is negative toward +x, matching Z rotation, where
		// positive turns counterclockwise.
		float angleDiff = -Vector2.Angle(Vector2.up, vector);

		float dir = Mathf.Sign(Vector2.Dot(vector, Vector2.right));
		angleDiff = dir * angleDiff;

		if (bestNode.repel) {
			angleDiff = Mathf.Rad2Deg * Mathf.Atan(vector.y / vector.x);
		}

		float attractAmt = 2f;
		future = Mathf.MoveTowardsAngle(future, angleDiff, attractAmt * branchParms.branchAngles.Evaluate(depth));

		float randomMax = 10f;
		float random = Random.Range(-randomMax, randomMax);
		future += random;

		return future;
	}

	/// <summary>
	/// Turns the heading toward the wind direction, with ±15 degrees of noise, by wind strength /
	/// 100 times a factor from 0.75 for thin branches to 0.1 at full width; a strength 50 wind on a
	/// branch at half its max width lerps 0.2125 of the way.
	/// </summary>
	private float AngleAfterWind(float angle) {
		Vector2 wind = LevelState.Instance.wind;

		float angleDiff = -Vector2.Angle(Vector2.up, wind);
		float dir = Mathf.Sign(Vector2.Dot(wind, Vector2.right));
		angleDiff = dir * angleDiff + Random.Range(-15f, 15f);

		angle = Mathf.DeltaAngle(0f, angle);
		float windAmt = wind.magnitude / 100f;
		windAmt *= Mathf.Lerp(0.1f, 0.75f, 1f - width / maxWidth);
		angle = Mathf.LerpAngle(angle, angleDiff, windAmt);

		return angle;
	}

	/// <summary>
	/// The random draw comes first, so each call uses one random value whatever the depth rules
	/// decide.
	/// </summary>
	private bool CanSpawnMiniBranch() {
		if (Random.value > branchParms.miniBranchChance) {
			return false;
		}

		if (depth < branchParms.miniBranchMinDepth) {
			return false;
		}

		if (IsDirectMinibranch()) {
			return false;
		}

		return true;		
	}





	////////////////////
	// PRUNE METHODS //
	////////////////////

	public bool CanPrune() {
		// Falling, pruned, debouncing or decaying branches, and shallow red bush branches, cannot
		// be cut.
		if (!canPrune || prunedOff ||
			falling || tree.isDecaying) {
			return false;
		}

		if (tree.parms.isRed && tree.parms.isBush && depth < RED_DISPLAY_DEPTH) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Handles a cut: player checks and tutorial hooks, an energy refund for the part above the
	/// cut, an effect, then MarkPruned and SplitBranch. A null swipe means a non-player cut that
	/// uses the first swipe for sound and permission. White trees decay whole instead of splitting.
	/// </summary>
	public void Prune(PlayerSwipe playerSwipe, Vector2 worldPoint, Vector2 pruneVector, bool isSawBlade = false) {

		bool playerTriggered = true;
		if (playerSwipe == null) {
			playerSwipe = GameState.Instance.player.swipes[0];
			playerTriggered = false;
		}

		if (!CanPrune() || !playerSwipe.player.CanPrune()) {
			return;
		}

		if (tree.parms.isWhite) {
			tree.Decay(1.5f);
			return;
		}

		if (playerTriggered) {
			if (LevelState.Instance.isTutorialPrune || GameState.DEMO_MODE) {
				if (!GameState.firstTimePruned) {
					GameGUI.Instance.TutorialPruneEnd(false);

					if (GameState.Instance.IsFirstLevel() && IsOnMinibranch()) {
						LevelState.Instance.allowSmartCam = false;
						LevelState.Instance.camController.ZoomCameraTowardsOverTime(new Vector3(0, -1.4f, 0), 2.5f, 10f);
					}
				}
			}
		}

		if (tree.onPruned != null) {
			tree.OnPruned(this);
		}

		if (!isSawBlade) {
			playerSwipe.PlayPruneSound();
		}

		// figure out where we are pruning
		float splitPoint = GetSplitPoint(worldPoint);

		// queue up effects
		if (!isStump) {
			// Records the branch as a lost fruit source before the split, except for stumps.
			tree.FruitReserveAddPotential(this);
		}
		// The refund is computed before MarkPruned and SplitBranch change the length and children.
		float energyToReturn = GetEnergyToReturn(splitPoint);

		if (GameState.Instance.IsFirstLevel()) {
			tree.AddEnergyFirstLevel(energyToReturn, IsOnMinibranch());
		} else {
			tree.AddEnergy(energyToReturn, IsInShadow());
		}

		PruneEffect(GetPos(splitPoint));

		// split us into 2, using our own sprite & spawning a new one
		MarkPruned(splitPoint);
		// SplitBranch spawns the falling top piece before stumping, since the top piece copies
		// this branch's full length, vertices, pruned children and fruit.
		SplitBranch(splitPoint, worldPoint, pruneVector);
	}


	/// <summary>
	/// Works like Prune without player checks or tutorial hooks. With breakExtraAmount the cut
	/// moves 0.05 toward the base and the world point is recomputed there.
	/// </summary>
	public void Break(Vector2 worldPoint, bool breakExtraAmount = false) {
		if (!CanPrune()) {
			return;
		}

		PlayBreakSound();

		// figure out where we are pruning
		float splitPoint = GetSplitPoint(worldPoint);
		if (breakExtraAmount) {
			splitPoint -= 0.05f;
			worldPoint = GetPos(splitPoint);
		}

		// queue up effects
		if (!isStump) {
			tree.FruitReserveAddPotential(this);
		}
		tree.AddEnergy(GetEnergyToReturn(splitPoint), IsInShadow());
		PruneEffect(worldPoint);

		// split us into 2, using our own sprite & spawning a new one
		MarkPruned(splitPoint);
		SplitBranch(splitPoint, worldPoint, Vector2.zero, true);
	}

	/// <summary>
	/// Reseeding Unity's shared Random with the frame count makes breaks in the same frame pick the
	/// same clip, volume and pitch; it also resets the sequence other random draws use.
	/// </summary>
	public void PlayBreakSound() {
		// debounce
		if (Time.time - lastBreakSoundTime < BREAK_SOUND_DEBOUNCE) {
			return;
		}
		lastBreakSoundTime = Time.time;

		// when two sound overlap 
		Random.seed = Time.frameCount;

		// play sound at limited volume
		int clipIndex = Random.Range(0, branchParms.branchBreakClips.Length);
		GameState.Instance.player.PlaySound(
			branchParms.branchBreakClips[clipIndex],
			Random.Range(0.05f, 0.1f),
			Random.Range(0.75f, 1.0f));
	}

	/// <summary>
	/// With a cut point it returns the default area above the cut: area 0.4, length 2 and cut 0.5
	/// return 0.3. Without one it returns the whole default area and, for a childless non-stump
	/// below maxDepth, the binary subtree it would have grown: a depth 2 leaf with max 4 adds two
	/// level-3 and four level-4 areas. Extra energy spent is added, the last level multiplies by
	/// 1.5, and each child adds its own full refund.
	/// </summary>
	public float GetEnergyToReturn(float splitPoint = -1f) {
		// this algorithm will take into account only returning the current pruning split,
		// and giving a small amount of reward for siblings and children that are on the 'same layer' as us
		float returnEnergy = 0f;

		if (splitPoint > 0f) {
			returnEnergy = GetDefaultMaxArea() * (1f - (splitPoint / length));
		} else {
			returnEnergy += GetDefaultMaxArea();
			float childArea = 0f;
			if (!isStump && tree != null && depth < tree.maxDepth && directChildren.Count == 0) {
				// we are a leaf on an imcomplete tree,
				// count the area that would have been taken over by our full grown branches
				// this method accounts for this scenario happening across multiple depths
				for (int i = GetDepthIndex() + 1; i <= tree.maxDepth; i++) {
					childArea = branchParms.branchLengths.Evaluate(i) * branchParms.branchWidths.Evaluate(i);
					returnEnergy += childArea * Mathf.Pow(2, i - GetDepthIndex());
				}
			}
		}

		// if we have already used extra energy here, return it too
		returnEnergy += extraEnergyUsed;

		if (GameState.Instance.IsLastLevel()) {
			returnEnergy *= 1.5f;
		}

		// add child amounts
		for (int i = 0; i < directChildren.Count; i++) {
			if (directChildren[i] == null) {
				continue;
			}
			returnEnergy += directChildren[i].GetEnergyToReturn();
		}

		return returnEnergy;
	}

	private void PruneEffect(Vector3 pos) {
		ParticleSystem ps = tree.parms.pruneEffectPrefab.Spawn(pos, Quaternion.identity, true);
		if (ps == null) {
			return;
		}
		ps.Play();
	}

	/// <summary>
	/// Stops this branch, drops its fruit and marks every child subtree pruned. On a split the
	/// stump keeps its tree id, and direct minibranches attached below the cut stay: one at offset
	/// 0.4 on a length-2 branch starts at 0.8 and survives a cut at 1.2.
	/// </summary>
	public void MarkPruned(float splitPoint = -1f) { // -1f means all branches, not specific one
		bool isSplit = splitPoint != -1f;

		// pruning ref
		prunedOff = true;
		currentlyGrowing = canGrow = false;

		// stops lengthening, branching, sprouting etc
		Stop();

		if (!isSplit) {
			tree.branches.Remove(id);
		}

		if (myFruit.Count > 0) {
			LoseFruit(splitPoint);
		}

		if (hitObstacle) {
			LevelState.Instance.numBranchesPrunedFromRocks++;
		}

		// need to do this branch prune step BEFORE GameState.Instance.player.UpdateCanPrune()
		// is called, or else it will incorrectly thinks it has branches to prune
		for (int i = 0; i < directChildren.Count; i++) {
			TreeBranch bb = directChildren[i];
			if (bb == null) {
				continue;
			}

			// if this is the split branch don't kill all the minibranches!
			if (isSplit && bb.IsDirectMinibranch()) {
				float minibranchStart = bb.parentOffset * transform.localScale.y;
				if (minibranchStart < splitPoint) {
					continue;
				}
			}

			if (bb.prunedOff) {
				continue;
			}

			// turns off grow & prune for all kids
			bb.MarkPruned();
		}

		// pruned in half -> only half has current potential to grow
		// .. so it is effectively pruned off for now to family tree
		if (isSplit && parentBranch != null) {
			parentBranch.UpdateCanGrow();
		}
	}

	/// <summary>
	/// With a cut point only fruit at or beyond it is lost; otherwise all of it.
	/// </summary>
	private void LoseFruit(float splitPoint = -1f) {
		if (myFruit.Count == 0) {
			return;
		}

		if (splitPoint > 0f) {
			for (int i = 0; i < myFruit.Count; i++) {
				if (myFruit[i].distOnBranch >= splitPoint) {
					myFruit[i].Lose(false);
				}
			}
		} else {
			for (int i = 0; i < myFruit.Count; i++) {
				myFruit[i].Lose(false);
			}
		}
	}

	/// <summary>
	/// The cut point is the world distance from the branch base, which StumpMe uses as the stump's
	/// new length.
	/// </summary>
	private float GetSplitPoint(Vector2 point) {
		return Mathf.Abs(Vector2.Distance(point, containerTransform.position));
	}

	private void SplitBranch(float splitPoint, Vector2 worldPoint, Vector2 pruneVector, bool isBreak = false) {
		SpawnTopPiece(splitPoint, worldPoint, pruneVector, isBreak);
		StumpMe(splitPoint, worldPoint, pruneVector, isBreak);
	}

	/// <summary>
	/// Shortens the branch to the cut, reshapes its top as a clean cut or a jagged break, unlinks
	/// children moved to the falling piece, and keeps the stump live but unable to branch. Regrowth
	/// and a prune debounce are armed, and a partial infection is cleared unless the parent is
	/// infected too.
	/// </summary>
	private void StumpMe (float splitPoint, Vector2 point, Vector2 pruneVector, bool isBreak = false) {
		// shorten branch
		length = splitPoint;
		UpdateCachedPositions();

		// prune off bottom mesh
		if (!IsTiny()) {
			Vector3 splitPointWorld = GetPos(1f);
			if (isBreak) {
				BreakBottomMesh();
			} else {
				PruneBottomMesh(splitPointWorld, pruneVector);
			}
		}

		// remove pruned off child branches
		for (int i = directChildren.Count - 1; i >= 0; i--) {
			// Walking backward keeps the swap-remove from moving an unchecked child into a slot
			// already visited.
			if (directChildren[i].prunedOff) {
				RemoveChild(directChildren[i]);
			}
		}

		// no longer pruned off as long as it is visible
		// this is how it grows again one it's generation has already been pruned
		prunedOff = false;

		// stumps cannot branch further, to prevent confusing reflections
		isStump = true;

		// enable regrow if tree supports it
		if (tree.parms.regrow) {
			regrowTimer = REGROW_DELAY;
		} else if (tree.parms.isRed) {
			regrowTimer = RED_REGROW_DELAY;
		}
		
		canPrune = false;
		pruneDebounceTimer = PRUNE_DEBOUNCE_TIME;

		if (infected && !fullyInfected) {
			if (parentBranch == null || !parentBranch.infected) {
				ClearInfection();
			}
		}
	}

	/// <summary>
	/// Lengthening resumes from the current length through the timed phase, and a new split is
	/// scheduled shortly after.
	/// </summary>
	private void Regrow() {
		isStump = false;
		canGrow = true;
		hasBranched = false;
		ratioOfDefaultMaxLength = length / defaultMaxLength;
		branchingTime = lifeTime + LOCKIN_SPREAD_TIME;
	}

	/// <summary>
	/// Shapes the falling piece: vertices near its bottom become the slanted cut, with the cut's
	/// slope clamped to ±0.5, cap vertices take the top edge's slope, and the rest return to their
	/// offsets. The top slope is multiplied by lengthRatio because the shorter piece's Y scale
	/// shrinks by that ratio; a piece cut from length 2 to 0.5 uses 4 times the slope. A purely
	/// vertical cut direction leaves the copied vertices as they are.
	/// </summary>
	private void PruneTopMesh (Vector3 pruneDirection, float lengthRatio) {
		pruneDirection = transform.InverseTransformVector(pruneDirection);

		// make sure we're not dividing by zero...
		if (pruneDirection.x == 0f) {
			return;
		}

		float x_buffer = 0.0f;
		float factor = Mathf.Clamp(pruneDirection.y / pruneDirection.x, -0.5f, 0.5f);
		float y_buffer = 0.0f;
		
		mesh.MarkDynamic();

		Vector2 topSlope = new Vector2(
			meshVertices[11].x - meshVertices[9].x,
			meshVertices[11].y - meshVertices[9].y);
		float verticalSlope = topSlope.y / topSlope.x;
		verticalSlope *= lengthRatio;

		for (int i = 0; i < meshVertices.Length; i++) {
			// caps
			bool isCapIndex = false;
			for (int j = 0; j < meshCapVertices.Length; j++) {
				if (meshCapVertices[j] == i) {
					isCapIndex = true;
					break;
				}
			}
			if (isCapIndex) {
				float x = meshVertices[i].x - x_buffer;
				float y2 = meshVertexOffsets[7].y + verticalSlope * x;
				meshVertices[i] = new Vector3(meshVertices[i].x, y2, meshVertices[i].z);
			}

			// bottom
			else if (meshVertices[i].y < 0.1f) {
				float x = meshVertexOffsets[i].x;
				// A piece cut from the trunk has id 0, and its bottom corners are set to x -0.4
				// for vertex 12 and 0.4 for the other.
				if (id == 0) {
					if (i == 12) {
						x = -0.4f;
					} else {
						x = 0.4f;
					}
				}

				float relX = x - x_buffer;
				float y2 = y_buffer + factor * relX;
				meshVertices[i] = new Vector3(x, y2, meshVertices[i].z);
			}

			// untouched
			else {
				meshVertices[i] = meshVertexOffsets[i];
			}
		}
		mesh.vertices = meshVertices;
	}

	/// <summary>
	/// Shapes the stump after it is shortened: vertices above local Y 0.9 form the cut, with slope
	/// clamped to ±0.5, and the rest return to their recorded offsets. A vertical cut direction
	/// leaves the mesh unchanged.
	/// </summary>
	private void PruneBottomMesh(Vector3 splitPointWorld, Vector3 pruneDirection) {
		Vector3 splitPointLocal = transform.InverseTransformPoint(splitPointWorld);
		pruneDirection = transform.InverseTransformVector(pruneDirection);

		// make sure we're not dividing by zero...
		if (pruneDirection.x == 0f) {
			return;
		}

		float x_buffer = 0.0f;
		float factor = Mathf.Clamp(pruneDirection.y / pruneDirection.x, -0.5f, 0.5f);
		// The cut sits at the split point's height along the branch.
		float y_buffer = splitPointLocal.y;
		
		mesh.MarkDynamic();

		for (int i = 0; i < meshVertices.Length; i++) {
			if (meshVertices[i].y > 0.9f) {
				float x = meshVertices[i].x - x_buffer;
				float y2 = y_buffer + factor * x;
				meshVertices[i] = new Vector3(meshVertices[i].x, y2, meshVertices[i].z);
			} else {
				meshVertices[i] = meshVertexOffsets[i];
			}
		}
		mesh.vertices = meshVertices;
	}

	/// <summary>
	/// A break jitters the stump's top vertices, up to 0.05 sideways and 0.01–0.02 up for even
	/// indices or down for odd ones.
	/// </summary>
	private void BreakBottomMesh() {
		mesh.MarkDynamic();

		for (int i = 0; i < meshVertices.Length; i++) {
			if (meshVertices[i].y > 0.9f) {
				float sign = i % 2 == 0 ? 1f : -1f;
				float randX = Random.Range(-0.05f, 0.05f);
				float randY = sign * Random.Range(0.01f, 0.02f);
				meshVertices[i] = new Vector3(meshVertices[i].x + randX, meshVertices[i].y + randY, meshVertices[i].z);
			}
		}
		mesh.vertices = meshVertices;
	}

	/// <summary>
	/// The falling piece is a fresh branch at the cut point with this branch's rotation; it is
	/// recycled on the spot instead of falling when ShouldSkipFall says so.
	/// </summary>
	private void SpawnTopPiece(float splitPoint, Vector2 worldPoint, Vector2 pruneVector, bool isBreak = false) {
		bool shortFall = false;
		Transform topPiece = tree.parms.branchPrefab.Spawn(worldPoint, containerTransform.rotation);
		TreeBranch bb = topPiece.GetComponentInChildren<TreeBranch>();
		bb.SetupTopPiece(this, splitPoint, worldPoint, pruneVector);
		if (bb.ShouldSkipFall()) {
			bb.RecycleMe(true);
		} else {
			bb.Fall(shortFall);
		}
	}

	/// <summary>
	/// Copies the stump's vertices and offsets before Setup, whose prunedOff argument skips
	/// SetupMesh so the copy is kept. The piece is rootless, placed at the cut, given the negated
	/// id and left out of the tree's branch table. Its length is the stump's full length minus the
	/// cut, so 2 cut at 0.5 leaves 1.5 and a lengthRatio of 1.33.
	/// </summary>
	public void SetupTopPiece(TreeBranch stumpBranch, float splitPoint, Vector2 worldPoint, Vector2 pruneVector, bool isBreak = false) {
		// set mesh vertices
		for (int i = 0; i < meshVertexOffsets.Length; i++) {
			meshVertexOffsets[i] = stumpBranch.GetMeshVertexOffsetByIndex(i);
		}
		for (int i = 0; i < meshVertices.Length; i++) {
			meshVertices[i] = stumpBranch.GetMeshVertexByIndex(i);
		}
		mesh.vertices = meshVertices;

		// other set up
		Setup(
			stumpBranch.isRight,
			stumpBranch.tree,
			stumpBranch.depth,
			null,
			-1f,
			false,
			false,
			0f,
			true);
		containerTransform.position = worldPoint;

		id = -stumpBranch.id;

		// set scale
		length = stumpBranch.length;
		SetColor(stumpBranch.GetColor());
		transform.localScale = stumpBranch.transform.localScale;

		float origLength = length;
		length -= splitPoint;
		float lengthRatio = origLength / length;

		if (!IsTiny()) {
			PruneTopMesh(pruneVector, lengthRatio);
		}

		// move old children and fruit
		for (int i = 0; i < stumpBranch.directChildren.Count; i++) {
			// Children already marked pruned move under the falling piece so they fall with it;
			// StumpMe unlinks them from the stump afterwards.
			TreeBranch bb = stumpBranch.directChildren[i];
			if (bb == null) {
				continue;
			}
			if (bb.prunedOff) {
				bb.SetParent(this);
				AddChild(bb);
			}
		}

		// Fruit at or beyond the cut moves to the piece; walking backward keeps RemoveAt from
		// skipping entries, and inactive fruit stays.
		for (int i = stumpBranch.myFruit.Count - 1; i >= 0; i--) {
			if (stumpBranch.myFruit[i].distOnBranch >= splitPoint) {
				if (!stumpBranch.myFruit[i].gameObject.activeInHierarchy) {
					continue;
				}
				stumpBranch.myFruit[i].transform.parent = containerTransform;
				myFruit.Add(stumpBranch.myFruit[i]);
				stumpBranch.myFruit.RemoveAt(i);
			}
		}
	}




	//////////////////////
	// FALLING METHODS //
	/////////////////////

	public bool ShouldSkipFall() {
		// Pieces with children, on the first level or while the camera is zoomed in always fall;
		// otherwise a tiny piece, or on a coin toss a thin short one, is recycled instead.
		if (directChildren.Count > 0) {
			return false;
		}

		if (GameState.Instance.IsFirstLevel()) {
			return false;
		}

		if (LevelState.Instance.camController.IsZoomedIn()) {
			return false;
		}

		return IsTiny() || (width < 0.03f && length < 0.1f && Util.Cointoss());
	}

	/// <summary>
	/// Browns the piece and its pruned children, then tweens the detached container 12.5 units
	/// below ground with ease-in while spinning it 0.75–1.5 turns away from its side, or a random
	/// half to full turn for a trunk. The recycle timer matches the fall time.
	/// </summary>
	public void Fall (bool shortFall) {
		FallDecay();

		float fallTime = branchFallTime;
		if (shortFall) {
			fallTime = branchFallTime_Short;
		}

		Vector3 pos = transform.position;
		pos.y = LevelState.Instance.groundPosY - 12.5f;

		fallMoveLT = LeanTween.move(containerTransform.gameObject, pos, fallTime)
			.setEase(LeanTweenType.easeInQuad);

		float dir = isRight ? -1f : 1f;
		float angle = dir * (Random.Range(0.75f, 1.5f) * 360f);

		if (isTrunk) {
			angle = Util.RandomSign() * (Random.Range(0.5f, 1f) * 360f);
		}
		fallRotLT = LeanTween.rotateZ(containerTransform.gameObject, angle, fallTime)
			.setEase(LeanTweenType.easeInQuad);

		containerTransform.parent = null;

		fallRecycleTimer = fallTime;
	}

	/// <summary>
	/// Runs once per branch; with a delay it defers the browning to fallDecayTimer. Pruned children
	/// get the delay plus one frame per generation, so the colour ripples outward, except on
	/// teasers and trailers, where all use the same delay.
	/// </summary>
	public void FallDecay(float delay = 0f) {
		if (falling || fallDecayTimer > 0f) {
			return;
		}

		if (delay > 0f) {
			fallDecayTimer = delay;
		} else {
			FallDecay_Internal();
		}

		// tell my kids to run the FallDecay too
		for (int i = 0; i < directChildren.Count; i++) {
			TreeBranch bb = directChildren[i];

			if (bb == null || !bb.prunedOff) {
				continue;
			}

			if (LevelState.Instance.isTeaser || LevelState.Instance.isTrailer) {
				bb.FallDecay(delay);
			} else {
				bb.FallDecay(delay + Time.deltaTime);
			}
		}
	}

	/// <summary>
	/// Marks the branch as falling, ends any boost and infection, and tweens the mesh to fallColor
	/// over 0.5 s.
	/// </summary>
	private void FallDecay_Internal() {
		falling = true;
		StopBoost();

		// stop any infections from being stopped here from propagating on the tree
		if (infected) {
			ClearInfection();
		}

		// browniate
		GameState.Instance.ColorToBranch(
			gameObject, fallColor, 0.5f, 
			ref meshColors, meshFilter, this);
	}







	////////////////
	// FRUIT METHODS
	////////////////


	// this only taks into account that the spawn rules of spawner, not that it can spawn any fruit
	private bool CanSpawnerBranchSpawnFruit() {
		// RunSpawnFruit keeps its loop going while this holds for the spawning branch.
		if (isStump || prunedOff || infected || recycled) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// A candidate must be live, out of shadow, fruitless and long enough, and is then refused at
	/// random more often the more energy is available: energy 1 refuses 47.5% of the time and
	/// energy 2 or more 95%, from a seed reset for this branch.
	/// </summary>
	private bool CanSpawnFruit() {
		if (isStump || prunedOff || infected || recycled || IsInShadow()) {
			return false;
		}

		// dont spawn fruit when we've already promised to spawn one
		if (HasFruit()) {
			return false;
		}

		if (LevelState.Instance.IsFinishingLevel()) {
			return false;
		}

		// needs to grow up first!
		if (length < tree.parms.fruitParms.minLengthToSpawnFruit) {
			return false;
		}

		tree.SetRandomSeed(this);
		float energyAvail = GetTotalEnergyAvail();
		float noResourceBufferRatio = Mathf.Lerp(0.0f, 0.95f, energyAvail/2f);
		if (Random.value < noResourceBufferRatio) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// A bonus check ignores stumps and shadow; a normal check matches CanSpawnFruit's status rules
	/// without its energy roll.
	/// </summary>
	public bool CanStillSpawnFruit(bool isBonus = false) {
		if (isBonus) {
			if (infected || recycled || prunedOff) {
				return false;
			}

			return true;
		}

		if (isStump || prunedOff || infected || recycled || IsInShadow()) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Only branches in the fruit depth window, and not children of a min-depth branch, act as
	/// spawners, apart from a rare deep-branch case at chapter index 0. A spawner waits for growth,
	/// places one main fruit on a random fruit-bearing descendant or itself, adds a god-ray bonus,
	/// then keeps placing reserve and bonus fruit while it stays valid. Every spawn waits out the
	/// global throttle.
	/// </summary>
	private IEnumerator RunSpawnFruit() {
		bool chapterOneSpecialCase = false;
		if (GameState.Instance.chapterIndex == 0 && depth > tree.maxDepth + 2 && Random.value < 0.08f) {
			chapterOneSpecialCase = true;
		}
		if (!chapterOneSpecialCase) {
			if (!directMinibranch) {
				if (depth < tree.parms.fruitParms.minFruitDepth || depth > tree.parms.fruitParms.maxFruitDepth) {
					yield break;
				}
			}

			if (directMinibranch && depth < tree.parms.fruitParms.minFruitDepth) {
				yield break;
			}

			// do not overlap with the parent of the min fruit
			if (parentBranch != null && parentBranch.depth == tree.parms.fruitParms.minFruitDepth) {
				yield break;
			}
		}

		spawningFruit = true;
		
		minFruitSpawnTime = GameState.Instance.IsFirstLevel() ? 0.5f : MIN_FRUIT_SPAWN_TIME;
		maxFruitSpawnTime = GameState.Instance.IsFirstLevel() ? 1f : MAX_FRUIT_SPAWN_TIME;

		// branches take time to grow...
		// adjust based on how quickly tree is getting there
		float growthTimeRatio = 1f / growthRateFactor;
		// Waits scale with 1 / growthRateFactor; at factor 2 the first wait is 1.25–3 s, and the
		// special case shortens it to 15%.
		float time = growthTimeRatio * Random.Range(2.5f, 6f);
		if (chapterOneSpecialCase) {
			time *= 0.15f;
		}
		yield return new WaitForSeconds(time);
		if (!CanSpawnerBranchSpawnFruit()) {
			yield break;
		}

		while (FruitManagerThrottle()) {
			yield return null;
		}
		tree.SetRandomSeed(this);

		// spawn!
		bool shouldSpawnMainFruit = true;
		if (directMinibranch && Random.value > branchParms.miniBranchFruitChance) {
			shouldSpawnMainFruit = false;
		}

		UpdateFruitBearingChildren();
		// Polls every 0.1–0.25 s until some descendant qualifies.
		while (allFruitBearingChildren.Count == 0) {

			// check back soon
			yield return new WaitForSeconds(Random.Range(0.1f, 0.25f));

			while (FruitManagerThrottle()) {
				yield return null;
			}
			UpdateFruitBearingChildren();
		}

		tree.SetRandomSeed(this);
		TreeBranch childBranch;
		if (shouldSpawnMainFruit) {
			childBranch = allFruitBearingChildren[Random.Range(0, allFruitBearingChildren.Count)];
			childBranch.SpawnFruit();
			hasSpawnerBranchSpawnedFruit = true;
		}

		// wait before the god ray bonus
		yield return new WaitForSeconds(growthTimeRatio * 0.25f);
		while (FruitManagerThrottle()) {
			yield return null;
		}

		// God Ray
		GetBranchesInGodray();
		if (branchesInGodRay.Count > 0) {
			tree.SetRandomSeed(this);
			childBranch = branchesInGodRay[Random.Range(0, branchesInGodRay.Count)];
			childBranch.SpawnFruit(bonusFromGodRay: true);
			bonusFruitToSpawn--;
		}

		// delay between God Ray and Reserve!
		tree.SetRandomSeed(this);
		yield return new WaitForSeconds(growthTimeRatio * Random.Range(1f, 2f));

		// keep it going so that the potential fruit stays up to date
		while(CanSpawnerBranchSpawnFruit()) {
			UpdateFruitBearingChildren();

			if (tree.FruitInReserve() && allFruitBearingChildren.Count > 0) {
				tree.SetRandomSeed(this);
				childBranch = allFruitBearingChildren[Random.Range(0, allFruitBearingChildren.Count)];

				// Each fruit taken from the tree reserve is placed with a delay so the
				// redistribution effect arrives first, earns one more god-ray bonus, and removes
				// its branch from this pass's candidates.
				if (tree.FruitReserveRemove(1)) {
					float redistEffectTime = growthTimeRatio * Random.Range(0.6f, 1.0f);
					Fruit reserveFruit = childBranch.SpawnFruit(reserve: true, delay: redistEffectTime + 0.6f);
					bonusFruitToSpawn++;
					Util.RemoveSwapLast(allFruitBearingChildren, childBranch);

					// pretty effect
					for (int i = 0; i < GameState.Instance.fruit.Count; i++) {
						// The first fruit whose RedistEffect accepts plays the effect.
						if (GameState.Instance.fruit[i].RedistEffect(reserveFruit, redistEffectTime)) {
							break;
						}
					}
				}
			}

			// bonus fruit for branches in god rays
			if (bonusFruitToSpawn > 0) {
				GetBranchesInGodray();
				if (branchesInGodRay.Count > 0) {
					childBranch = branchesInGodRay[Random.Range(0, branchesInGodRay.Count)];

					// do-while always yields at least one frame before checking the throttle
					// again.
					do {
						yield return null;
					} while (FruitManagerThrottle());

					if (childBranch.CanStillSpawnFruit(false)) {
						childBranch.SpawnFruit(bonusFromGodRay: true);
						bonusFruitToSpawn--;
					}
				}
			}

			// throttle between keepalive spawns
			do {
				yield return null;
			} while (FruitManagerThrottle());
		}

		// done, available to reuse
		spawningFruit = false;
	}

	/// <summary>
	/// Keeps the candidates that can take fruit now and sit in a god ray.
	/// </summary>
	private void GetBranchesInGodray() {
		branchesInGodRay.Clear();
		
		for (int i = 0; i < allFruitBearingChildren.Count; i++) {
			if (allFruitBearingChildren[i].CanSpawnFruit() && allFruitBearingChildren[i].IsInGodRay()) {
				branchesInGodRay.Add(allFruitBearingChildren[i]);
			}
		}
	}

	/// <summary>
	/// A new random threshold is drawn each call against the static last spawn time, so any
	/// branch's spawn holds back all others; with a 0.125–0.2 range it is true for the first 0.125
	/// s after a spawn and false after 0.2 s.
	/// </summary>
	private bool FruitManagerThrottle() {
		return Time.time < lastFruitSpawnTime + Random.Range(minFruitSpawnTime, maxFruitSpawnTime);
	}

	// call this directly to ignore fruit manager,
	// the fruit manager always calls the one above.
	public Fruit SpawnFruit(bool bonusFromGodRay = false, bool reserve = false, float delay = 0f, bool bonusFromGrowth = false, bool bonusFromSecret = false) {

		// Refuses on the first level once the fruit score reaches 4, and on dead branches. The
		// fruit goes 30–80% along the branch with slight vertical jitter and, half the time,
		// tilted 45–112.5 degrees from the branch; its distance from the base is stored so cuts
		// can tell which side it is on. The shared spawn time read by the throttle is updated.
		if (GameState.Instance.IsFirstLevel()
			&& GameState.Instance.player.fruitScore >= 4) {
			return null;
		}

		// keeps dead branches from spawning fruit
		if (IsDead()) {
			return null;
		}

		if (LevelState.Instance.isTeaser && GameState.Instance.player.fruitScore == 1) {
			delay = Random.Range(0.8f, 1.0f);
		}

		Vector3 pos = GetPos(Random.Range(0.3f, 0.8f)) - Vector3.up * Random.Range(-0.05f, 0.05f); // percentage along branch
		float sign = Mathf.DeltaAngle(0f, currAngle) < 0f ? 1f : -1f;
		Quaternion rot = Quaternion.identity;		
		if (Random.value < 0.5f) {
			rot = Quaternion.Euler(
				0f,
				0f,
				currAngle + sign * (Random.Range(0.5f, 1.25f) * 90f));
		}

		Fruit f = tree.parms.fruitParms.fruitPrefab.Spawn(pos, rot);
		float dist = Mathf.Abs(Vector2.Distance(pos, containerTransform.position));

		f.Setup(this, dist, bonusFromGodRay, reserve, delay, bonusFromGrowth, bonusFromSecret);
		myFruit.Add(f);

		lastFruitSpawnTime = Time.time;

		return f;
	}

	/// <summary>
	/// Rebuilds candidates from the whole subtree, then appends this branch if it qualifies; every
	/// CanSpawnFruit call reseeds and draws from the random state.
	/// </summary>
	private void UpdateFruitBearingChildren() {
		allFruitBearingChildren.Clear();
		UpdateFruitBearingChildren_Internal(ref allFruitBearingChildren);

		if (CanSpawnFruit()) {
			allFruitBearingChildren.Add(this);
		} 
	}

	private void UpdateFruitBearingChildren_Internal(ref List<TreeBranch> _allFruitBearingChildren) {

		for (int i = 0; i < directChildren.Count; i++) {
			TreeBranch bb = directChildren[i];
			if (bb.CanSpawnFruit()) {
				_allFruitBearingChildren.Add(bb);
			}

			bb.UpdateFruitBearingChildren_Internal(ref _allFruitBearingChildren);
		}
	}

	public bool HasFruit() {
		return myFruit.Count > 0;
	}

	/// <summary>
	/// Estimates how many fruit this subtree can still give: 0 for stumps, pruned or too-deep
	/// branches and later links of a same-depth chain at min depth; 1 at min depth before the
	/// spawner's main fruit; a leaf above min depth counts the full binary subtree below it, so
	/// depth 2 with min 4 gives 4; otherwise the children's sum.
	/// </summary>
	public int GetPotentialFruit() {
		if (isStump || prunedOff || depth > tree.parms.fruitParms.minFruitDepth ||
			(depth == tree.parms.fruitParms.minFruitDepth && currBranchesAtDepth > 1)) {
			return 0;
		}

		int potentialFruit = 0;

		// if min fruit depth and there are multiple branches, we can ignore it because only the one branch will spawn it currently
		if (!hasSpawnerBranchSpawnedFruit && depth == tree.parms.fruitParms.minFruitDepth) {
			return 1;
		}

		// might have children!
		if (directChildren.Count == 0) {
			return (int)Mathf.Pow(2f, tree.parms.fruitParms.minFruitDepth - depth);
		} else {
			for (int i = 0; i < directChildren.Count; i++) {
				TreeBranch c = directChildren[i];

				if (c == null) {
					continue;
				}

				potentialFruit += c.GetPotentialFruit();
			}
		}

		return potentialFruit;
	}






	///////////////////
	// INFECT METHODS
	//////////////////

	public bool CanInfect() {
		// Already infected, pruned, recycled, falling or winning branches, and trees in placement
		// mode, refuse infection; this check also keeps the spread from looping back.
		if (recycled || infected || prunedOff || !canInfect || tree.placementMode || falling) {
			return false;
		}

		if (winColorTimer > 0f) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Starts a timed burn: growth and any boost stop, and infectDist becomes the incoming distance
	/// plus this branch's length. The time is Lerp(min, max, 1 - dist / 4) times the level factor,
	/// so a direct hit on a length-1 branch burns 1.37 s at factor 1; spread toward the tips,
	/// except to a sister, is scaled down further with depth, to 0.4 at depth 3 of 4.
	/// </summary>
	public void Infect(bool direct = false, bool isMovingUp = false, float _infectDist = 0f, bool isSister = false) {
		if (!CanInfect()) {
			return;
		}

		if (direct) {
			InfectEffect();
			if (Music.Instance != null) {
				Music.Instance.infectStinger.InfectLoopSound();
			}
			_infectDist = 0f;
			infectTime = MAX_INFECT_TIME;
		}

		infected = true;
		canGrow = false;

		if (boosted) {
			StopBoost();
		}

		infectDist = _infectDist + length;
		infectTime = Mathf.Lerp(MIN_INFECT_TIME, MAX_INFECT_TIME, 1f - infectDist / DIST_TO_LERP_INFECT) * LevelState.Instance.infectTimeFactor;
		if (isMovingUp && !isSister) {
			infectTime *= Mathf.Lerp(0.2f, 1f, 1f - (float)depth / (float)tree.maxDepth);
		}
		infectDir = isMovingUp ? 1f : -1f;
		infectTimer = infectTime;
		infectStartColor = GetColor();
	}

	/// <summary>
	/// Once burned through, the branch stops, infects its fruit and passes the infection on: toward
	/// the base to its parent, toward the tips to each child and the sister, all with the
	/// accumulated distance so farther branches burn shorter. Ids 0, 1 and 2 also reach the first
	/// root branch, and the trunk infects the seed and starts the tree node's infection.
	/// </summary>
	private void FinishInfect() {
		
		fullyInfected = true;
		Stop();
		InfectFruit();
		if (parentBranch != null) {
			parentBranch.Infect(false, false, infectDist);
		}

		for (int i = 0; i < directChildren.Count; i++) {
			TreeBranch bb = directChildren[i];
			if (bb == null) {
				continue;
			}
			bb.Infect(false, true, infectDist);
		}

		if (sisterBranch != null) {
			sisterBranch.Infect(false, true, infectDist, true);
		}

		// special root case
		if (id == 1 || id == 2 || id == 0) {
			if (tree.roots != null) {
				TreeBranch rootBranch = tree.roots.branches[0];
				if (rootBranch != null) {
					rootBranch.Infect(false, false, infectDist);
				}
			}
		}

		// black seed
		if (isTrunk && tree.seed != null) {
			tree.seed.Infect();
		}

		// explosion
		TreeNode treeNode = tree.GetTreeNode();
		if (isTrunk && treeNode != null) {
			treeNode.StartCoroutine(treeNode.Infect());
		}
	}

	/// <summary>
	/// Resets infection state without restoring canGrow, which Infect cleared.
	/// </summary>
	private void ClearInfection() {
		infectTimer = 0f;
		infectRatio = 0f;
		infected = fullyInfected = false;
	}

	private void InfectEffect() {
		ParticleSystem ps = tree.parms.infectionEffectPrefab.Spawn(GetEndPos(), Quaternion.identity, true);
		if (ps != null) {
			Util.SetZ(ps.transform, -2f);
		}
	}

	private void InfectFruit() {
		for (int i = 0; i < myFruit.Count; i++) {
			myFruit[i].Infect();
		}
	}





	////////////////////
	// ATTRACT METHODS
	///////////////////

	public bool CanAttract() {
		if (!canGrow || isStump) {
			return false;
		}

		if (prunedOff || infected || recycled ||
			falling || tree == null || tree.parms.isRoots) {
			return false;
		}

		// A trunk can be attracted only after its tree has broken through the surface.
		if (isTrunk && !tree.brokeThroughSurface) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Stores an attract heading one eased step from the current angle toward the target, which
	/// UpdateAngle follows until 0.25 s pass without another call. Smooth time shrinks with depth
	/// and strength and grows with ratio: the deepest branch at ratio 0 and strength 1 gets 0.175
	/// at 60 fps. A sawblade target is offset by a perpendicular unit vector so branches aim beside
	/// it.
	/// </summary>
	public void Attract(Vector3 attractPos, float ratio, bool highlight = true, float strength = 1f, bool sawblade = false, float radius = -1f) {
		attracted = true;
		attractHighlight = highlight;
		attractRatio = ratio;

		tree.SetRandomSeed(this);

		Vector3 offset = attractPos - containerTransform.position;

		// zero flyover
		if (sawblade) {
			offset += (Vector3)Util.PerpindicularUnitVector(offset);
		}

		attractAngle = -Vector3.Angle(Vector3.up, offset);
		float dir = Mathf.Sign(Vector3.Dot(offset, Vector3.right));
		// Target noise is ±5 degrees for the trunk and ±15 for other branches.
		float randomMax = depth == 0 ? 5f : 15f;
		float random = Random.Range(-randomMax, randomMax);
		attractAngle = dir * attractAngle + random;

		float flowCurrVelocity = 0f;
		// the deeper the branch the deeper the change
		float attractDepth = (float)GetDepthIndex() / Mathf.Max(tree.currMaxDepth, 1);
		float newSmoothFactor = 1f / strength * Mathf.Lerp(0.7f, 0.175f, attractDepth) * Mathf.Lerp(1f, 2f, ratio);
		newSmoothFactor *= Time.deltaTime * 60f;
		float newAngle = Mathf.SmoothDampAngle(
			currAngle, 
			attractAngle,
			ref flowCurrVelocity,
			newSmoothFactor);

		attractAngle = newAngle;
		lastAttractTime = Time.time;
	}

	/// <summary>
	/// With wind volumes, a branch bends if it is the trunk in a volume, or a non-tiny branch in a
	/// volume whose parent is outside one or whose depth is a multiple of 4; with global wind only
	/// the trunk and depth-4 branches bend, carrying their child containers with them.
	/// </summary>
	public bool CanWind(bool isWindVolumes = false) {
		if (recycled || prunedOff || tree == null) {
			return false;
		}

		if (isWindVolumes) {
			if (windVolume != null && isTrunk) {
				return true;
			}

			if (windVolume != null && !IsTiny() && parentBranch != null) {

				if (parentBranch.windVolume == null) {
					return true;
				}

				if (depth % 4 == 0) {
					return true;
				}

			}
		} else if (isTrunk || depth == 4) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// Sets up a gust for UpdateAngle rather than turning at once. The deflection fraction is
	/// strength / 100 times (depth + 3) times 0.03 for the trunk or 0.06 otherwise, so strength 50
	/// at depth 4 lerps 0.21 of the way; the gust starts after the delay and lasts twice time.
	/// </summary>
	public void Wind(Vector2 amount, float time, float delay = 0f) {
		float angleDiff = -Vector2.Angle(Vector2.up, amount);
		float dir = Mathf.Sign(Vector2.Dot(amount, Vector2.right));
		angleDiff = dir * angleDiff;

		float currentAngle = Mathf.DeltaAngle(0f, currAngle);

		// windAmt: higher gives you a bigger deflection angle
		float windAmt = amount.magnitude / 100f;
		if (depth == 0 ) {
			windAmt *= (depth + 3) * 0.03f;
		} else {			
			windAmt *= (depth + 3) * 0.06f;
		}
		angleDiff = Mathf.LerpAngle(currentAngle, angleDiff, windAmt);

		angleBeforeWind = currentAngle;
		windTargetAngle = angleDiff;
		windStartTime = Time.time + delay;
		windDuration = 2f * time;
	}

	/// <summary>
	/// Tweens the container toward the swipe direction over 0.75 times time with ease-out, by
	/// strength times 0.02 to 0.5 by depth; LerpAngle clamps that fraction at 1. Attracted, pruned
	/// or recycled branches return false.
	/// </summary>
	public bool Swipe(Vector2 amount, float time) {
		if (recycled || prunedOff || attracted || tree == null) {
			return false;
		}

		tree.SetRandomSeed(this);

		float angleDiff = -Vector2.Angle(Vector2.up, amount);
		float dir = Mathf.Sign(Vector2.Dot(amount, Vector2.right));
		angleDiff = dir * angleDiff;
		angleDiff += Random.Range(-7f, 7f);

		float currentAngle = Mathf.DeltaAngle(0f, currAngle);

		// swipeAmt: higher gives you a bigger deflection angle
		float swipeAmt = amount.magnitude * Mathf.Lerp(0.02f, 0.5f, (float)depth / tree.maxDepth);
		angleDiff = Mathf.LerpAngle(currentAngle, angleDiff, swipeAmt);

		LeanTween.rotateZ(containerTransform.gameObject, angleDiff, 0.75f * time).setEase(LeanTweenType.easeOutQuad);

		return true;
	}




	////////////////////
	// GROWTH METHODS
	///////////////////

	public bool CanBoost(GrowthNode growthNode = null) {
		if (infected || falling) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Records the node and arms the spread countdown at Lerp(0.05, spread time, length / 0.66),
	/// with spread time 0.5 for a star or 0.75 otherwise, divided by the allowed branches per depth
	/// when above 1; a length 0.33 branch spreads after 0.4 s. The colour timer restarts and the
	/// start colour is saved, and non-star nodes set the secret or normal boost colour.
	/// </summary>
	public void Boost(GrowthNode growthNode) {
		if (!CanBoost(growthNode)) {
			return;
		}

		myGrowthNode = growthNode;
		boosted = true;

		float boostSpreadTime = growthNode.star ? 0.5f : BOOST_SPREAD_TIME;
		if (GetMaxBranchesPerDepth() > 1) {
			boostSpreadTime /= GetMaxBranchesPerDepth();
		}

		boostSpreadTimer = Mathf.Lerp(0.05f, boostSpreadTime, length / 0.66f);

		if (growthNode.star) {
			boostColorTimer = BOOST_COLOR_LERP_TIME;
			lastSetColor = GetColor();
		} else {
			boostColorTimer = BOOST_COLOR_LERP_TIME;
			lastSetBoostColor = growthNode.secret
					? secretColor
					: boostColor;
			lastSetColor = GetColor();		
		}
	}

	/// <summary>
	/// Boosts the parent, every child and the sister with the same node; each restarts its own
	/// countdown, so the boost keeps passing along the tree while CanBoost allows.
	/// </summary>
	private void BoostSpread() {
		if (parentBranch != null) {
			parentBranch.Boost(myGrowthNode);
		}

		for (int i = 0; i < directChildren.Count; i++) {
			directChildren[i].Boost(myGrowthNode);
		}

		if (sisterBranch != null) {
			sisterBranch.Boost(myGrowthNode);
		}
	}

	private void StopBoost() {
		myGrowthNode = null;
		boosted = false;
	}





	/////////////////////
	// COLLISION METHODS
	////////////////////

	public bool ShouldAvoid(Obstacle obstacle) {
		// Only growing, live, non-tiny branches of non-root, non-white trees steer around
		// obstacles.
		if (!currentlyGrowing || prunedOff || infected || recycled || falling || tree == null || tree.parms.isRoots) {
			return false;
		}

		if (tree.parms.isWhite) {
			return false;
		}

		if (IsTiny()) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Probes ahead of the base by 1.25 times the obstacle's repel buffer. For circles it tests the
	/// segment and pushes the probe end by the avoid vector; for rects and lines it casts a ray at
	/// the collider bounds and pushes a point just short of the hit. The heading to the pushed
	/// point becomes the avoid angle, with a shorter smooth time, so a faster turn, when the branch
	/// end is close to the obstacle.
	/// </summary>
	public void Avoid(Obstacle obstacle, bool strongRepel = false) {
		Vector2 branchDir = (Vector2)(containerTransform.rotation * Vector3.up);
		Vector2 branchEndPos = (Vector2)containerTransform.position + branchDir * obstacle.GetRepelBuffer() * 1.25f;

		float distFromEnd = 0f;
		float avoidTargetAngle = 0f;
		Vector2 mostThreateningPoint, repelVector;
		Vector2 avoidPos = Vector2.zero;
		if (obstacle.type == SHAPE.CIRCLE) {
			if (Util.LineIntersectsCircle(GetStartPos(), branchEndPos, (Vector2)obstacle.transform.position, obstacle.GetRadius())) {
				distFromEnd = obstacle.GetDistance(GetEndPos());
				repelVector = obstacle.GetAvoidVector(branchEndPos);
				avoidPos = branchEndPos + repelVector;

			} else {
				return;
			}
			
		} else if (obstacle.type == SHAPE.RECT || obstacle.type == SHAPE.LINE) {
			float repelBuffer = obstacle.GetRepelBuffer() * 1.25f;

			float distanceToImpact = 0f;
			Ray ray = new Ray(containerTransform.position, branchDir);
			ray.origin = new Vector3(ray.origin.x, ray.origin.y, 0f);
			if (obstacle.collider2D.bounds.IntersectRay(ray, out distanceToImpact)) {
				if (distanceToImpact <= repelBuffer) {
					distFromEnd = obstacle.GetDistance(GetEndPos());
					mostThreateningPoint = (Vector2)containerTransform.position + branchDir * distanceToImpact * 0.99f;
					repelVector = obstacle.GetAvoidVector(mostThreateningPoint);
					avoidPos = mostThreateningPoint + repelVector;
				} else {
					return;
				}
			} else {
				return;
			}
		}

		avoidTargetAngle = Util.VectorToAngle(avoidPos - (Vector2)containerTransform.position);

		float distanceRatio = Mathf.Clamp01(distFromEnd / obstacle.GetRepelBuffer());
		// we are closer to branch end, so we don't want to change heading much
		if (strongRepel) {
			avoidSmoothTime = Mathf.Lerp(0.25f, 1.25f, distanceRatio);
		} else {
			avoidSmoothTime = Mathf.Lerp(0.4f, 2.0f, distanceRatio);
		}
		avoidAngle = avoidTargetAngle;
		avoided = true;
		lastAvoidTime = Time.time;
	}

	public bool CheckForObstacles() {
		if (hitObstacle || recycled || falling || tree.parms.isRoots) {
			return false;
		}

		if (IsTiny()) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// True when this branch or any ancestor has avoided an obstacle; Branch then steers the
	/// heading back toward vertical.
	/// </summary>
	public bool HasAvoidedObstacle() {
		if (parentBranch == null) {
			return avoided;
		}

		return avoided || parentBranch.HasAvoidedObstacle();
	}

	/// <summary>
	/// Breaks the branch 66% along its length 0.2 s after the hit.
	/// </summary>
	public void HitObstacle() {
		hitObstacle = true;
		StartCoroutine(HitObstacle_Internal());
	}

	private IEnumerator HitObstacle_Internal() {
		yield return new WaitForSeconds(0.2f);
		Break(GetPos(0.66f));
	}





	/////////////////////
	// REFLECT METHODS
	////////////////////

	public bool CanReflect() {
		if (recycled || falling) {
			return false;
		}

		return true;
	}

	public bool IsReflecting() {
		return (reflectionBranch != null);
	}

	public Obstacle GetReflectionObstacle() {
		return reflectionObstacle;
	}

	private float GetReflectionLength() {
		return Mathf.Min(defaultMaxLength, (length + reflectionBranch.length));
	}

	private bool IsReflectionBranch() {
		return (parentBranch != null && parentBranch.reflectionBranch == this);
	}

	/// <summary>
	/// On the first hit the branch stops, spawns a reflection branch angled along the obstacle's
	/// reflect vector, hands it all children and refunds its default area as energy; later hits
	/// trim length to the impact and keep width at least the reflection's. A zero impact point
	/// means no hit in range.
	/// </summary>
	public void ReflectOnObstacle(Obstacle obstacle) {
		reflectionObstacle = obstacle;

		// find it's most intense impact spot & ignore any that are greater than that
		Vector2 impactPoint = FindIntersectionPoint(obstacle);
		if (impactPoint == Vector2.zero) {
			return;
		}
		Vector3 direction = Util.AngleToUnitVector(currAngle);
		Vector3 repelDir = obstacle.GetReflectVector(impactPoint, direction);
		float reflectAngle = Util.VectorToAngle(repelDir);

		float impactDistToBranch = Vector2.Distance(containerTransform.position, impactPoint);

		// we havent stumped into this one yet
		if (reflectionBranch == null) {
			Stop();
			SpawnReflectionBranch(reflectAngle);

			tree.AddEnergy(GetDefaultMaxArea());
		} else {
			length = impactDistToBranch;
			width = Mathf.Max(width, reflectionBranch.width);
			reflectionBranch.UpdateRelativeToParent(true);
		}
	}

	/// <summary>
	/// Returns the ray hit along the branch within 1.25 times the repel buffer, or Vector2.zero
	/// when there is none.
	/// </summary>
	private Vector2 FindIntersectionPoint(Obstacle obstacle) {
		Vector2 direction = (Vector2)(containerTransform.rotation * Vector3.up);
		float distCheck = obstacle.GetRepelBuffer() * 1.25f;
		float distanceToImpact = 0f;
		Ray ray = new Ray(containerTransform.position, direction);
		if (obstacle.collider2D.bounds.IntersectRay(ray, out distanceToImpact)) {
			if (distanceToImpact <= distCheck) {
				return (Vector2)containerTransform.position + direction * distanceToImpact;
			}
		}
		return Vector2.zero;
	}

	/// <summary>
	/// The reflection branch has this branch's depth and offset and is solo; Setup adds it as a
	/// child, then every other child moves under it and this branch keeps it as its only child.
	/// </summary>
	private void SpawnReflectionBranch(float reflectAngle) {
		// setup new branch
		reflectionBranch = tree.GetTreeBranch(tree.parms.branchPrefab.Spawn(transform.position, Quaternion.Euler(0f, 0f, currAngle)).gameObject);
		reflectionBranch.Setup(true, tree, depth, this, parentOffset, false, true);

		// switch out direct children
		for (int i = 0; i < directChildren.Count; i++) {
			TreeBranch bb = directChildren[i];
			if (bb == null || (bb == reflectionBranch)) {
				continue;
			}
			bb.SetParent(reflectionBranch);
			reflectionBranch.AddChild(bb);
			bb.UpdateRelativeToParent(true);
		}
		directChildren.Clear();
		directChildren.Add(reflectionBranch);

		Util.SetRotZ(reflectionBranch.containerTransform, reflectAngle);
	}

	/// <summary>
	/// Restores length to the combined length capped at default, moves the reflection branch's
	/// children back, and recycles the emptied reflection branch.
	/// </summary>
	public void ClearReflectOnObstacle(Obstacle obstacle) {
		reflectionObstacle = null;

		// revert back to normal
		length = GetReflectionLength();
		width = Mathf.Max(width, reflectionBranch.width);

		// swap back child directions
		for (int i = 0; i < reflectionBranch.directChildren.Count; i++) {
			TreeBranch bb = reflectionBranch.directChildren[i];

			if (bb == null) {
				continue;
			}

			bb.SetParent(this);
			AddChild(bb);
			bb.UpdateRelativeToParent(true);
		}
		directChildren.Remove(reflectionBranch);
		

		// destroy
		reflectionBranch.directChildren.Clear();
		reflectionBranch.RecycleMe(false);
		reflectionBranch = null;
	}

	public bool ShouldCheckInShadow() {
		if ((!currentlyGrowing && !spawningFruit) || tree.parms.isRoots) {
			return false;
		}
		
		if (IsTiny()) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Counts only shadows active in the hierarchy; an inactive one still listed does not shade the
	/// branch.
	/// </summary>
	public bool IsInShadow() {
		// fix so that shadows themselves can dectivate...
		int numActive = 0;
		for (int i = 0; i < shadows.Count; i++) {
			if (shadows[i].gameObject.activeInHierarchy) {
				numActive++;
			}
		}

		return numActive > 0;
	}

	/// <summary>
	/// Counts any Smog in the list, active or not.
	/// </summary>
	public bool IsInSmog() {
		for (int i = 0; i < shadows.Count; i++) {
			if (shadows[i] is Smog) {
				return true;
			}
		}
		return false;
	}

	public bool IsInThisShadow(Shadow shadow) { // for when we are switching between them and could be in either...
		if (!shadow.gameObject.activeInHierarchy) {
			return false;
		}
		
		return shadows.IndexOf(shadow) >= 0;
	}

	/// <summary>
	/// No duplicate check is made; OutOfShadow removes one entry per call.
	/// </summary>
	public void InShadow(Shadow shadow) {
		shadows.Add(shadow);
	}

	public void OutOfShadow(Shadow shadow) {
		Util.RemoveSwapLast(shadows, shadow);
	}

	public List<Shadow> GetShadows() {
		return shadows;
	}

	public bool ShouldCheckInGodRay() {
		if (!currentlyGrowing && !spawningFruit) {
			return false;
		}

		if (tree.parms.isRoots) {
			return false;
		}

		if (IsTiny()) {
			return false;
		}

		return true;
	}

	public bool IsInGodRay() {
		return (godRay != null);
	}

	public void InGodRay(GodRay _godRay) {
		godRay = _godRay;
	}

	public void OutOfGodRay() {
		godRay = null;
	}

	public void HighlightGodray() {
		if (godRay == null) {
			return;
		}
		godRay.Highlight();
	}





	///////////////////////
	// DIE FROM RED METHODS
	///////////////////////

	public void Decay(float time) {
		// Stops every coroutine on this branch, fruit spawning included, before starting the
		// decay.
		StopAllCoroutines();
		StartCoroutine(Decay_Internal(time));
	}

	/// <summary>
	/// Tiny branches infect their fruit and are recycled after 0.25 s. Others drop one sorting
	/// order, stop all activity, fade to the decay colour over half the time, wait longer the
	/// shallower they are, then shrink: with time 4, depth 0 waits 1 s and depth 5 waits 0.5 s,
	/// while deeper ones shrink at once.
	/// </summary>
	private IEnumerator Decay_Internal(float time) {

		// black seed technique
		if (IsTiny()) {
			for (int i = 0; i < myFruit.Count; i++) {
				if (myFruit[i] != null && !myFruit[i].recycled) {
					myFruit[i].Infect();
				}
			}
			yield return new WaitForSeconds(0.25f);
			RecycleMe(false);
			yield break;
		}

		// when tree dies, stack up with death
		renderer.sortingOrder--;

		// stop all activities
		canPrune = false;
		canInfect = false;
		canGrow = false;
		Stop();

		// fade to the decay color
		if (!tree.parms.isWhite) {
			lastSetColor = GetColor();
			decayColorTimer = decayColorDuration = time / 2f;
		}

		// wait a bit for cohesiveness			
		float delayTime = Mathf.Lerp(time / 8, time / 4f, 1f - depth / 5f);
		if (depth <= 5) {
			yield return new WaitForSeconds(delayTime);
		}

		// shrink down - recycle handles the rest
		shrinking = true;

		// infect fruit
		for (int i = 0; i < myFruit.Count; i++) {
			if (myFruit[i] != null && !myFruit[i].recycled) {
				myFruit[i].Infect();
			}
		}
	}

	//////////////
	// RED METHODS
	//////////////

	private bool CanRedInfect() {
		if (falling || recycled) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// With id 70 the slot is 6, so frames 6, 70, 134 pass.
	/// </summary>
	public bool IsRedRoundRobinTurn(int indexOverride = -1) {
		int frameCount = indexOverride >= 0 ? indexOverride : Time.frameCount;
		return (frameCount % RED_ROUND_ROBIN_SIZE) == redRoundRobinID;
	}





	//////////////////
	// EXTRA METHODS
	/////////////////

	private void HandleTreenglishSwipe() {
		// Branches other than the trunk and roots born within 2.5 / growthRateFactor seconds of
		// the tree's start get the tree's swipe applied at birth.
		if (tree.parms.isRoots || isTrunk) {
			return;
		}

		if (Time.time > tree.startTime + 2.5f / growthRateFactor) {
			return;
		}

		Swipe(tree.treenglishSwipePower, tree.treenglishSwipeTime);
	}






	////////////////////
	// SHRIVEL METHODS
	////////////////////
	// Treenglish only!

	public bool CanShrivel() {
		// A branch in smog can shrivel once every child already does, so shriveling climbs down
		// from the tips; trunks and red trees never do.
		if (isTrunk || tree.parms.isRed) {
			return false;
		}
		if (recycled || tree.placementMode || falling || shriveling) {
			return false;
		}
		if (!IsInSmog()) {
			return false;
		}
		if (!IsLeaf() && !isStump) {
			for (int i = 0; i < directChildren.Count; i++) {
				if (!directChildren[i].shriveling) {
					return false;
				}
			}
		}

		return true;
	}

	private void Shrivel() {
		shriveling = true;
	}





	///////////////////
	// POLLEN METHODS
	///////////////////

	public void SpawnPollen(Zone targetZone) {
		// At most 25 pollen effects per tree; the count goes up here and back down in ClearPollen.
		if (HasPollen() || tree.pollenCount >= 25 || recycled || falling) {
			return;
		}
		tree.pollenCount++;

		Vector3 pollenSpawnPos = GetEndPos()
			+ new Vector3(Random.Range(-0.1f, 0.1f), Random.Range(-0.1f, 0.1f), 0f);
		pollenEffect = tree.parms.pollenEffectPrefab.Spawn(pollenSpawnPos);
		pollenEffect.Setup(this, targetZone);

		PlayPollenSound();
	}

	/// <summary>
	/// Reseeds the shared Random with the frame count, as the break sound does.
	/// </summary>
	public void PlayPollenSound() {
		// debounce
		if (Time.time - lastPollenSoundTime < POLLEN_SOUND_DEBOUNCE) {
			return;
		}
		lastPollenSoundTime = Time.time;

		// when two sound overlap 
		Random.seed = Time.frameCount;

		// play sound at with a limited volume
		int clipIndex = Random.Range(0, branchParms.pollenClips.Length);
		GameState.Instance.player.PlayOneShot(
			branchParms.pollenClips[clipIndex],
			Random.Range(0.05f, 0.1f));
	}

	public void ReleasePollen(Zone targetZone) {
		StartCoroutine(ReleasePollen_Internal(targetZone));
	}

	/// <summary>
	/// Sends the pollen to a random point within the target zone's bottom fade bounds over 3–4 s,
	/// then detaches it.
	/// </summary>
	private IEnumerator ReleasePollen_Internal(Zone targetZone) {
		Vector3 targetPos = Vector3.right * Random.Range(targetZone.bottomFade.bounds.min.x, targetZone.bottomFade.bounds.max.x)
			+ Vector3.up * Random.Range(targetZone.bottomFade.bounds.min.y, targetZone.bottomFade.bounds.max.y);
		pollenEffect.Release(targetPos, Random.Range(3f, 4f));
		ClearPollen();

		yield break;
	}

	public bool HasPollen(Zone targetZone = null) {
		if (targetZone != null) {
			return (pollenEffect != null && pollenEffect.myZone == targetZone);
		}
		return (pollenEffect != null);
	}

	private void RecyclePollen() {
		if (pollenEffect != null) {
			pollenEffect.RecycleMe();
			ClearPollen();
		}
	}

	/// <summary>
	/// The effect is unparented so it no longer follows the branch.
	/// </summary>
	public void ClearPollen() {
		tree.pollenCount--;
		if (pollenEffect != null) {
			pollenEffect.transform.parent = null;
		}
		pollenEffect = null;
	}







	//////////////////////
	// AREA & POS METHODS
	/////////////////////

	public float GetArea() {
		// Area is width times length divided by 1.25, the width scale from SetupSize; width 0.25
		// and length 2 give 0.4. It is frozen the first time it is read while the branch is not
		// growing.
		if (!isFinalArea) {
			area = width * length * 1f / 1.25f;

			if (!currentlyGrowing) {
				isFinalArea = true;
			}
		}

		return area;
	}

	public float GetDefaultMaxArea() {
		return defaultMaxLength * defaultMaxWidth * 1f / 1.25f;
	}

	[HideInInspector]
	public float width {
		// Width and length are the transform's X and Y scale, cached until LateUpdate clears them;
		// the setters write both.
		get {
			if (cachedWidth < 0) {
				cachedWidth = transform.localScale.x;
			}
			return cachedWidth;
		}
		private set {
			Util.SetScaleX(transform, value);
			cachedWidth = value;
		}
	}
	[HideInInspector]
	public float length {
		get {
			if (cachedLength < 0) {
				cachedLength = transform.localScale.y;
			}
			return cachedLength;
		}
		private set {
			Util.SetScaleY(transform, value);
			cachedLength = value;
		}
	}
	/// <summary>
	/// Only id 0 counts as trunk, which also holds for a falling piece cut from the trunk.
	/// </summary>
	[HideInInspector]
	public bool isTrunk {
		get {
			return id == 0;
		}
	}

	public Vector2 GetStartPos() {
		return startPos;
	}

	/// <summary>
	/// With reflect, the mid and end points extend along this branch's own direction to its
	/// combined length with the reflection branch, capped at default length.
	/// </summary>
	public Vector2 GetMidPos(bool reflect = false) {
		if (reflect && IsReflecting()) {
			return GetPos(GetReflectionLength() / length * 0.5f);
		}
		return midPos;
	}

	public Vector3 GetEndPos(bool reflect = false) {
		if (reflect && IsReflecting()) {
			return GetPos(GetReflectionLength() / length);
		}
		return endPos;
	}

	/// <summary>
	/// Fraction 0 gives the parent's end for a non-minibranch child and the container otherwise;
	/// with adjustToCurve on a curving branch the centre bezier is used, else a straight line, so
	/// length 2 at fraction 0.5 is 1 unit along the branch's rotation.
	/// </summary>
	public Vector3 GetPos(float fraction, bool adjustToCurve = false) {
		if (fraction == 0f) {
			if (!directMinibranch && parentBranch != null) {
				return parentBranch.GetEndPos();
			} 
			return containerTransform.position;
		}

		if (isCurving && adjustToCurve) {
			Vector3 point = GetCenterLocalCurvePoint(fraction);
			return transform.TransformPoint(point);
		}

		return containerTransform.position 
			+ transform.rotation * Vector3.up * length * fraction;
	}

	public int GetDepthIndex() {
		return Mathf.Min(depth, tree.maxDepth);
	}

	/// <summary>
	/// Walks up to the depth-1 ancestor: the right split gives -1 and the left gives 1; the trunk
	/// and rootless branches give 1.
	/// </summary>
	public float GetSideOfTree() {
		if (isTrunk || parentBranch == null) {
			return 1f;
		}

		if (depth == 1) {
			return isRight ? -1f : 1f;
		}

		return parentBranch.GetSideOfTree();	
	}

	private float GetTotalEnergyAvail() {
		float energy = tree.GetEnergy();
		if (boosted && myGrowthNode != null) {
			energy += myGrowthNode.GetAvailableEnergy();
		}
		return energy;
	}





	//////////////
	// WIN METHOD
	/////////////

	public void OnWin() {
		// Clears bornDuringWin so this branch shows its own win colour rather than following its
		// parent, clears infection and tweens to winColor.
		if (LevelState.Instance.isTrailer) {
			return;
		}

		bornDuringWin = false;

		if (infected) {
			ClearInfection();
		}

		winColorTimer = WIN_COLOR_TIME;
		GameState.Instance.ColorToBranch(
			gameObject, winColor, WIN_COLOR_TIME, 
			ref meshColors, meshFilter, this);
	}






	////////////////////////
	// MISC CONTROL METHODS
	///////////////////////

	public void Stop() {
		// Also cancels every LeanTween running on the container.
		currentlyGrowing = false;
		canGrow = false;
		spawningFruit = false;
		StopTweens();
	}

	private void StopTweens() {
		LeanTween.cancel(containerTransform.gameObject);
	}

	private void StopColor() {
		GameState.Instance.StopColorLerp(gameObject);
	}

	private bool IsLeaf() {
		return !isStump && directChildren.Count == 0;
	}

	/// <summary>
	/// Appends ancestors nearest first without clearing the list.
	/// </summary>
	public void GetAllParents(ref List<TreeBranch> parents) {
		TreeBranch bb = this;
		while (bb.parentBranch != null) {
			parents.Add(bb.parentBranch);
			bb = bb.parentBranch;
		}
	}

	public bool IsRight() {
		return isRight;
	}

	public bool IsSolo() {
		return solo;
	}
	
	public bool IsDirectMinibranch() {
		return directMinibranch;
	}

	public bool IsOnMinibranch() {
		if (directMinibranch) {
			return true;
		}

		if (parentBranch == null) {
			return false;
		}

		return parentBranch.IsOnMinibranch();
	}

	/// <summary>
	/// Returns the first sibling that is not a minibranch and is on the opposite side.
	/// </summary>
	public TreeBranch GetSister() {
		if (parentBranch == null) {
			return null;
		}

		for (int i = 0; i < parentBranch.directChildren.Count; i++) {
			TreeBranch bb = parentBranch.directChildren[i];
			if (bb == null || bb.directMinibranch) {
				continue;
			}

			// only interested in a branch that isn't me
			if (bb == this || bb.isRight == isRight) {
				continue;
			}
			return bb;
		}

		return null;
	}

	private bool IsSisterPruned() {
		return sisterBranch != null && sisterBranch.isStump;
	}

	/// <summary>
	/// Marks the branch and tries to finish at once; it finishes only after every remaining direct
	/// child is recycled, checked again on each round-robin turn. Children are recycled the same
	/// way or just detached. The loop runs backward because a finishing child swap-removes itself
	/// from this list.
	/// </summary>
	public void RecycleMe(bool recycleChildren = false) {
		if (recycled || markedForRecycle) {
			return;
		}
		markedForRecycle = true;
		UpdateRecycle();

		for (int i = directChildren.Count - 1; i >= 0; i--) {
			if (directChildren[i] == null) {
				continue;
			}
			if (recycleChildren) {
				directChildren[i].RecycleMe(true);
			} else {
				directChildren[i].containerTransform.parent = null;
			}
		}
	}

	/// <summary>
	/// Detaches and unlinks the branch, recycles its fruit and pollen, drops its id from the tree
	/// table unless pruned, stops growth, tweens and coroutines, and returns the container to the
	/// pool.
	/// </summary>
	private void RecycleMe_Internal() {
		containerTransform.parent = null;
		// The parent forgets this branch, so a later recycle or cut of the parent cannot reach it
		// once the pool has handed it to another branch or tree.
		if (parentBranch != null) {
			parentBranch.RemoveChild(this);
		}
		parentBranch = null;

		for (int i = myFruit.Count - 1; i >= 0; i--) {
			if (myFruit[i] == null) {
				continue;
			}
			myFruit[i].RecycleMe();
		}

		RecyclePollen();

		if (!prunedOff && tree != null) {
			tree.branches.Remove(id);
		}

		recycled = true;

		// The branch's own transform is the container's one expected child, so more than one means
		// something is still attached.
		if (GameState.DEBUG_MODE && containerTransform.childCount > 1) {
			Util.Print("BRANCH " + id + " RECYCLE WITH CHILDREN! // " + containerTransform.childCount);
			TreeBranch[] branches = containerTransform.GetComponentsInChildren<TreeBranch>();
			Fruit[] fruit = containerTransform.GetComponentsInChildren<Fruit>();
			foreach (TreeBranch b in branches) {
				print("branch " + b.id);
			}
			foreach (Fruit f in fruit) {
				print("fruit " + f.id);
			}
			Debug.Break();
		}

		Stop();
		StopAllCoroutines();

		containerTransform.Recycle();
	}





	/////////////////////////////
	// ROUND ROBIN FREQ METHODS
	/////////////////////////////

	public int GetDynamicRoundRobinFrequency() {
		// Leaves deeper than 5 run their heavy work every fifth frame instead of every third.
		if (depth > 5 && directChildren.Count == 0) {
			return ROUND_ROBIN_SIZE + 2;
		} else {
			return ROUND_ROBIN_SIZE;
		}
	}

	/// <summary>
	/// The trunk, childless branches at depth 2 or less, and every branch on teasers and trailers
	/// run each frame. Otherwise id 7 has slot 1 and runs on frames 1, 4, 7; as a deep leaf with
	/// size 5 it runs on frames 1, 6, 11.
	/// </summary>
	public bool IsRoundRobinTurn(int indexOverride = -1, int roundRobinSizeOverride = -1) {
		// allow to override
		int roundRobinSize = roundRobinSizeOverride >= 0 ? roundRobinSizeOverride : GetDynamicRoundRobinFrequency();
		int frameCount = indexOverride >= 0 ? indexOverride : Time.frameCount;

		// ignore for first 2 depths
		if (depth == 0 || (depth <= 2 && directChildren.Count == 0)) {
			return true;
		}

		if (LevelState.Instance.isTeaser || LevelState.Instance.isTrailer) {
			return true;
		}

		return (frameCount % roundRobinSize) == roundRobinID;
	}





	/////////////////////
	// ACTION METHODS
	////////////////////

	public void SetColor(Color color) {
		// Ignored once recycled; otherwise writes the colour to every vertex and records it as the
		// colour GetColor returns.
		if (recycled) {
			return;
		}

		currColor = color;
		Util.SetAllVertexColors(meshFilter, color, ref meshColors);
	}

	/// <summary>
	/// Blends from the given colour at origin to defaultColor at maxDist, measured in local units;
	/// a vertex halfway out gets half of each.
	/// </summary>
	private void SetVertexColors(Color color, Vector3 origin, float maxDist) {

		Vector2 localOrigin = transform.InverseTransformPoint(origin);
		maxDist = transform.InverseTransformVector(Vector3.up * maxDist).y;

		for (int i = 0; i < meshVertices.Length; i++) {
			float dist = ((Vector2)meshVertices[i] - localOrigin).magnitude;
			meshColors[i] = Color.Lerp(defaultColor, color, 1f - dist / maxDist);
		}
		mesh.colors32 = meshColors;
	}

	private Color GetColor() {
		return currColor;
	}

	public bool IsTiny() {
		return length < 0.05f && width < 0.02f;
	}

	private bool IsParentThicker() {
		if (parentBranch == null) {
			return true;
		}

		return parentBranch.width >= width;
	}

	public bool IsDead() {
		return falling || prunedOff || tree.isDecaying || recycled || (gameObject != null && !gameObject.activeInHierarchy);
	}

	/// <summary>
	/// Distance to the nearest of the three cached sample points, not to the segment itself; a
	/// point beside the quarter mark measures to the start or middle.
	/// </summary>
	public float GetDist(Vector3 pos) {
		return Mathf.Min(Mathf.Min((pos - startPos).magnitude, (pos - midPos).magnitude), (pos - endPos).magnitude);
	}

	public float GetDistSq(Vector3 pos) {
		return Mathf.Min(Mathf.Min((pos - startPos).sqrMagnitude, (pos - midPos).sqrMagnitude), (pos - endPos).sqrMagnitude);
	}

	/// <summary>
	/// Tests the cached start-to-end segment, so it sees the branch as of its last round-robin
	/// turn.
	/// </summary>
	public bool IntersectsLine(Vector3 l1, Vector3 l2, ref Vector2 intersection) {
		return Util.LineIntersection(startPos, endPos, l1, l2, ref intersection);
	}

	public Vector3 GetMeshVertexByIndex(int i) {
		return meshVertices[i];
	}

	public Vector2 GetMeshVertexOffsetByIndex(int i) {
		return meshVertexOffsets[i];
	}
}
