/*
 * Builds each scene's objects on demand. Install hands Load to Runtime as the scene builder and
 * makes the shared Prefabs once; Load then builds either the main menu or a level inside
 * Runtime.BuildScene. Both kinds of scene start from the same builders for music, LevelState,
 * camera and game GUI. A level also adds the player and a ground zone, and last the Elements entry
 * registered for its name, which receives a LevelScene so it can adjust what is already built.
 * Levels, Titles and ChapterFirstLevels are parallel data handed to GameState, and the secret-node
 * counts set in CreateGameState also decide how many constellation stars the main menu shows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using PigeonCoopToolkit.Effects.Trails;

/// <summary>
/// The engine's part of loading a scene: Unity would read each scene from its file; the host
/// builds the objects the game's scripts look up, wired as the inspector would wire them. It makes
/// GameState with the data its scene gives it, the main menu, and every level in GameState's list
/// (kept small: a ground zone with a seed and a flower goal, plus the element the level shows).
/// </summary>
public static class Scenes
{
	public const string MainMenu = "MainMenu";

	/// <summary>
	/// Level names in play order. Index i here is build index i + 1 in Application.levels, since
	/// Install puts MainMenu first.
	/// </summary>
	public static readonly string[] Levels = {
		"Intro", "Cutscene10", "Rocks01", "Attract00", "Light01",
		"Cutscene20", "Red01", "Attract21", "Saw01",
		"Wind01", "UndergroundStart", "Gates01",
		"Growth01", "Zones01", "Level51",
		"RedsEnd", "PreEnd", "CivEnding", "Thanks"
	};
	/// <summary>
	/// One title per level at the same index as in Levels; both arrays hold 19 entries.
	/// </summary>
	static readonly string[] Titles = {
		"The Seed", "First Light", "Stones", "Reach", "Shade",
		"Red", "Spread", "Below", "The Blade",
		"Wind", "Underground", "Gates",
		"Growth", "Pollen", "Drift",
		"Reds", "The Edge", "The End", "Thanks"
	};
	/// <summary>
	/// The index in Levels of each chapter's first level, e.g. 5 is Cutscene20 and 15 is RedsEnd.
	/// The five per-chapter arrays, the five music clips and the five planet chapters all follow
	/// this count of five.
	/// </summary>
	static readonly int[] ChapterFirstLevels = { 0, 5, 9, 12, 15 };

	/// <summary>Extra objects a level shows, by scene name (added by the element builders).</summary>
	public static readonly Dictionary<string, Action<LevelScene>> Elements = new Dictionary<string, Action<LevelScene>>();

	/// <summary>
	/// Set by the callback passed to Runtime.BuildAssets in Install; every builder here and in
	/// Elements reads prefabs through it.
	/// </summary>
	public static Prefabs P;

	/// <summary>Hooks the host into the engine stand-in and makes the prefabs.</summary>
	public static void Install()
	{
		// Application.levels gets its own copy of the list, so inserting MainMenu at index 0
		// leaves Levels unchanged.
		Application.levels = new List<string>(Levels);
		Application.levels.Insert(0, MainMenu);
		Runtime.SceneBuilder = Load;
		Runtime.BuildAssets(() => P = new Prefabs());
		// global:: reaches the Elements class, since the bare name in this class means the
		// Elements dictionary field. Register only stores delegates; they read the prefabs later,
		// when a level is built.
		global::Elements.Register();
		Story.Register();
	}

	/// <summary>GameState, made as its scene holds it: data first, then Awake.</summary>
	public static GameState CreateGameState()
	{
		GameObject go = new GameObject("GameState");
		// The object is inactive while GameState is added, so Unity defers its Awake until the
		// SetActive(true) at the end, after every field is filled.
		go.SetActive(false);
		GameState gs = go.AddComponent<GameState>();
		gs.mainMenuLevel = MainMenu;
		gs.levels = Levels;
		gs.levelTitles = Titles;
		gs.chapterFirstLevels = ChapterFirstLevels;
		gs.perChapterGrowthRates = new[] { 1f, 1f, 1.1f, 1.1f, 1.2f };
		gs.perChapterGrowthNodeBoostRate = new[] { 2f, 2f, 2.5f, 2.5f, 3f };
		gs.perChapterTreenglishFactor = new[] { 1f, 1f, 0.9f, 0.8f, 0.8f };
		// A static array sized to the level list and replaced on every call, with every entry
		// starting at 0. Only Light01 (index 4) and Growth01 (index 12) get one secret node each,
		// matching the secret Growth nodes their Elements builders place. Array.IndexOf returns -1
		// for a name that is not in Levels, which would throw here.
		GameState.levelIndexToSecretNodes = new int[Levels.Length];
		GameState.levelIndexToSecretNodes[Array.IndexOf(Levels, "Light01")] = 1;
		GameState.levelIndexToSecretNodes[Array.IndexOf(Levels, "Growth01")] = 1;
		go.SetActive(true);
		return gs;
	}

	public static void Load(string name)
	{
		Runtime.BuildScene(() =>
		{
			// Any name other than MainMenu is built as a level, including cutscenes and names with
			// no Elements entry.
			if (name == MainMenu) BuildMainMenu();
			else BuildLevel(name);
		});
	}

	//--------------------
	// Shared pieces
	//--------------------
	static void BuildMusic()
	{
		GameObject go = Build.Obj("Music");
		go.AddComponent<AudioSource>();
		Music music = go.AddComponent<Music>();
		// Five chapter clips with a volume of 0.8 each, one per chapter.
		music.chapterClips = Build.Clips("chapterMusic", 5);
		music.chapterVolumes = new[] { 0.8f, 0.8f, 0.8f, 0.8f, 0.8f };
		music.endingMusicClip = Build.Clip("endingMusic", 60f);
		GameObject stinger = Build.Obj("InfectStinger", go.transform);
		// The infect stinger is a child object with its own four-second AudioSource.
		stinger.AddComponent<AudioSource>().clip = Build.Clip("infectLoop", 4f);
		music.infectStinger = stinger.AddComponent<InfectStinger>();
	}

	static LevelState BuildLevelState(int goal)
	{
		GameObject go = Build.Obj("LevelState");
		go.AddComponent<AudioSource>();
		LevelState ls = go.AddComponent<LevelState>();
		// The goal is the flower score to reach: the main menu passes -1, the Intro 3 and every
		// other level 10.
		ls.goalFruitScore = goal;
		ls.noisePrefab = P.noise;
		ls.groundPrefab = P.ground;
		ls.undergroundPrefab = P.underground;
		ls.groundObstaclePrefab = P.groundObstacle;
		ls.starsScorePrefab = P.starsScore;
		ls.audioWinClips = Build.Clips("win", 2);
		ls.introClip = Build.Clip("intro");
		ls.outroClip = Build.Clip("outro");
		ls.fruitClips = Build.Clips("flower", 5);
		ls.fruitBonusClips = Build.Clips("flowerBonus", 1);
		ls.fruitSecretClips = Build.Clips("flowerSecret", 1);
		ls.fruitBlowClip = Build.Clip("blow");
		ls.noiseWinColor = ls.noiseWinColorPhone = new Color(1f, 1f, 1f, 0.3f);
		return ls;
	}

	static Camera BuildCamera(float y, float size)
	{
		GameObject go = Build.Obj("Main Camera", null, 0f, y, CameraController.DEFAULT_Z);
		// The MainCamera tag is what Camera.main looks up.
		go.tag = "MainCamera";
		Camera cam = go.AddComponent<Camera>();
		cam.orthographicSize = size;
		// The SimpleLineRenderer sits on the camera object itself and is handed to the
		// CameraController.
		go.AddComponent<CameraController>().lineRenderer = go.AddComponent<SimpleLineRenderer>();
		return cam;
	}

	static GameGUI BuildGameGUI()
	{
		RectTransform canvas = Build.Canvas("GameGUI");
		Transform c = canvas;
		canvas.gameObject.AddComponent<AudioSource>();
		GameGUI gui = canvas.gameObject.AddComponent<GameGUI>();
		gui.buttonClip = Build.Clip("button");
		gui.confirmClip = Build.Clip("confirm");
		gui.cancelClip = Build.Clip("cancel");
		gui.selectClip = Build.Clip("select");
		gui.cameraClip = Build.Clip("camera");
		gui.gestureIconPrefab = P.gestureIcon;
		gui.swipeIconPrefab = P.swipeIcon;
		gui.screenFlashPrefab = P.screenFlash;
		gui.treenglishEffectPrefab = P.treenglishEffect;
		gui.secretWinColor = new Color(0.4f, 0.6f, 1f);
		gui.secretWinHighlightColor = new Color(0.6f, 0.8f, 1f);

		gui.inGameGroup = Build.Group("InGameGroup", c, false);
		// Created hidden and then only reactivated, so the in-game group is active but still at
		// alpha 0 and not interactable.
		gui.inGameGroup.gameObject.SetActive(true);
		Transform hud = gui.inGameGroup.transform;
		// The HUD buttons are placed in screen pixels from the centre: 300 to the left or right,
		// and 450 up or down.
		gui.menuButton = Build.Button("MenuButton", hud, gui.Menu, -300, 450);
		gui.cameraButton = Build.Button("CameraButton", hud, gui.CamMenu, 300, 450);
		// The camera button starts hidden through the CanvasGroup that Build.Button adds.
		Hide(gui.cameraButton.GetComponent<CanvasGroup>());
		gui.nextButton = Build.Button("NextButton", hud, gui.NextLevelCommit, 300, -450);
		gui.prevButton = Build.Button("PrevButton", hud, gui.PrevLevelCommit, -300, -450);
		// The skip icon takes the same spot as the next button. It starts inactive and gets its
		// own CanvasGroup at alpha 0, since Build.Image adds none.
		gui.skipIcon = Build.Image("SkipIcon", hud, 300, -450);
		gui.skipIcon.gameObject.SetActive(false);
		gui.skipIconGroup = gui.skipIcon.gameObject.AddComponent<CanvasGroup>();
		gui.skipIconGroup.alpha = 0f;

		gui.menuGroup = Build.Group("MenuGroup", c, false);
		Transform menu = gui.menuGroup.transform;
		// The menu bar is 200 pixels tall along the top edge: its centre is half the screen height
		// minus 100 above the middle.
		gui.menuBar = Build.Rect("MenuBar", menu, 0f, Screen.height / 2f - 100f, Screen.width, 200f);
		gui.menuResumeButton = Build.Button("MenuResumeButton", gui.menuBar, gui.Menu_Resume, -100f);
		gui.menuCameraButton = Build.Button("MenuCameraButton", gui.menuBar, gui.CamMenu);
		gui.menuExitButton = Build.Button("MenuExitButton", gui.menuBar, gui.Menu_Exit, 100f);
		gui.menuLevelText = Build.Label("MenuLevelText", gui.menuBar, "", null, -60f);
		Build.Label("MenuHint", menu, "", "menuHint", 0f);

		gui.camMenuGroup = Build.Group("CamMenuGroup", c, false);
		Transform cam = gui.camMenuGroup.transform;
		gui.camMenuResumeButton = Build.Button("CamMenuResumeButton", cam, gui.CamMenu_Resume, 100f, 450f);
		// Both the camera button and the share button call CamMenu_TakeScreenshot.
		gui.camMenuCameraButton = Build.Button("CamMenuCameraButton", cam, gui.CamMenu_TakeScreenshot, 0f, -450f);
		gui.camMenuShareButton = Build.Button("CamMenuShareButton", cam, gui.CamMenu_TakeScreenshot, 100f, -450f);
		gui.camMenuScreenshotResumeButton = Build.Button("CamMenuScreenshotResumeButton", cam, gui.CamMenu_Resume, -100f, -450f);
		gui.camMenuPinchZoomText = Build.Label("CamMenuPinchZoomText", cam, "", "pinchZoom", -350f);

		// The win group sits under the HUD rather than the canvas, so it shows only while the
		// in-game group is active.
		gui.winGroup = Build.Group("WinGroup", hud, false);
		gui.winButton = Build.Button("WinButton", gui.winGroup.transform, gui.FinishWinLevel, 0f, -300f);
		gui.winVignetteImage = Build.Image("WinVignette", gui.winGroup.transform);
		gui.winImage = Build.Image("WinImage", gui.winGroup.transform);
		gui.pulseRect = Build.Image("WinPulse", gui.winGroup.transform, 0f, -300f).rectTransform;
		gui.winNextSprite = Build.Blank;
		// The planet sprite gets its own texture, whereas winNextSprite reuses Blank.
		gui.winPlanetSprite = Sprite.Create(new Texture2D(100, 100) { name = "planet" }, new UnityEngine.Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f));

		gui.demoWinLogoGroup = Build.Group("DemoWinLogoGroup", c, false);
		gui.screenFadeGroup = Build.Group("ScreenFadeGroup", c, false);
		// These two labels start at alpha 0 through their own CanvasGroups while staying active.
		gui.messageText = Build.Label("MessageText", c, "", null, 200f, false);
		gui.levelText = Build.Label("LevelText", c, "", null, 300f, false);
		gui.cutsceneGroup = Build.Group("CutsceneGroup", c, false);
		gui.skipCutsceneIcon = Build.Image("SkipCutsceneIcon", gui.cutsceneGroup.transform);
		gui.loadingScreenGroup = Build.Group("LoadingScreenGroup", c, false);
		Build.Label("LoadingText", gui.loadingScreenGroup.transform, "", "loading");
		gui.pinchZoomGroup = Build.Group("PinchZoomGroup", c, false);
		gui.pinchZoomText = Build.Label("PinchZoomText", gui.pinchZoomGroup.transform, "", "pinchZoom");
		gui.signInScreenGroup = Build.Group("SignInGroup", c, false);
		Build.Label("SignInText", gui.signInScreenGroup.transform, "", "signInPrompt", 100f);
		// No field keeps these two buttons; they live only as children of the sign-in group.
		Build.Button("SignInButton", gui.signInScreenGroup.transform, gui.GooglePlay_SignIn, -100f, 0f, "signInBtn");
		Build.Button("NotNowButton", gui.signInScreenGroup.transform, gui.GooglePlay_NotNow, 100f, 0f, "notNowBtn");
		gui.windowsSignInScreenGroup = Build.Group("WindowsSignInGroup", c, false);
		gui.scoreDebugText = Build.Label("ScoreDebugText", c, "", null, 400f);
		gui.scoreDebugText.gameObject.SetActive(false);
		gui.screenshotTool = Build.Obj("ScreenshotTool", c).AddComponent<ScreenshotTool>();

		// DemoGUI sits on a plain 100 by 100 rect from Build.Rect's defaults and holds the demo
		// splash groups; only the outro logo group starts visible.
		DemoGUI demo = Build.Rect("DemoGUI", c).gameObject.AddComponent<DemoGUI>();
		demo.demoIntroSplashGroup = Build.Group("DemoIntroSplashGroup", demo.transform, false);
		demo.demoOutroSplashGroup = Build.Group("DemoOutroSplashGroup", demo.transform, false);
		Transform outro = demo.demoOutroSplashGroup.transform;
		demo.demoOutroBadgeGroup = Build.Group("DemoOutroBadgeGroup", outro, false);
		demo.demoOutroLogoGroup = Build.Group("DemoOutroLogoGroup", outro, true);
		demo.demoOutroLogoWhiteGroup = Build.Group("DemoOutroLogoWhiteGroup", outro, false);
		demo.demoOutroRestartGroup = Build.Group("DemoOutroRestartGroup", outro, false);
		demo.badgeButton = Build.Button("StoreBadgeButton", demo.demoOutroBadgeGroup.transform, demo.Demo_AppStore);
		Build.Button("DemoRestartButton", demo.demoOutroRestartGroup.transform, demo.Demo_Restart);
		// Each of these two lines calls Named once, so the six badges on this line share one
		// sprite and the five on the next share another.
		demo.badge_EN = demo.badge_DE = demo.badge_ES = demo.badge_KR = demo.badge_JP = demo.badge_FR = Named("badge");
		demo.badge_IT = demo.badge_CN = demo.badge_HK_TW = demo.badge_RU = demo.badge_PTBR = Named("badge");
		return gui;
	}

	static void Hide(CanvasGroup g)
	{
		// The same three settings as a hidden Build.Group, applied to a group that already exists.
		g.alpha = 0f;
		g.interactable = false;
		g.gameObject.SetActive(false);
	}

	//--------------------
	// Main menu
	//--------------------
	static void BuildMainMenu()
	{
		// The main menu uses the same music, LevelState, camera and game GUI as a level, with a
		// goal of -1 and a camera size of 6.
		BuildMusic();
		Build.Sprite("Background", null, 0f, 0f, 20f, 20f, new Color(0.1f, 0.1f, 0.15f));
		BuildLevelState(-1);
		Camera cam = BuildCamera(0f, 6f);
		BuildGameGUI();

		// the planet, its chapters at 72 degrees, their buttons and time-lapses
		GameObject planetGo = Build.Obj("ChapterPlanet", null, 0f, -2f);
		planetGo.AddComponent<AudioSource>().clip = Build.Clip("planetTurn", 15f);
		ChapterPlanet planet = planetGo.AddComponent<ChapterPlanet>();
		Build.Sprite("PlanetSprite", planetGo.transform, 0f, 0f, 4f, 4f);
		GameObject starsGo = Build.Obj("Stars", null, 0f, -2f);
		// Every chapter's time-lapse drives this one Rotator on the shared Stars object through
		// starsRotator.
		Rotator rotator = starsGo.AddComponent<Rotator>();
		rotator.axis = Vector3.forward;
		ChapterPlanetBackgroundStars bgStars = Build.Obj("BackgroundStars", starsGo.transform).AddComponent<ChapterPlanetBackgroundStars>();
		bgStars.bgStarPrefab = P.backgroundStar;
		bgStars.numStars = 30;
		bgStars.innerRadius = 4f;
		bgStars.outerRadius = 9f;
		bgStars.minSize = 0.02f;
		bgStars.maxSize = 0.05f;
		StarSpawner spawner = Build.Obj("StarSpawner", starsGo.transform).AddComponent<StarSpawner>();
		spawner.starPrefab = P.trailStar;
		spawner.numStars = 20;
		spawner.innerRadius = 4f;
		spawner.outerRadius = 9f;
		spawner.minSize = 0.02f;
		spawner.maxSize = 0.05f;
		spawner.colors = new[] { Build.Gradient(Color.white, new Color(0.6f, 0.9f, 1f)) };
		spawner.backgroundStars = bgStars;

		planet.chapterTransforms = new Transform[5];
		planet.timeLapses = new TimeLapse[5];
		planet.timeLapseTerrains = new TimeLapseTerrain[5];
		for (int i = 0; i < 5; i++)
		{
			Transform chapter = Build.Obj("Chapter" + (i + 1), planetGo.transform).transform;
			// Each chapter turns a further -72 degrees, so the five sit evenly round the planet,
			// from 0 for chapter 1 to -288 for chapter 5.
			chapter.localEulerAngles = new Vector3(0f, 0f, -72f * i);
			planet.chapterTransforms[i] = chapter;
			// The button sits 2.6 units out along its chapter's up direction, so chapter 1's
			// button is at world (0, 0.6), above the planet centre at (0, -2).
			SpriteRenderer buttonSprite = Build.Sprite("PlanetButton" + (i + 1), chapter, 0f, 2.6f, 0.8f, 0.8f);
			buttonSprite.gameObject.AddComponent<ButtonChapterPlanet>().chapterIndex = i;

			GameObject lapseGo = Build.Obj("TimeLapse" + (i + 1), chapter);
			lapseGo.AddComponent<AudioSource>();
			TimeLapse lapse = lapseGo.AddComponent<TimeLapse>();
			lapse.chapterIndex = i;
			lapse.duration = -1f;
			lapse.starsRotator = rotator;
			lapse.starSpawner = spawner;
			// The star rotation and background colour curves rise from 0 to 1 at the midpoint and
			// fall back to 0, while the sun rotation runs straight from 0 to 1.
			lapse.starsRotationSpeedCurve = Build.Curve(0f, 0f, 0.5f, 1f, 1f, 0f);
			lapse.sunRotationCurve = Build.Curve(0f, 0f, 1f, 1f);
			lapse.backgroundColorCurve = Build.Curve(0f, 0f, 0.5f, 1f, 1f, 0f);
			lapse.backgroundTimeLapseColor = new Color(0.05f, 0.05f, 0.1f);
			lapse.sunPivot = Build.Obj("SunPivot", lapseGo.transform).transform;
			TimeLapseMover mover = Build.Sprite("Cloud", lapseGo.transform, 1f, 2.2f, 0.5f, 0.2f).gameObject.AddComponent<TimeLapseMover>();
			mover.movementVector = new Vector2(0.5f, 0f);
			mover.movementCurve = Build.Curve(0f, 0f, 1f, 1f);
			mover.isOnChapterPlanet = true;
			mover.nativeChapterIndex = i;
			lapse.timeLapseMovers = new[] { mover };
			TimeLapseAlpha lapseAlpha = Build.Obj("Lights", lapseGo.transform).AddComponent<TimeLapseAlpha>();
			lapseAlpha.sprites = new[] { Build.Sprite("Light", lapseAlpha.transform, 0f, 2.1f, 0.1f, 0.1f) };
			lapseAlpha.alphaCurve = Build.Curve(0f, 1f, 0.5f, 0f, 1f, 1f);
			lapseAlpha.isOnChapterPlanet = true;
			lapseAlpha.nativeChapterIndex = i;
			lapse.timeLapseAlphas = new[] { lapseAlpha };
			planet.timeLapses[i] = lapse;
			// The terrain is stored both on the planet and on the chapter's time-lapse, and takes
			// the planet's world position as its origin.
			planet.timeLapseTerrains[i] = lapse.timeLapseTerrain = BuildPlanetTerrain(chapter, planetGo.transform.position);
		}
		planet.rockNode = Build.Sprite("RockNode", planetGo.transform, 1f, 2f, 0.3f, 0.3f);
		planet.badNode = Build.Sprite("BadNode", planetGo.transform, -1f, 1f, 0.3f, 0.3f, Color.red);
		GameObject badIntro = Build.Obj("BadIntroSound", planetGo.transform);
		badIntro.AddComponent<AudioSource>().clip = Build.Clip("badIntro", 9f);
		planet.badIntroSound = badIntro.AddComponent<BadIntroSound>();
		// The bad intro sound and the game ending both start inactive.
		badIntro.SetActive(false);
		planet.gameEnding = Build.Obj("GameEnding", planetGo.transform);
		planet.gameEnding.SetActive(false);
		planet.residualCh5SmokeEffect = Build.Particles("ResidualSmoke", planetGo.transform);

		// the constellation: one star per level with a secret, linked in order
		GameObject constellation = Build.Obj("SecretStars", null, 0f, 3f);
		constellation.AddComponent<AudioSource>().clip = Build.Clip("constellation", 3f);
		ChapterPlanetSecretStars secretStars = constellation.AddComponent<ChapterPlanetSecretStars>();
		ChapterPlanetSecretStar previous = null;
		for (int i = 0; i < GameState.levelIndexToSecretNodes.Length; i++)
		{
			// Only levels with at least one secret node get a star, so the counts that
			// CreateGameState sets give two stars: one for Light01 and one for Growth01.
			if (GameState.levelIndexToSecretNodes[i] <= 0) continue;
			// Stars are spaced 1.5 apart starting at x -1, based on how many are already in the
			// list: -1 for the first, 0.5 for the second.
			SpriteRenderer starSprite = Build.Sprite("SecretStar" + i, constellation.transform, secretStars.stars.Count * 1.5f - 1f, 0f, 0.2f, 0.2f, new Color(0.4f, 0.6f, 1f));
			ChapterPlanetSecretStar star = starSprite.gameObject.AddComponent<ChapterPlanetSecretStar>();
			star.outlineSprite = Build.Sprite("Outline", star.transform);
			star.barSprite = Build.Sprite("Bar", star.transform);
			star.constellationLine = Build.Obj("Line", star.transform).AddComponent<LineRenderer>();
			star.minSize = 0.15f;
			star.maxSize = 0.25f;
			// Each star is linked from the one before it, forming a chain in level order; the
			// first star has no incoming link.
			if (previous != null) previous.linkedStars.Add(star);
			secretStars.stars.Add(star);
			previous = star;
		}

		Build.Obj("GameFinishedObject").AddComponent<GameFinishedObject>();
		// The second GameFinishedObject is the one flagged unfinishedOnlyObject.
		Build.Obj("UnfinishedOnlyObject").AddComponent<GameFinishedObject>().unfinishedOnlyObject = true;

		BuildMainGUI(cam);
	}

	/// <summary>A chapter's patch of planet surface that morphs between two outlines.</summary>
	static TimeLapseTerrain BuildPlanetTerrain(Transform chapter, Vector3 planetOrigin)
	{
		GameObject go = Build.Obj("Terrain", chapter);
		TimeLapseTerrain terrain = go.AddComponent<TimeLapseTerrain>();
		PolyMesh from = Build.Obj("TerrainFrom", go.transform).AddComponent<PolyMesh>();
		PolyMesh to = Build.Obj("TerrainTo", go.transform).AddComponent<PolyMesh>();
		// Only the from outline starts active.
		to.gameObject.SetActive(false);
		float[] xs = { -1f, -0.5f, 0.5f, 1f };
		foreach (PolyMesh mesh in new[] { from, to })
		{
			for (int i = 0; i < xs.Length; i++)
			{
				// Both outlines use the same four x positions. From runs 1.8, 2.1, 2.1, 1.8 in y,
				// and to lifts the middle two points by 0.3 to 2.4, so the terrain swells as it
				// morphs. Curve points stay at y 2, and only the second point is marked as curved.
				float lift = mesh == to && (i == 1 || i == 2) ? 0.3f : 0f;
				mesh.keyPoints.Add(new Vector3(xs[i], (i == 0 || i == 3 ? 1.8f : 2.1f) + lift, 0f));
				mesh.curvePoints.Add(new Vector3(xs[i], 2f, 0f));
				mesh.isCurve.Add(i == 1);
			}
		}
		terrain.cycleTerrain = new[] { from, to };
		// A single cycle time of 5 for the pair of outlines.
		terrain.cycleTimes = new[] { 5f };
		terrain.isPlanetTerrain = true;
		terrain.planetOrigin = planetOrigin;
		terrain.transformCurve = Build.Curve(0f, 0f, 1f, 1f);
		terrain.noiseCurve = Build.Const(0.02f);
		return terrain;
	}

	static void BuildMainGUI(Camera cam)
	{
		RectTransform canvas = Build.Canvas("MainGUI");
		Transform c = canvas;
		canvas.gameObject.AddComponent<AudioSource>().clip = Build.Clip("title", 10f);
		MainGUI gui = canvas.gameObject.AddComponent<MainGUI>();
		// The first camera start sits above the planet at y 6 with scale 4; the game-finished one
		// sits at y 10 with scale 6.
		gui.camStart = Build.Obj("CameraStart", null, 0f, 6f).AddComponent<CameraStart>();
		gui.camStart.transform.localScale = Vector3.one * 4f;
		gui.camStartGameFinished = Build.Obj("CameraStartGameFinished", null, 0f, 10f).AddComponent<CameraStart_GameFinished>();
		gui.camStartGameFinished.transform.localScale = Vector3.one * 6f;
		gui.planetCircle = Build.Sprite("PlanetCircle", null, 0f, -2f, 5f, 5f).gameObject;
		gui.screenFadeGroup = Build.Group("MenuScreenFadeGroup", c, false);
		gui.loadingScreenGroup = Build.Group("MenuLoadingGroup", c, false);

		// Only the main and title groups start visible; the chapter, settings, credits and
		// reset-confirmation groups start hidden.
		gui.mainGroup = Build.Group("MainGroup", c, true);
		Transform main = gui.mainGroup.transform;
		gui.titleGroup = Build.Group("TitleGroup", main, true, 300f);
		gui.titleImage = Build.Image("TitleImage", gui.titleGroup.transform);
		gui.titleWhiteSprite = Build.Blank;
		gui.chapterGroup = Build.Group("ChapterGroup", main, false, -400f);
		gui.chapterText = Build.Label("ChapterText", gui.chapterGroup.transform);
		gui.versionText = Build.Label("VersionText", main, "", null, -500f);
		gui.settingsButton = Build.Button("SettingsButton", main, gui.SettingsMenu, 300f, 450f);

		gui.settingsGroup = Build.Group("SettingsGroup", c, false);
		Transform settings = gui.settingsGroup.transform;
		gui.settingsCloseButton = Build.Button("SettingsCloseButton", settings, gui.CloseSettingsMenu, 300f, 450f);
		gui.settingsMusicButton = Build.Button("MusicButton", settings, gui.ToggleMusic, -100f, 200f, "music");
		gui.settingsSFXButton = Build.Button("SoundButton", settings, gui.ToggleSFX, 100f, 200f, "sound");
		gui.googlePlayButton = Build.Button("GooglePlayButton", settings, gui.GooglePlayConnect, 0f, 50f);
		gui.googlePlayButton.gameObject.AddComponent<Text>();
		gui.googlePlayAchievementsButton = Build.Button("AchievementsButton", settings, gui.GooglePlayAchievements, 150f, 50f, "achievements");
		gui.windowsCloudSaveButton = Build.Button("WindowsButton", settings, gui.WindowsConnect, 0f, -50f);
		Build.Button("CreditsButton", settings, gui.CreditsMenu, 0f, -150f, "credits");
		Build.Button("UnlockAllButton", settings, gui.ToggleUnlock, -150f, -450f);
		Build.Button("BlueStarsButton", settings, gui.BlueStarsCheat, 150f, -450f);
		// The reset button's group starts visible and the confirmation group hidden, both at y
		// -250, so one takes the other's place.
		gui.resetProgressButtonGroup = Build.Group("ResetProgressButtonGroup", settings, true, -250f);
		Build.Button("ResetProgressButton", gui.resetProgressButtonGroup.transform, gui.ResetProgressMenu, 0f, 0f, "resetProgress");
		gui.resetProgressGroup = Build.Group("ResetProgressGroup", settings, false, -250f);
		Build.Label("ResetProgressQuestion", gui.resetProgressGroup.transform, "", "resetProgressConfirm", 60f);
		Build.Button("ResetConfirmButton", gui.resetProgressGroup.transform, gui.ResetProgress, -100f, 0f, "yes");
		Build.Button("ResetCancelButton", gui.resetProgressGroup.transform, gui.CancelResetProgress, 100f, 0f, "no");
		gui.musicOnSprite = Named("musicOn");
		gui.musicOffSprite = Named("musicOff");
		gui.sfxOnSprite = Named("soundOn");
		gui.sfxOffSprite = Named("soundOff");

		gui.creditsGroup = Build.Group("CreditsGroup", c, false);
		Transform credits = gui.creditsGroup.transform;
		Build.Label("CreditsText", credits, "", "creditsText", 200f);
		Build.Button("CreditsCloseButton", credits, gui.CloseCreditsMenu, 300f, 450f);
		Build.Button("TwitterButton1", credits, gui.TwitterJalmera, -150f, 0f);
		Build.Button("TwitterButton2", credits, gui.TwitterIxvatec, 0f, 0f);
		Build.Button("TwitterButton3", credits, gui.TwitterPrinomex, 150f, 0f);
		Build.Button("AdditionalCreditsButton", credits, gui.OpenAdditionalCredits, -100f, -150f);
		Build.Button("StudioButton", credits, gui.OpenQuaratec, 100f, -150f);
	}

	static Sprite Named(string name)
	{
		// Each call makes a new texture named after the argument, so two calls never return the
		// same sprite, even with equal names.
		return Sprite.Create(new Texture2D(100, 100) { name = name }, new UnityEngine.Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f));
	}

	//--------------------
	// Levels
	//--------------------
	static void BuildLevel(string name)
	{
		// The LevelScene collects the zone, LevelState and GUI as they are built, so the level's
		// element builder can change them.
		LevelScene scene = new LevelScene();
		BuildMusic();
		BuildPlayer();
		// The ground zone is 6 units wide at (0, -3).
		scene.zone = BuildZone("Zone", 0f, -3f, 6f);
		Build.Sprite("Background", null, 0f, 0f, 20f, 20f, new Color(0.85f, 0.85f, 0.85f));
		scene.levelState = BuildLevelState(name == "Intro" ? 3 : 10);
		BuildCamera(0f, CameraController.GetDefaultSize());
		scene.gui = BuildGameGUI();
		Build.Button("SkipCutsceneButton", scene.gui.transform, scene.gui.TrySkip, 0f, -500f);
		// The debug score button exists only when GameState.DEBUG_MODE is on.
		if (GameState.DEBUG_MODE) Build.Button("DebugScoreButton", scene.gui.transform, scene.gui.ToggleDebugScore, -300f, -500f);
		global::Elements.TransitionPiece("Hill", 3.5f, -2f, 1.5f);
		Action<LevelScene> element;
		// The element builder runs last so it can move or change any shared object; a name with no
		// entry adds nothing more.
		if (Elements.TryGetValue(name, out element)) element(scene);
	}

	static void BuildPlayer()
	{
		GameObject go = Build.Obj("Player");
		go.AddComponent<AudioSource>();
		Player player = go.AddComponent<Player>();
		player.seedPrefab = P.seed;
		player.treePrefab = P.tree;
		player.swipes = new PlayerSwipe[2];
		for (int i = 0; i < player.swipes.Length; i++)
		{
			// Two swipes, each a child at local z -2 with a trail that starts out not emitting.
			GameObject s = Build.Obj("Swipe" + i, go.transform, 0f, 0f, -2f);
			SmoothTrail trail = s.AddComponent<SmoothTrail>();
			trail.Emit = false;
			PlayerSwipe swipe = s.AddComponent<PlayerSwipe>();
			swipe.trail = trail;
			swipe.pruneClips = Build.Clips("prune", 3);
			swipe.swipeBlowClip = Build.Clip("swipeBlow");
			swipe.swipeRockClip = Build.Clip("swipeRock");
			player.swipes[i] = swipe;
		}
	}

	/// <summary>A zone of soil: its collider is the planting area, its top edge the surface.</summary>
	public static Zone BuildZone(string name, float x, float y, float width, bool ground = true)
	{
		GameObject go = Build.Obj(name, null, x, y);
		// Stretching the root along x stretches every child too. In a 6-unit zone, the dormant
		// seed's 0.05 x scale becomes 0.3 units, and the default one-unit box collider spans the
		// zone's full width.
		go.transform.localScale = new Vector3(width, 1f, 1f);
		go.AddComponent<AudioSource>().clip = Build.Clip("zoneWake");
		Zone zone = go.AddComponent<Zone>();
		zone.col = go.AddComponent<BoxCollider2D>();
		zone.isGround = ground;
		zone.topFade = Build.Sprite("TopFade", go.transform, 0f, 0f, 1f, 1f, new Color(0.4f, 0.3f, 0.2f, 0.6f));
		zone.bottomFade = Build.Sprite("BottomFade", go.transform, 0f, -1f, 1f, 1f, new Color(0.3f, 0.2f, 0.1f, 0.6f));
		// The dormant seed starts inactive; Zones01 switches it on for its dormant zone.
		zone.seed = Build.Sprite("DormantSeed", go.transform, 0f, 0.3f, 0.05f, 0.2f);
		zone.seed.gameObject.SetActive(false);
		zone.dormantEffect = Build.Particles("DormantEffect", go.transform);
		zone.dormantEffect.gameObject.SetActive(false);
		zone.dormantColor = zone.dormantBottomColor = new Color(0.5f, 0.5f, 0.5f, 0.4f);
		zone.seedPrefab = P.seed;
		// The camera checkpoint is 3 units above the zone's origin, since the y scale stays 1.
		zone.cameraCheckpoint = Build.Obj("CameraCheckpoint", go.transform, 0f, 3f).transform;
		return zone;
	}
}

/// <summary>The objects of a level scene that element builders add to.</summary>
public class LevelScene
{
	/// <summary>
	/// BuildLevel fills these before the element builder runs, and the element builders read and
	/// modify them.
	/// </summary>
	public Zone zone;
	public LevelState levelState;
	public GameGUI gui;
}
