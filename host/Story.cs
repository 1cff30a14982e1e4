/*
 * Registers a builder for each story, trailer and tool scene by name in Scenes.Elements. Each
 * builder receives the level scene being built and adds the objects and components that scene's
 * script reads, filling the script's fields. Shared helpers make plain gray sprites, looping
 * particle effects with their own sound, labelled GUI groups, sky time-lapses and standing trees.
 * Many pieces are made inactive so that nothing shows or grows until they are switched on. Only
 * the builder registered under a scene's name runs for that scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using PigeonCoopToolkit.Effects.Trails;

/// <summary>
/// The levels that tell the story (cutscenes, the ending and credits) and the scenes of the
/// trailer, capture and mesh tools, built on the ordinary level scene.
/// </summary>
public static class Story
{
	/// <summary>
	/// Every builder uses the shared prefab set that Scenes holds.
	/// </summary>
	static Prefabs P { get { return Scenes.P; } }

	public static void Register()
	{
		// The keys are the scene names that Shell.StartGame accepts besides levels. Registering
		// again overwrites the same keys.
		Scenes.Elements["Cutscene10"] = Cutscene10;
		Scenes.Elements["Cutscene20"] = Cutscene20;
		Scenes.Elements["UndergroundStart"] = UndergroundStart;
		Scenes.Elements["RedsEnd"] = RedsEnd;
		Scenes.Elements["PreEnd"] = PreEnd;
		Scenes.Elements["CivEnding"] = CivEnding;
		Scenes.Elements["Thanks"] = Thanks;
		Scenes.Elements["Teaser"] = Teaser;
		Scenes.Elements["TrailerTimeLapse"] = TrailerTimeLapse;
		Scenes.Elements["TrailerTimeLapseIntro"] = TrailerTimeLapseIntro;
		Scenes.Elements["Capture"] = Capture;
		Scenes.Elements["Meshes"] = Meshes;
	}

	static SpriteRenderer Piece(string name, Transform parent, float x, float y, float sx = 1f, float sy = 1f)
	{
		// Every piece gets the same gray tint; sx and sy scale it.
		return Build.Sprite(name, parent, x, y, sx, sy, new Color(0.6f, 0.6f, 0.6f));
	}

	static GameObject Inactive(GameObject go)
	{
		// Returns the same object, so a piece can be made inactive inside the expression that
		// builds it.
		go.SetActive(false);
		return go;
	}

	static ParticleSystem Effect(string name, Transform parent = null)
	{
		ParticleSystem ps = Build.Particles(name, parent);
		// Each effect loops and carries its own 5-second clip, named after the effect with "Sound"
		// added.
		ps.loop = true;
		ps.gameObject.AddComponent<AudioSource>().clip = Build.Clip(name + "Sound", 5f);
		return ps;
	}

	static CanvasGroup Group(LevelScene s, string name)
	{
		// Each group sits under the scene's GUI and holds a label showing its own name, so Show
		// lists it as name="name".
		CanvasGroup g = Build.Group(name, s.gui.transform, false);
		Build.Label(name + "Text", g.transform, name);
		return g;
	}

	/// <summary>A time-lapse of its own sky: stars that spin and a sun that turns.</summary>
	static TimeLapse Lapse(string name, float duration)
	{
		GameObject go = Build.Obj(name);
		// The sound clip is exactly as long as the lapse.
		go.AddComponent<AudioSource>().clip = Build.Clip("timeLapse", duration);
		TimeLapse lapse = go.AddComponent<TimeLapse>();
		lapse.duration = duration;
		lapse.starsRotator = Build.Obj("LapseStars", go.transform).AddComponent<Rotator>();
		lapse.starsRotator.axis = Vector3.forward;
		lapse.starSpawner = Build.Obj("LapseStarSpawner", go.transform).AddComponent<StarSpawner>();
		lapse.starSpawner.starPrefab = P.trailStar;
		// Ten white stars are spawned out to radius 8 under a rotator that turns about the z axis.
		lapse.starSpawner.numStars = 10;
		lapse.starSpawner.outerRadius = 8f;
		lapse.starSpawner.colors = new[] { Build.Gradient(Color.white, Color.white) };
		lapse.sunPivot = Build.Obj("LapseSunPivot", go.transform).transform;
		lapse.starsRotationSpeedCurve = Build.Curve(0f, 0f, 0.5f, 1f, 1f, 0f);
		lapse.sunRotationCurve = Build.Curve(0f, 0f, 1f, 1f);
		lapse.backgroundColorCurve = Build.Curve(0f, 0f, 0.5f, 1f, 1f, 0f);
		lapse.backgroundTimeLapseColor = new Color(0.05f, 0.05f, 0.1f);
		// A flat cloud starts at (-3, 3) and is moved 6 units along x by its mover.
		TimeLapseMover mover = Piece("LapseCloud", go.transform, -3f, 3f, 1f, 0.3f).gameObject.AddComponent<TimeLapseMover>();
		mover.movementVector = new Vector2(6f, 0f);
		mover.movementCurve = Build.Curve(0f, 0f, 1f, 1f);
		lapse.timeLapseMovers = new[] { mover };
		return lapse;
	}

	/// <summary>A scene tree that grows where it stands once its object is switched on.</summary>
	static Tree StandingTree(string name, TreeParms parms, float x, float y)
	{
		Tree tree = Build.Obj(name, null, x, y).AddComponent<Tree>();
		tree.gameObject.AddComponent<AudioSource>();
		// This sets autoGrow on the parms object the caller passed in, so that same object is
		// changed.
		parms.autoGrow = true;
		tree.parms = parms;
		// The tree starts inactive, so growth waits until its object is switched on.
		tree.gameObject.SetActive(false);
		return tree;
	}

	//--------------------
	// Story levels
	//--------------------
	static void Cutscene10(LevelScene s)
	{
		// This cutscene is the only one here marked skippable as well.
		s.levelState.isCutscene = s.levelState.isCutsceneSkippable = true;
		GameObject go = Build.Obj("Cutscene10");
		go.AddComponent<AudioSource>().clip = Build.Clip("shotsMusic", 20f);
		Cutscene10 c = go.AddComponent<Cutscene10>();
		c.shots = new GameObject[3];
		for (int i = 0; i < 3; i++)
		{
			// All three shots start inactive, each with a wide scenery strip 2 units up.
			c.shots[i] = Inactive(Build.Obj("Shot" + (i + 1)));
			Piece("ShotScenery", c.shots[i].transform, 0f, 2f, 4f, 1f);
		}
		// The final sun, both shadows and the finished objects belong to the third shot, so they
		// show only with it.
		Transform final = c.shots[2].transform;
		c.shotThreeClip = Build.Clip("shotThree", 20f);
		c.windEffect = Effect("Wind");
		c.geyserSmokeEffect = Effect("GeyserSmoke");
		c.geyserResidualSmokeEffect = Effect("GeyserResidual");
		c.finalCamPos = Build.Obj("FinalCamPos", null, 0f, 0.5f).transform;
		c.finalSun = Piece("FinalSun", final, 40f, 8f).transform;
		c.finalShadow = Build.Obj("FinalShadow", final).transform;
		c.finalShadow2 = Build.Obj("FinalShadow2", final).transform;
		c.finishedGameObjects = Inactive(Build.Obj("FinishedGameObjects", final));
		// The three camera paths join end to start, taking the camera down from y 6 through 4 and
		// 2 to 1, always at z -10.
		c.shotThreePath1 = new[] { new Vector3(0f, 6f, -10f), new Vector3(0f, 4f, -10f) };
		c.shotThreePath2 = new[] { new Vector3(0f, 4f, -10f), new Vector3(0f, 2f, -10f) };
		c.shotThreePath3 = new[] { new Vector3(0f, 2f, -10f), new Vector3(0f, 1f, -10f) };
	}

	static void Cutscene20(LevelScene s)
	{
		s.levelState.isCutscene = true;
		// The red bad node has a circle collider and its own transition scaler, and it starts
		// inactive.
		BadNode bad = Build.Sprite("CutsceneBadNode", null, 1.5f, 0.5f, 0.6f, 0.6f, new Color(0.8f, 0f, 0f)).gameObject.AddComponent<BadNode>();
		bad.gameObject.AddComponent<CircleCollider2D>();
		bad.spriteOverride = Piece("Red", bad.transform, 0f, 0f);
		bad.transitionScript = bad.gameObject.AddComponent<LevelTransitionScale>();
		bad.transitionScript.SetDontScale(true);
		bad.gameObject.SetActive(false);
		GameObject go = Build.Obj("Cutscene20");
		SpriteRenderer sun = Piece("Sun", null, -3f, 3f), glow = Piece("SunGlow", sun.transform, 0f, 0f, 2f, 2f);
		MeshRenderer circle = Build.Obj("Circle").AddComponent<MeshRenderer>();
		// Demo mode gets a different script with an extra camera end point. The early return means
		// only one of the two scripts is ever added.
		if (GameState.DEMO_MODE)
		{
			Cutscene20_Demo demo = go.AddComponent<Cutscene20_Demo>();
			demo.badNode = bad;
			demo.circleMeshRenderer = circle;
			demo.sunSprite = sun;
			demo.sunGlowSprite = glow;
			// Both start colours are white with alpha 0.
			demo.sunGlowStartColor = demo.sunStartColor = new Color(1f, 1f, 1f, 0f);
			demo.cameraEnd = Build.Obj("CameraEnd", null, 0f, 4f).transform;
			demo.cameraEnd.localScale = Vector3.one * 5f;
			return;
		}
		Cutscene20 c = go.AddComponent<Cutscene20>();
		c.badNode = bad;
		c.circleMeshRenderer = circle;
		c.sunSprite = sun;
		c.sunGlowSprite = glow;
		c.sunGlowStartColor = c.sunStartColor = new Color(1f, 1f, 1f, 0f);
	}

	static void UndergroundStart(LevelScene s)
	{
		s.levelState.isCutscene = true;
		Cutscene_UndergroundStart c = Build.Obj("UndergroundCutscene").AddComponent<Cutscene_UndergroundStart>();
		// The petal is a small gray sprite 3 units above the origin.
		c.fallingPetal = Piece("FallingPetal", null, 0f, 3f, 0.1f, 0.1f).gameObject;
	}

	static void RedsEnd(LevelScene s)
	{
		// This level keeps its own outro and has a goal of 5 flowers.
		s.levelState.customLevelOutro = true;
		s.levelState.goalFruitScore = 5;
		Cutscene_RedsEnd c = Build.Obj("RedsEndCutscene").AddComponent<Cutscene_RedsEnd>();
		c.fallingPetal = Inactive(Build.Obj("FallingPetal", null, 0f, 3f));
		// The petal is a child of the falling object, which starts inactive, so the petal stays
		// hidden along with it.
		c.petal = Piece("Petal", c.fallingPetal.transform, 0f, 0.1f, 0.1f, 0.1f).gameObject;
		c.camEndPos2 = Build.Obj("CamEnd", null, 0f, -1f).transform;
		// The scale of each end point is its only size setting here: 4 for the lower one and 6 for
		// the upper one.
		c.camEndPos2.localScale = Vector3.one * 4f;
		c.camEndPos2Upper = Build.Obj("CamEndUpper", null, 0f, 3f).transform;
		c.camEndPos2Upper.localScale = Vector3.one * 6f;
		// An 8-unit-wide trigger strip at y 1.8 sends InUpper when something enters and OutUpper
		// when it leaves to the cutscene's object.
		GameObject upper = Build.Obj("UpperTrigger", null, 0f, 1.8f);
		upper.transform.localScale = new Vector3(8f, 1f, 1f);
		upper.AddComponent<BoxCollider2D>();
		Trigger t = upper.AddComponent<Trigger>();
		t.onTriggerEnter = Elements.Signal(c.gameObject, "InUpper");
		t.onTriggerExit = Elements.Signal(c.gameObject, "OutUpper");
	}

	static ShakeManager Shaking(string name, float durationMin, float durationMax)
	{
		// Every call also adds two gray buildings with shakers at x -2 and 2, so each scene that
		// calls this gets its own pair.
		GameObject go = Build.Obj(name);
		go.AddComponent<AudioSource>().clip = Build.Clip("rumble", 3f);
		ShakeManager shake = go.AddComponent<ShakeManager>();
		shake.shakeOrigin = Build.Obj("ShakeOrigin", null, 0f, -3f).transform;
		shake.durationMin = durationMin;
		shake.durationMax = durationMax;
		for (int i = 0; i < 2; i++)
		{
			Piece("Building" + i, null, -2f + 4f * i, -1.5f, 0.8f, 2f).gameObject.AddComponent<Shaker>();
		}
		return shake;
	}

	static void PreEnd(LevelScene s)
	{
		s.levelState.customLevelOutro = true;
		s.levelState.goalFruitScore = 5;
		Build.Obj("PreEndCutscene").AddComponent<Cutscene_PreEnd>();
		Shaking("ShakeManager", 2f, 3f);
	}

	static void CivEnding(LevelScene s)
	{
		s.levelState.customLevelOutro = true;
		s.levelState.goalFruitScore = 100;
		// the tree grows on through the explosion, until losing is turned off
		TreeParms deep = P.Parms("CivTree");
		// The level works on its own copy of the branch settings, so the new depth list does not
		// change the shared prefab.
		deep.branchParms = Object.Instantiate(P.branchParms);
		// Ten depth values are set.
		deep.branchParms.branchDepths = Prefabs.Depths(2.5f, 2f, 1.8f, 1.5f, 1.2f, 1f, 1.5f, 2f, 2.5f, 3f);
		s.levelState.treeParmsOverride = deep;
		GameObject go = Build.Obj("CivEnd");
		go.AddComponent<AudioSource>().clip = Build.Clip("civEndMusic", 60f);
		CivEnd c = go.AddComponent<CivEnd>();
		c.badNode = Build.Sprite("CivBadNode", null, 3f, 3f, 0.6f, 0.6f, new Color(0.8f, 0f, 0f)).gameObject.AddComponent<BadNode>();
		c.badNode.gameObject.AddComponent<CircleCollider2D>();
		c.badNode.spriteOverride = Piece("Red", c.badNode.transform, 0f, 0f);
		c.redScaler = Piece("RedScaler", null, 3f, 3f, 0.5f, 0.5f).transform;
		c.explosionClip = Build.Clip("explosion", 4f);
		c.civEndLoop = Build.Clip("civEndLoop", 10f);
		c.shakeManager = Shaking("CivShake", 1f, 2f);
		// Both red faucets start inactive, one on each side, at x -3 and x 3.
		c.redFaucet1 = Inactive(Piece("RedFaucet1", null, -3f, 3f).gameObject);
		c.redFaucet2 = Inactive(Piece("RedFaucet2", null, 3f, 3f).gameObject);
		c.civEndLoopAudio = Build.Obj("CivEndLoop", go.transform).AddComponent<AudioSource>();
		c.civEndLoopAudio.clip = c.civEndLoop;
		c.civEndExplosionLong = Build.Obj("CivEndExplosion", go.transform).AddComponent<AudioSource>();
		c.civEndExplosionLong.clip = Build.Clip("explosionLong", 8f);
		c.screenFlashGroup = Group(s, "ScreenFlashGroup");
		// Planting in the level's zone sends StartMusic to the ending's object.
		s.zone.onPlant = new[] { Elements.Signal(go, "StartMusic") };
		GameObject faucets = Build.Obj("FaucetTrigger", null, 0f, -1f);
		faucets.transform.localScale = new Vector3(6f, 1f, 1f);
		faucets.AddComponent<BoxCollider2D>();
		// A 6-unit-wide trigger at y -1 sends RedFaucets when something enters it.
		faucets.AddComponent<Trigger>().onTriggerEnter = Elements.Signal(go, "RedFaucets");
	}

	/// <summary>The last level: a time-lapse of the city, then the climb of a tall tree to the stars,
	/// then the credits.</summary>
	static void Thanks(LevelScene s)
	{
		// This level is both a cutscene and a custom outro, with a goal of 100 flowers.
		s.levelState.isCutscene = true;
		s.levelState.customLevelOutro = true;
		s.levelState.goalFruitScore = 100;
		GameObject go = Build.Obj("PostCiv");
		PostCiv c = go.AddComponent<PostCiv>();
		c.timeLapseGroup = Build.Obj("TimeLapseGroup");
		c.timeLapse = Lapse("CityTimeLapse", 15f);
		c.timeLapse.transform.SetParent(c.timeLapseGroup.transform);
		c.levelGroup = Build.Obj("LevelGroup");
		// Inactive returns the GameObject, so GetComponent recovers the wind effect made on it.
		c.windEffect = Inactive(Effect("Wind").gameObject).GetComponent<ParticleSystem>();
		c.windEffectLevel = Effect("WindLevel");
		c.buildingsGroup = Build.Obj("Buildings");
		Piece("Tower", c.buildingsGroup.transform, 3f, 0f, 1f, 5f);
		c.timelapseSmoke = Effect("TimeLapseSmoke");
		c.smogEffect = Effect("SmogEffect");
		c.backupZone = Scenes.BuildZone("BackupZone", 0f, -3f, 6f, false);
		c.firstStar = Build.Obj("FirstStar", null, 0f, 8f);
		// The first star is a growth node 8 units up, marked as a star, that releases energy at a
		// constant rate.
		GrowthNode star = Piece("Star", c.firstStar.transform, 0f, 0f, 2f, 2f).gameObject.AddComponent<GrowthNode>();
		star.gameObject.AddComponent<CircleCollider2D>();
		star.gameObject.AddComponent<AudioSource>();
		star.star = true;
		star.energyReleaseCurve = Build.Const(1f);
		c.firstStarFocusPoint = Build.Obj("FirstStarFocus", c.firstStar.transform).AddComponent<CameraFocusPoint>();
		// The star's focus point starts off.
		c.firstStarFocusPoint.isActive = false;
		// The climbing tree stands at y -2.5 and starts inactive, so it grows only once switched
		// on.
		c.tree = StandingTree("ClimbingTree", Tall(), 0f, -2.5f);

		RectTransform canvas = Build.Canvas("CreditsCanvas");
		EndCredits credits = Build.Obj("EndCredits", canvas).AddComponent<EndCredits>();
		credits.canvasGroup = canvas.gameObject.AddComponent<CanvasGroup>();
		// The logo group starts inactive, and the whole credits object does too, so none of the
		// credits show until it is switched on.
		credits.logoGroup = Inactive(Build.Group("LogoGroup", canvas, true).gameObject).GetComponent<CanvasGroup>();
		credits.groups = new[] { Build.Group("CreditsGroup1", canvas, false), Build.Group("CreditsGroup2", canvas, false) };
		credits.gameObject.SetActive(false);
		c.endCredits = credits;
	}

	/// <summary>Tree settings that climb: long branches that often carry on the trunk.</summary>
	static TreeParms Tall()
	{
		// Works on a copy of the shared branch settings, so the prefab keeps its own values.
		BranchParms b = Object.Instantiate(P.branchParms);
		b.branchLengths = Build.Curve(0f, 4f, 5f, 2.5f, 12f, 1f);
		b.maxLength = Build.Curve(0f, 5f, 5f, 3.5f, 12f, 1.5f);
		// Branches carry on the trunk 60% of the time and have no mini branches, and the loop
		// below gives every depth a growth time of 1.5.
		b.chanceContinueTrunk = Build.Const(0.6f);
		b.chanceSkipBranch = Build.Const(0.5f);
		b.maxMiniBranchesPerBranch = 0;
		foreach (BranchDepthParms d in b.branchDepths) d.growthTime = 1.5f;
		TreeParms p = P.Parms("Tall");
		p.branchParms = b;
		return p;
	}

	//--------------------
	// Tools
	//--------------------
	static SplineSwipe Swipe(string name, float y)
	{
		// Each swipe follows a straight path 8 units wide at height y and starts inactive.
		GameObject go = Inactive(Build.Obj(name));
		iTweenPath path = go.AddComponent<iTweenPath>();
		path.nodes.Add(new Vector3(-4f, y, 0f));
		path.nodes.Add(new Vector3(4f, y, 0f));
		SplineSwipe swipe = go.AddComponent<SplineSwipe>();
		swipe.path = path;
		swipe.numberKeyPressToPlay = -1;
		return swipe;
	}

	static void Teaser(LevelScene s)
	{
		s.levelState.isTeaser = true;
		GameObject go = Build.Obj("Teaser");
		go.AddComponent<AudioSource>().clip = Build.Clip("teaserMusic", 60f);
		Teaser t = go.AddComponent<Teaser>();
		t.shots = new[] { Build.Obj("TeaserShot1"), Inactive(Build.Obj("TeaserShot2")) };
		t.windEffect = Effect("TeaserWind");
		t.tree = StandingTree("TeaserTree", P.Parms("TeaserTree"), 0f, -2.5f).gameObject;
		t.sun = Piece("TeaserSun", null, -2f, 2f).gameObject;
		t.badNode = Inactive(Piece("TeaserBadNode", null, 2f, 2f).gameObject).GetComponent<SpriteRenderer>();
		t.shadow = Piece("TeaserShadow", null, 1f, 0f);
		t.badIntroSound = Inactive(Build.Obj("TeaserBadSound")).AddComponent<BadIntroSound>();
		t.badIntroSound.gameObject.AddComponent<AudioSource>();
		t.timeLapse = Lapse("TeaserTimeLapse", 18f);
		// the cards are on and see-through: the teaser fades only their alpha
		t.websiteGroup = Group(s, "WebsiteGroup");
		// Unlike other groups from Group, these two are switched on here.
		t.websiteGroup.gameObject.SetActive(true);
		t.comingSoonGroup = Group(s, "ComingSoonGroup");
		t.comingSoonGroup.gameObject.SetActive(true);
		t.shadowPivot = Build.Obj("ShadowPivot").transform;
		t.shadowPivotFinal = Build.Obj("ShadowPivotFinal").transform;
		// The final shadow pivot is turned 40 degrees about z; the starting pivot keeps no
		// rotation.
		t.shadowPivotFinal.eulerAngles = new Vector3(0f, 0f, 40f);
		t.titleClip = Build.Clip("title", 3f);
		t.swipeLeft = Swipe("SwipeLeft", 0f);
		t.swipeRight = Swipe("SwipeRight", 1f);
		t.titleSprite = Piece("Title", null, 0f, 3f);
		t.zoomCurve = Build.Curve(0f, 0f, 1f, 1f);
		t.buildingLeft = Inactive(Piece("BuildingLeft", null, -3f, -5f).gameObject).transform;
		t.buildingRight = Inactive(Piece("BuildingRight", null, 3f, -5f).gameObject).transform;
		t.buildingRightUpper = Inactive(Piece("BuildingRightUpper", null, 4f, -5f).gameObject).transform;
		t.clockText = Build.Label("Clock", s.gui.transform);
		t.cloudsEffect = Effect("Clouds");
		t.smokeEffect1 = Effect("Smoke1");
		t.smokeEffect2 = Effect("Smoke2");
		// The easter egg sprite starts inactive and stays reachable through its renderer.
		t.easterEggSprite = Inactive(Piece("EasterEgg", null, 0f, 0f).gameObject).GetComponent<SpriteRenderer>();
		// The three comets are empty objects, all inactive.
		t.comet1 = Inactive(Build.Obj("Comet1"));
		t.comet2 = Inactive(Build.Obj("Comet2"));
		t.comet3 = Inactive(Build.Obj("Comet3"));
	}

	static void TrailerTimeLapse(LevelScene s)
	{
		Trailer_TimeLapse t = Build.Obj("Trailer").AddComponent<Trailer_TimeLapse>();
		// The trailer's lapse lasts 30 seconds, and its camera start point at (2, 4) carries a
		// scale of 8.
		t.timeLapse = Lapse("TrailerTimeLapse", 30f);
		t.cameraStart = Build.Obj("TrailerCameraStart", null, 2f, 4f).transform;
		t.cameraStart.localScale = Vector3.one * 8f;
		t.titleSprite = Piece("TrailerTitle", null, 0f, 2f);
		t.outNowGroup = Group(s, "OutNowGroup");
		t.badgeGroup = Group(s, "BadgeGroup");
		t.secondScreenGroup = Group(s, "SecondScreenGroup");
	}

	static void TrailerTimeLapseIntro(LevelScene s)
	{
		Trailer_TimeLapseIntro t = Build.Obj("TrailerIntro").AddComponent<Trailer_TimeLapseIntro>();
		t.timeLapse = Lapse("TrailerIntroTimeLapse", 20f);
		// The intro has a 20-second lapse and a camera end point at (1, 1).
		t.cameraEnd = Build.Obj("TrailerCameraEnd", null, 1f, 1f).transform;
	}

	static void Capture(LevelScene s)
	{
		ScreenshotMovie movie = Build.Obj("ScreenshotMovie").AddComponent<ScreenshotMovie>();
		// One second of capture at 10 frames a second.
		movie.captureTime = 1f;
		movie.frameRate = 10;
		PromoGIF promo = Build.Obj("PromoGIF").AddComponent<PromoGIF>();
		promo.shadowLeftSprite = Piece("ShadowLeft", null, -5f, 0f);
		promo.shadowSprite = Piece("ShadowRight", null, 5f, 0f);
		GameObject rig = Build.Obj("ScreenCaptureRig");
		rig.AddComponent<ScreenCaptureRig>();
		// The button sits 400 units below the GUI's center and calls SetActive(true) on the rig.
		Build.Button("CaptureRigButton", s.gui.transform, () => rig.SetActive(true), 0f, -400f);
	}

	static void Meshes(LevelScene s)
	{
		GameObject all = Build.Obj("AllMeshes");
		all.AddComponent<BuildAllMeshes>();
		for (int i = 0; i < 2; i++)
		{
			// Two terrain meshes 3 units apart, each a unit square with one curved key point at
			// (1.5, 0.5) on its second edge.
			PolyMesh mesh = Build.Obj("Terrain" + i, all.transform, 3f * i, 0f).AddComponent<PolyMesh>();
			mesh.keyPoints.AddRange(new[] { new Vector3(-1f, 0f), new Vector3(1f, 0f), new Vector3(1f, 1f), new Vector3(-1f, 1f) });
			mesh.curvePoints.AddRange(new[] { Vector3.zero, new Vector3(1.5f, 0.5f), Vector3.zero, Vector3.zero });
			mesh.isCurve.AddRange(new[] { false, true, false, false });
		}
		Build.Obj("BranchOutline", null, -3f, 0f).AddComponent<TreeBranchMesh>();
	}
}
