/*
 * Builds every shared object and settings asset that scenes copy or point at, in one pass of the
 * constructor, and keeps them in public fields for the scene builders. The order of steps matters.
 * smallEffect must exist before the flower takes it as its bonus effect, and the flower before
 * fruitParms. fruitParms, branchParms, branch and the effect prefabs must exist before Parms
 * bundles them into treeParms, which the tree prefab takes last. Parms stays public so levels can
 * get their own TreeParms that share the same prefabs.
 */
using UnityEngine;
using PigeonCoopToolkit.Effects.Trails;

/// <summary>
/// The prefabs and settings assets the scenes refer to, made once. Art is blank; the branch mesh
/// has the vertex layout TreeBranch indexes (pairs 12-6, 5-4, 2-1, 0-3 from the bottom up, cap
/// 9-8-7-10-11 with 7 the top middle).
/// </summary>
public class Prefabs
{
	/// <summary>
	/// Filled once by the constructor; the scene builders read these through Scenes.P.
	/// </summary>
	public GameObject noise, ground, underground;
	public Obstacle groundObstacle;
	public StarsScore starsScore;
	public Transform gestureIcon;
	public GameObject swipeIcon;
	public SpriteRenderer screenFlash;
	public ParticleSystem treenglishEffect, pruneEffect, infectionEffect, smallEffect;
	public Seed seed;
	public Tree tree;
	public Transform branch;
	public Fruit fruit;
	public FruitRedistEffect fruitRedist;
	public PollenEffect pollen;
	public BackgroundStar backgroundStar;
	public SmoothTrail trailStar;
	public TreeParms treeParms;
	public BranchParms branchParms;
	public FruitParms fruitParms;
	public Mesh branchMesh;
	public Transform grassSegment;

	public Prefabs()
	{
		// Given Blank's one-unit size, the noise is 10 by 10 units, the ground 10 by 1 and the
		// underground 1 by 4.
		noise = Build.Sprite("Noise", null, 0f, 0f, 10f, 10f).gameObject;
		ground = Build.Sprite("Ground", null, 0f, 0f, 10f, 1f, new Color(0.35f, 0.25f, 0.15f)).gameObject;
		underground = Build.Sprite("Underground", null, 0f, 0f, 1f, 4f, new Color(0.2f, 0.15f, 0.1f)).gameObject;
		// The ground obstacle has a box collider and the RECT type but no sprite.
		GameObject obstacle = Build.Obj("GroundObstacle");
		obstacle.AddComponent<BoxCollider2D>();
		groundObstacle = obstacle.AddComponent<Obstacle>();
		groundObstacle.type = SHAPE.RECT;

		Star star = Build.Sprite("Star", null, 0f, 0f, 1f, 1f).gameObject.AddComponent<Star>();
		star.outlineSprite = Build.Sprite("Outline", star.transform);
		star.barSprite = Build.Sprite("Bar", star.transform);
		// The bar starts inactive. The pulse curve rises from 1 to 1.5 over one unit of time.
		star.barSprite.gameObject.SetActive(false);
		star.fillInitialPulseScaleCurve = Build.Curve(0f, 1f, 1f, 1.5f);
		star.defaultColor = Color.white;
		star.secretColor = star.secretBarColor = new Color(0.4f, 0.6f, 1f);
		StarMarker marker = Build.Sprite("StarMarker", null).gameObject.AddComponent<StarMarker>();
		marker.outlineSprite = Build.Sprite("Outline", marker.transform);
		starsScore = Build.Obj("StarsScore").AddComponent<StarsScore>();
		starsScore.starPrefab = star;
		starsScore.markerPrefab = marker;
		// Ordinary stars use the 1.5 to 3.5 radius band and secret stars the tighter 0.5 to 1.2
		// band, with sizes from 0.15 to 0.3.
		starsScore.innerRadius = 1.5f;
		starsScore.outerRadius = 3.5f;
		starsScore.innerRadiusSecret = 0.5f;
		starsScore.outerRadiusSecret = 1.2f;
		starsScore.minSize = 0.15f;
		starsScore.maxSize = 0.3f;

		gestureIcon = Build.Obj("GestureIcon").transform;
		Build.Sprite("Hand", gestureIcon);
		swipeIcon = Build.Sprite("SwipeIconPrefab", null).gameObject;
		screenFlash = Build.Sprite("ScreenFlash", null, 0f, 0f, 20f, 20f);
		treenglishEffect = Build.Particles("TreenglishEffect");
		// An object named WindZone, with no component added here, is placed under the effect.
		Build.Obj("WindZone", treenglishEffect.transform);
		// These three share the setup in SelfDestructing; smallEffect also becomes the flower's
		// bonus effect below.
		pruneEffect = SelfDestructing("PruneEffect");
		infectionEffect = SelfDestructing("InfectionEffect");
		smallEffect = SelfDestructing("Effect");

		seed = Build.Obj("Seed").AddComponent<Seed>();
		// The seed is 0.3 units across, and its kernel half of that, because a child's scale
		// multiplies with its parent's.
		seed.transform.localScale = Vector3.one * 0.3f;
		seed.sprite = Build.Sprite("SeedSprite", seed.transform);
		seed.kernel = Build.Sprite("Kernel", seed.transform, 0f, 0f, 0.5f, 0.5f);

		branchMesh = BranchMesh();
		// The prefab handed out is the outer Branch transform. The mesh, renderer and TreeBranch
		// sit on its child, whose defaultMesh is the same shared mesh.
		branch = Build.Obj("Branch").transform;
		GameObject mesh = Build.Obj("BranchMesh", branch);
		mesh.AddComponent<MeshFilter>().sharedMesh = branchMesh;
		mesh.AddComponent<MeshRenderer>();
		TreeBranch tb = mesh.AddComponent<TreeBranch>();
		tb.defaultMesh = branchMesh;
		tb.baseColor = tb.fallbackDefaultColor = new Color(0.3f, 0.2f, 0.15f);
		tb.infectColor = new Color(0.8f, 0f, 0f);
		tb.fallColor = new Color(0.55f, 0.4f, 0.25f);
		tb.slowColor = new Color(0.4f, 0.4f, 0.5f);
		tb.boostColor = new Color(0.9f, 0.8f, 0.3f);
		tb.attractColor = new Color(0.3f, 0.6f, 0.3f);
		tb.secretColor = new Color(0.4f, 0.6f, 1f);
		tb.decayColor = new Color(0.5f, 0.5f, 0.5f);
		tb.winColor = Color.white;

		fruit = Build.Obj("Flower").AddComponent<Fruit>();
		fruit.gameObject.AddComponent<AudioSource>();
		fruit.transform.localScale = Vector3.one * 0.15f;
		fruit.petals = new SpriteRenderer[5];
		for (int i = 0; i < 5; i++)
		{
			// The angle steps by 72, so five petals cover a full turn of 360. Each petal sits 0.4
			// local units from the centre, shrunk by the flower's 0.15 scale.
			Vector3 dir = Util.AngleToUnitVector(72f * i) * 0.4f;
			fruit.petals[i] = Build.Sprite("Petal" + i, fruit.transform, dir.x, dir.y, 0.5f, 0.5f);
		}
		fruit.stamenBase = Build.Sprite("Stamen", fruit.transform, 0f, 0f, 0.4f, 0.4f, Color.yellow);
		fruit.stamenFilaments = new[] { Build.Sprite("Filament0", fruit.transform, 0.1f, 0.1f, 0.1f, 0.1f), Build.Sprite("Filament1", fruit.transform, -0.1f, 0.1f, 0.1f, 0.1f) };
		// Petals scale from 0 to 1 along a straight line.
		fruit.petalScaleCurve = Build.Curve(0f, 0f, 1f, 1f);
		fruit.bonusColor = new Color(1f, 0.9f, 0.4f);
		fruit.bonusGrowthColor = new Color(0.6f, 1f, 0.5f);
		fruit.reserveColor = new Color(1f, 0.7f, 0.8f);
		fruit.dropColor = fruit.stamenDropColor = new Color(0.4f, 0.3f, 0.2f);
		fruit.secretColor = fruit.secretStamenColor = fruit.secretFilamentColor = new Color(0.4f, 0.6f, 1f);
		fruit.bonusEffectPrefab = smallEffect;

		fruitRedist = Build.Obj("FruitRedistEffect").AddComponent<FruitRedistEffect>();
		fruitRedist.trailRenderer = fruitRedist.gameObject.AddComponent<TrailRenderer>();
		fruitRedist.trailRenderer.time = 0.5f;
		pollen = Build.Sprite("Pollen", null).gameObject.AddComponent<PollenEffect>();
		pollen.releaseColor = Color.yellow;

		backgroundStar = Build.Sprite("BackgroundStar", null).gameObject.AddComponent<BackgroundStar>();
		// The background star's alpha dips from 1 to 0.3 at mid-time and rises back to 1.
		backgroundStar.alphaCurve = Build.Curve(0f, 1f, 0.5f, 0.3f, 1f, 1f);
		backgroundStar.color1 = Color.white;
		backgroundStar.color2 = new Color(0.8f, 0.9f, 1f);
		trailStar = Build.Obj("TrailStar").AddComponent<SmoothTrail>();
		grassSegment = Build.Obj("GrassSegment").transform;
		// The GrassSegment component is on the blade child, raised half a unit so the
		// one-unit-tall blade starts at the segment's origin.
		Build.Sprite("Blade", grassSegment, 0f, 0.5f, 0.1f, 1f, new Color(0.3f, 0.6f, 0.2f)).gameObject.AddComponent<GrassSegment>();

		fruitParms = ScriptableObject.CreateInstance<FruitParms>();
		fruitParms.fruitPrefab = fruit;
		fruitParms.minFruitDepth = 4;
		fruitParms.maxFruitDepth = 5;
		fruitParms.minLengthToSpawnFruit = 0.1f;
		// branchParms must exist before Parms copies it into treeParms on the next line.
		branchParms = Branching();
		treeParms = Parms("TreeParms");
		tree = Build.Obj("Tree").AddComponent<Tree>();
		tree.gameObject.AddComponent<AudioSource>();
		tree.parms = treeParms;
	}

	ParticleSystem SelfDestructing(string name)
	{
		ParticleSystem ps = Build.Particles(name);
		// Each of these effects gets a ParticleSelfDestruct beside its non-looping one-second
		// system.
		ps.gameObject.AddComponent<ParticleSelfDestruct>();
		return ps;
	}

	/// <summary>Tree settings sharing this set's branch, flower and effect prefabs.</summary>
	public TreeParms Parms(string name)
	{
		// Each call makes a new asset with new clips, so callers can edit the result without
		// touching treeParms or other levels' copies; only the referenced prefabs and parms are
		// shared.
		TreeParms p = ScriptableObject.CreateInstance<TreeParms>();
		p.name = name;
		p.branchParms = branchParms;
		p.fruitParms = fruitParms;
		p.branchPrefab = branch;
		p.pruneEffectPrefab = pruneEffect;
		p.infectionEffectPrefab = infectionEffect;
		p.fruitRedistEffectPrefab = fruitRedist;
		p.pollenEffectPrefab = pollen;
		p.plantClips = Build.Clips("plant", 2);
		p.growLoopClip = Build.Clip("growLoop", 5f);
		p.growOneShotClips = Build.Clips("grow", 2);
		p.treeCrackClips = Build.Clips("crack", 2);
		// A maxExtendedDepth of 12 matches the last key of the branch curves in Branching.
		p.maxExtendedDepth = 12;
		p.regrow = true;
		return p;
	}

	static BranchParms Branching()
	{
		BranchParms b = ScriptableObject.CreateInstance<BranchParms>();
		// Six depth entries, from 2.5 seconds of growth at depth 0 down to 1 second.
		b.branchDepths = Depths(2.5f, 2f, 1.8f, 1.5f, 1.2f, 1f);
		// The per-depth curves are keyed at 0, 5 and 12 and run straight between keys because of
		// Build.Curve: branchLengths reads 0.775 at 2.5 and 0.275 at 8.5.
		b.branchLengths = Build.Curve(0f, 1.2f, 5f, 0.35f, 12f, 0.2f);
		b.branchWidths = Build.Curve(0f, 0.18f, 5f, 0.04f, 12f, 0.02f);
		b.maxLength = Build.Curve(0f, 2f, 5f, 0.6f, 12f, 0.3f);
		b.maxWidth = Build.Curve(0f, 0.3f, 5f, 0.07f, 12f, 0.03f);
		b.lengthVariance = 0.15f;
		b.widthVariance = 0.1f;
		b.startThicknessRatio = 0.3f;
		b.branchLengthenTimeVariance = 0.2f;
		b.branchSplitTimeRatio = 0.6f;
		b.branchSplitTimeVariance = 0.15f;
		b.extraGrowthAccel = Build.Const(0.5f);
		b.extraGrowthMaxRate = Build.Const(0.4f);
		b.extraThickenAccel = Build.Const(0.2f);
		b.extraThickenMaxRate = Build.Const(0.1f);
		b.branchAngles = Build.Const(28f);
		b.angleRandom = 6f;
		// The chance of skipping a branch is zero up to 1.5 and rises to 0.15 at 2.
		b.chanceSkipBranch = Build.Curve(0f, 0f, 1.5f, 0f, 2f, 0.15f);
		b.chanceContinueTrunk = Build.Const(0f);
		b.branchesPerDepth = Build.Const(1f);
		b.minLengthToSplit = 1;
		b.maxMiniBranchesPerBranch = 1;
		b.miniBranchChance = 0.15f;
		b.miniBranchMinDepth = 2;
		b.miniBranchFruitChance = 0.5f;
		b.maxAngleRelativeToParent = 50f;
		b.minAngleRelativeToSister = 20f;
		b.ratioOfMaxAngleToStartCurving = 0.6f;
		b.maxCurveAmount = 0.15f;
		b.makeLeafBranchesPointy = true;
		b.flattenTopOnLengthen = true;
		b.snapTrunkVertsToGround = true;
		b.branchBreakClips = Build.Clips("break", 2);
		b.pollenClips = Build.Clips("pollen", 2);
		return b;
	}

	/// <summary>Per-depth settings from each depth's growth time; thickening takes twice as long.</summary>
	public static BranchDepthParms[] Depths(params float[] growth)
	{
		// An empty argument list gives an empty array. For example, Depths(2.5f) gives one entry
		// that grows in 2.5 seconds and thickens in 5.
		BranchDepthParms[] depths = new BranchDepthParms[growth.Length];
		for (int i = 0; i < growth.Length; i++) depths[i] = new BranchDepthParms { growthTime = growth[i], thickenTime = 2f * growth[i] };
		return depths;
	}

	static Mesh BranchMesh()
	{
		Mesh m = new Mesh { name = "BranchMesh" };
		// Thirteen vertices in the index order TreeBranch expects, not in top-to-bottom order. The
		// base is one unit wide at y 0 and the tip is at (0, 1).
		Vector3[] v = new Vector3[13];
		v[12] = new Vector3(-0.5f, 0f); v[6] = new Vector3(0.5f, 0f);
		v[5] = new Vector3(-0.48f, 0.33f); v[4] = new Vector3(0.48f, 0.33f);
		v[2] = new Vector3(-0.46f, 0.66f); v[1] = new Vector3(0.46f, 0.66f);
		v[0] = new Vector3(-0.45f, 0.88f); v[3] = new Vector3(0.45f, 0.88f);
		v[9] = new Vector3(-0.45f, 0.95f); v[11] = new Vector3(0.45f, 0.95f);
		v[8] = new Vector3(-0.25f, 0.98f); v[10] = new Vector3(0.25f, 0.98f);
		v[7] = new Vector3(0f, 1f);
		m.vertices = v;
		// Eleven triangles, each wound clockwise as seen by a camera looking along +z, which Unity
		// treats as front-facing. For example, 12, 5, 6 runs from the bottom left up to (-0.48,
		// 0.33) and across to the bottom right.
		m.triangles = new[] { 12, 5, 6, 6, 5, 4, 5, 2, 4, 4, 2, 1, 2, 0, 1, 1, 0, 3, 0, 9, 3, 3, 9, 11, 9, 8, 11, 11, 8, 10, 8, 7, 10 };
		return m;
	}
}
