/*
 * Sets up the current level's scene and drives its lifecycle from intro to the switch to the next
 * level. It also holds the per-level tuning fields that other code reads through the static
 * Instance. Awake builds the zone list, ground, background tint, noise overlay, wind and star
 * score. Start plays the intro, which blocks planting for part of its length. While a level is
 * playing, FixedUpdate calls CheckWinLose each physics step: a win runs WinLevel_Internal, and a
 * loss sets lostLevel and the replant prompt, which PlantedTree clears on the next replant.
 * FinishWinLevel or SkipLevel then starts an outro coroutine that ends in GameState.NextLevel. The
 * win and replant paths share wonLevel, winTime, lostLevel and displayReplantTutorial.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelState : LittleMissBehaviour
{
	/// <summary>
	/// Seconds WinLevel_Internal waits after a win before it hides the score markers, plays the win
	/// audio and shows the win GUI.
	/// </summary>
	public const float		WIN_HOLD_TIME = 0.3f;
	/// <summary>
	/// LevelIntro passes this to ScaleDown and gives planting back after half of it: 1.5 * (0.05 +
	/// 0.45) = 0.75 s.
	/// </summary>
	public const float		LEVEL_INTRO_TIME = 1.5f;
	/// <summary>
	/// Shared length for the outro scale-up, the noise and audio fades, the wind fade and the last
	/// wait before NextLevel.
	/// </summary>
	public const float		LEVEL_OUTRO_TIME = 1.25f;


	// AUDIO
	public AudioClip[]		audioWinClips;


	// OVERRIDES
	public int				goalFruitScore = -1;
	/// <summary>
	/// DebugRandomSeed adds to this value and shows the result on screen.
	/// </summary>
	public int				randomSeedOverride = -1;
	public TreeParms		treeParmsOverride;
	public float			growthRateFactor = 1.0f;
	public float			infectTimeFactor = 1.0f;
	/// <summary>
	/// Any nonzero vector turns wind on in Init. Only the x component sets leaf speed, emission
	/// rate and leaf volume.
	/// </summary>
	public Vector2			wind;
	public ParticleSystem	leaves;
	public GameObject		groundPrefab;
	public GameObject		undergroundPrefab;
	public GameObject		noisePrefab;
	public AudioClip		introClip;
	public AudioClip		outroClip;


	// TUTORIAL
	[Header("TUTORIAL")]
	public bool				isTutorialPlant;
	public float			tutorialPlantDelay = 6.5f;
	/// <summary>
	/// Delay handed to GameGUI.TutorialPlant when CheckWinLose shows the replant prompt after a
	/// loss.
	/// </summary>
	public float			replantTutorialDelay = 3.0f;
	public bool				isTutorialPrune;
	public float			tutorialPruneDelay = 5.0f;
	public float			tutorialPlantXOffset;
	public bool				allowTutorialZoom;
	public bool				forceTutorialZoom;
	public bool				canSkip = true;
	public bool				autoTutorialPruneOnRightBranch;
	public float			autoTutorialPruneXOffset = -0.2f;
	public bool				isTutorialTreenglish;
	[Header("TREENGLISH")]
	public bool				allowTreenglish = true;
	/// <summary>
	/// A value of exactly 1 means GetTreenglishFactor uses the per-chapter factor.
	/// </summary>
	public float			treenglishFactor = 1.0f;
	public ParticleSystem	treenglishTutorialEffect;
	public SpriteRenderer	treenglishTutorialGestureIcon;


	// PHONE
	[Header("PHONE")]
	public bool				allowAspectRatioResizePreview = true;
	public bool				allowAspectRatioResizePermanent;


	// CUTSCENE / PROMO
	[Header("CUTSCENE / PROMO")]
	public bool				isTrailer;
	public bool				isCutscene;
	public bool				isCutsceneSkippable;
	public bool				isTeaser;
	public bool				autoReleasePetals;


	// MISC
	[Header("MISC")]
	public bool				skipGround;
	public Obstacle			groundObstaclePrefab;
	public bool				shouldColorBackground = true;
	public bool				showZones = true;
	public bool				allowManualPanZoom = true;
	public bool				allowSmartCam = true;
	public float			badNodePulseRate = 1.0f;
	/// <summary>
	/// A negative value keeps LevelOutro's chapter default hold. Zero or more replaces it.
	/// </summary>
	public float			outroHoldTimeOverride = -1.0f;
	public AudioClip[]		fruitClips;
	public AudioClip[]		fruitBonusClips;
	public AudioClip[]		fruitSecretClips;
	public AudioClip		fruitBlowClip;
	public StarsScore		starsScorePrefab;
	public Color			noiseWinColor;
	public Color			noiseWinColorPhone;
	/// <summary>
	/// When set, LevelOutro returns at once, so it never reaches NextLevel.
	/// </summary>
	public bool				customLevelOutro;
	public bool				darkColorTreenglishEffect;
	public Color			finishedGameBackgroundColor;

	/// <summary>
	/// Set by CheckWinLose on a loss and cleared on replant. While it is set,
	/// ShouldDisplayReplantTutorial returns false, so a loss is handled once.
	/// </summary>
	[HideInInspector]
	public bool				displayReplantTutorial;
	[HideInInspector]
	public bool				canPlant = true;
	/// <summary>
	/// Init sets this false, and only SpawnGround sets it true again.
	/// </summary>
	[HideInInspector]
	public bool				isGround = true;
	/// <summary>
	/// When false, ShouldDisplayReplantTutorial never reports a loss.
	/// </summary>
	[HideInInspector]
	public bool				canLoseLevel = true;

	/// <summary>
	/// Set at the start of WinLevel_Internal so later win checks skip. Only ResetWinLevel clears it
	/// after a win.
	/// </summary>
	bool					wonLevel;
	/// <summary>
	/// Set by SkipLevel and FinishWinLevel_Internal. This class clears it only in Init.
	/// </summary>
	bool					finishingLevel;
	[HideInInspector]
	public bool				lostLevel;

	[HideInInspector]
	public List<Zone>		zones;
	[HideInInspector]
	public CameraController	camController;
	/// <summary>
	/// IsUnderground compares heights with this value. SpawnGround sets it to a ground zone's
	/// bottom edge; with skipGround, Init sets it to the lowest zone edge.
	/// </summary>
	[HideInInspector]
	public float			groundPosY;
	[HideInInspector]
	public int				numBranchesPrunedFromRocks;

	SpriteRenderer			bgSprite;
	SpriteRenderer			noiseSprite;
	/// <summary>
	/// Time.time of the win, or 0. A replant undoes a win only once 1.5 s have passed since this
	/// moment.
	/// </summary>
	float					winTime;



	//--------------------
	// Singleton
	//--------------------
	public static LevelState	Instance { get; private set; }
	/// <summary>
	/// A second instance destroys only this component, not its GameObject, and returns before Init.
	/// This leaves the first Instance in place.
	/// </summary>
	void Awake()
	{
		if (Instance != null && Instance != this) { Destroy(this); return; }
		Instance = this;
		Init();
	}
	[HideInInspector]
	public Sun					sun;
	/// <summary>
	/// Captured after the chapter tint is applied. FixedUpdate lerps away from it.
	/// </summary>
	Color						defaultBackgroundColor;
	[HideInInspector]
	public Zone					activeZoneCheckpoint;
	[HideInInspector]
	public List<WindVolume>		windVolumes;
	[HideInInspector]
	public StarsScore			starsScore; 
	[HideInInspector]
	public float				timeOfLastPlant;
	/// <summary>
	/// Noise color after the scene-specific alpha is set. The outro, ResetWinLevel and
	/// FadeOutNoiseToDefault fade back to it.
	/// </summary>
	Color						defaultNoiseColor;
	[HideInInspector]
	public bool					postCivTouchedFirstStar;
	/// <summary>
	/// Saved by FadeOutNoiseToDefault so that FadeInNoise can return to it.
	/// </summary>
	Color						currNoiseColor;
	[HideInInspector]
	public int					numPlantsThisLevel;

	//--------------------
	// Methods
	//--------------------
	void Init()
	{
		// Resets the win and lose state first, so the checks made later in this level start clean.
		displayReplantTutorial = false;
		wonLevel = lostLevel = finishingLevel = false;
		ResetWinTime();
		// Runs before the noise overlay exists, so only its background part takes effect here.
		SetupCamController();

		zones = new List<Zone>(10);
		// Stays false unless a ground zone spawns ground in the loop below.
		isGround = false;
		float _groundPos = 0;
		// Each zone flagged as ground spawns a full ground set unless skipGround is on.
		Zone[] zs = (Zone[])FindObjectsOfType(typeof(Zone));
		foreach (Zone z in zs)
		{
			zones.Add(z);
			if (z.isGround && !skipGround) SpawnGround(z);	
			// The search starts at 0, so only edges below 0 count. Edges at -3 and -8 give -8;
			// edges that are all positive give 0.
			if (z.bottomEdge < _groundPos) _groundPos = z.bottomEdge;
		}

		if (skipGround) groundPosY = _groundPos;

		// Background stuff
		bgSprite = GameObject.Find("Background").GetComponent<SpriteRenderer>();

		// The tint applies only to real levels. Chapter 2 gets grey (200,200,200). Chapter 3, and
		// chapter 4 except its last level, get (232,239,244).
		if (!GameState.Instance.IsLevelMainMenu() && GameState.Instance.levelIndex != -1)
		{
			if (GameState.Instance.chapterIndex == 2) bgSprite.color = new Color(200.0f / 255.0f, 200.0f / 255.0f, 200.0f / 255.0f);
			else if (GameState.Instance.chapterIndex == 3 || (GameState.Instance.chapterIndex == 4 && !GameState.Instance.IsLastLevel())) bgSprite.color = new Color(232.0f / 255.0f, 239.0f / 255.0f, 244 / 255.0f);
		}

		defaultBackgroundColor = bgSprite.color;
		activeZoneCheckpoint = null;

		// Noise stuff
		GameObject noise = Instantiate(noisePrefab, Vector3.zero, Quaternion.identity) as GameObject;
		// The overlay is centered on the camera and parented to it so it follows the view.
		noise.name = Util.RemoveCloneSuffix(noise.name);
		noiseSprite = noise.GetComponent<SpriteRenderer>();
		noise.transform.position = new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y, 0.0f);
		noise.transform.parent = Camera.main.transform;
		Vector3 ns = noise.transform.localScale;
		ns.x *= 0.75f;
		noise.transform.localScale = ns;
		// Alpha depends on the scene: 0.4 in the main menu, 0.25 in the "Thanks" scene and 0.5
		// while playing. Any other case keeps the prefab's alpha.
		if (GameState.Instance.IsLevelMainMenu() == true) noiseSprite.color = Util.SetAlpha(noiseSprite.color, 0.4f);
		else if (Application.loadedLevelName == "Thanks") noiseSprite.color = Util.SetAlpha(noiseSprite.color, 0.25f);
		else if (GameState.Instance.IsPlayingLevel()) noiseSprite.color = Util.SetAlpha(noiseSprite.color, 0.5f);

		defaultNoiseColor = currNoiseColor = noiseSprite.color;
		// This sets the noise scale outright, in place of the 0.75 x scaling applied just above.
		UpdateBackgroundSize();

		// Wind stuff
		if (IsWind()) 
		{
			// When wind volumes exist, RunWind leaves the leaves object inactive and FadeOutWind
			// fades the volumes instead.
			windVolumes.AddRange(FindObjectsOfType<WindVolume>());
			StartCoroutine(RunWind());
		}

		// Cutscene stuff
		if (isCutscene) GameState.skipIntroTransition = true;

		// ---------
		// Instrument stuff
		if (Music.Instance != null) Music.Instance.DuckOut(1.0f);
		// A star score exists only when playing with a positive goal. One already in the scene is
		// reused; otherwise one is spawned at y 8.5.
		if (GameState.Instance.IsPlayingLevel() && goalFruitScore > 0)
		{
			starsScore = FindObjectOfType<StarsScore>();
			if (starsScore == null) starsScore = starsScorePrefab.Spawn(Vector3.up * 8.5f) as StarsScore;
		}
	}


	//--------------------
	void Start()
	{
		// The intro runs unless a prior transition asked to skip it. The first level always gets
		// it.
		if (GameState.skipIntroTransition == false || GameState.Instance.IsFirstLevel()) 
		{
			StartCoroutine(LevelIntro());
		}
	}


	//--------------------
	public void SetupCamController()
	{
		// This method is public and can run again later. On later calls the noise overlay already
		// exists and is re-parented one unit in front of the camera.
		camController = Camera.main.GetComponent<CameraController>();
		if (noiseSprite != null) 
		{
			noiseSprite.transform.parent = camController.transform;
			noiseSprite.transform.position = camController.transform.position + Vector3.forward;
		}

		bgSprite = GameObject.Find("Background").GetComponent<SpriteRenderer>();
		bgSprite.transform.position = new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y, 0.0f);
		bgSprite.transform.parent = Camera.main.transform;
	}

	public SpriteRenderer GetBackground() { return bgSprite; }


	//--------------------
	void SpawnGround(Zone zone)
	{
		// Builds a row of ground tiles around x = 0, an underground strip beneath them and a wide
		// ground obstacle.
		isGround = true;
		groundPosY = zone.bottomEdge;
		Vector2 pos;
		pos.x = 0;
		pos.y = groundPosY + 0.325f; // Magic number that fixes ground spawning too high right now
		GameObject mainGround = Instantiate(groundPrefab, pos, Quaternion.identity) as GameObject;
		mainGround.name = Util.RemoveCloneSuffix(mainGround.name);
		// Shifting down by the half-height puts the tile's top near pos rather than its center.
		mainGround.transform.position -= Vector3.up * mainGround.GetComponent<Renderer>().bounds.extents.y;
		// The strip starts at the tile's bottom edge. After its 50x x stretch, its own half-height
		// moves it down so its top meets that edge.
		GameObject ground = Instantiate(undergroundPrefab, mainGround.transform.position - Vector3.up * mainGround.GetComponent<Renderer>().bounds.extents.y, Quaternion.identity) as GameObject;

		Util.SetScaleX(ground.transform, 50.0f);
		Util.SetY(ground.transform, ground.transform.position.y - ground.GetComponent<Renderer>().bounds.extents.y);
		ground.transform.parent = mainGround.transform;

		// Adds three more tiles on each side, spaced one full tile width apart. A width of 20 puts
		// tile centers from -60 to 60, seven tiles in all. These copies are not parented.
		float sizeX = mainGround.GetComponent<Renderer>().bounds.extents.x * 2.0f;
		Vector3 leftGround = mainGround.transform.position;
		Vector3 groundScale = mainGround.transform.localScale;
		pos = leftGround;
		for (int i = 1; i < 4; i++)
		{
			pos = leftGround + Vector3.right * sizeX * i;
			mainGround = Instantiate(groundPrefab, pos, Quaternion.identity) as GameObject;
			mainGround.name = Util.RemoveCloneSuffix(mainGround.name);
			mainGround.transform.localScale = groundScale;
		}
		pos = leftGround;
		for (int i = 1; i < 4; i++)
		{
			pos = leftGround - Vector3.right * sizeX * i;
			mainGround = Instantiate(groundPrefab, pos, Quaternion.identity) as GameObject;
			mainGround.name = Util.RemoveCloneSuffix(mainGround.name);
			mainGround.transform.localScale = groundScale;
		}

		// The obstacle sits one unit below groundPosY and is stretched 50x wide. It is flagged as
		// ground after its bounds are set up.
		Obstacle obstacle = Instantiate(groundObstaclePrefab) as Obstacle;
		Vector3 obstaclePosition = new Vector3(0, groundPosY, 0);
		obstaclePosition.y -= 1;
		obstacle.transform.position = obstaclePosition;
		Util.SetScaleX(obstacle.transform, 50f);
		obstacle.SetupBounds();
		obstacle.isGround = true;
	}


	//--------------------
	public void SetSun(Sun _sun)
	{
		sun = _sun;
	}


	//--------------------
	void FixedUpdate()
	{
		// Runs on the physics step, so the win or lose state is re-evaluated every FixedUpdate
		// while playing.
		if (GameState.Instance.IsPlayingLevel()) CheckWinLose();

		// Background color
		if (GameState.Instance.IsPlayingLevel() && starsScore != null && shouldColorBackground)
		{
			// The background darkens as the horizon ratio grows. The last level heads toward
			// (35,41,49), other levels toward grey 102, and the first level keeps its color.
			// Color.Lerp clamps the ratio to 0..1.
			if (GameState.Instance.IsLastLevel()) bgSprite.color = Color.Lerp(defaultBackgroundColor, new Color(35.0f / 255.0f, 41.0f / 255.0f, 49.0f / 255.0f), starsScore.GetHorizonRatio());
			else if (GameState.Instance.IsFirstLevel() == false) bgSprite.color = Color.Lerp(defaultBackgroundColor, new Color(102.0f / 255.0f, 102.0f / 255.0f, 102.0f / 255.0f), starsScore.GetHorizonRatio());
		}
	}


	//--------------------
	public void UpdateBackgroundSize()
	{
		// A size ratio of 1 on each axis gives a scale of x 0.513 and y 0.684. The background and
		// noise always share one scale.
		Vector3 bgs = 0.684f * CameraController.GetSizeRatio();
		bgs.x *= 0.75f;
		if (bgSprite != null) bgSprite.transform.localScale = bgs;
		if (noiseSprite != null) noiseSprite.transform.localScale = bgs;
	}

	//--------------------
	IEnumerator LevelIntro()
	{
		// Planting stays blocked while the level scales down.
		canPlant = false;
		yield return new WaitForEndOfFrame();

		float time = LEVEL_INTRO_TIME;

		foreach (LevelTransitionScale node in GameState.Instance.levelTransitionScaleNodes)
		{
			node.ScaleDown(time);
		}

		// The intro clip starts after 5% of the intro, which is 0.075 s. It is skipped in the main
		// menu and quieter during gameplay.
		yield return new WaitForSeconds(time * 0.05f);
		if (introClip != null)
		{
			float volume = GameState.Instance.IsPlayingLevel() ? 0.33f : 0.8f;
			if (!GameState.Instance.IsLevelMainMenu()) audio.PlayOneShot(introClip, volume);
		}

		// Planting returns at the intro's halfway mark while the scale-down is still running.
		yield return new WaitForSeconds(time * 0.45f);
		canPlant = true;
	}


	//--------------------
	public IEnumerator IntroLevelOutro()
	{
		// Waits an extra 3 s when there is more than one fruit, then fades the camera over 3 s.
		if (GameState.Instance.fruit.Count > 1)
		{
			yield return new WaitForSeconds(3.0f);
		}
		
		CameraController.FadeOutCamera(3.0f);		
		yield return new WaitForSeconds(3.0f);
		// The pref defaults to 1. If the player is not signed in, the dialog is shown and the
		// coroutine ends without advancing.
		if (GameState.Instance.GooglePlay_IsConnected() == false && PlayerPrefs.GetInt("googlePlay_shouldSignIn", 1) == 1) //prompt google play connection at the end of the intro level
		{			
			GameGUI.Instance.GooglePlay_SignInDialog();			
			yield break;
		}
		GameState.Instance.NextLevel(false, false, !GameState.DEMO_MODE);
	}

	//--------------------
	public IEnumerator LevelOutro(bool exitToMenu = false)
	{
		if (customLevelOutro) yield break;

		float time = LEVEL_OUTRO_TIME;
		// Chapters 0 to 2 hold for 1.5 s. Later chapters hold for 2 s. Any outroHoldTimeOverride
		// of 0 or more replaces both.
		float defaultHoldTime = GameState.Instance.chapterIndex < 3 ? 1.5f : 2.0f;
		float holdTime = outroHoldTimeOverride >= 0.0f ? outroHoldTimeOverride : defaultHoldTime;
		yield return new WaitForSeconds(holdTime);

		// The sound, noise fade, scale-up and wind fade all run over LEVEL_OUTRO_TIME. A chapter 1
		// outro totals 1.5 + 1.25 = 2.75 s before NextLevel.
		StartCoroutine(OutroSound());
		GameState.Instance.ColorTo(noiseSprite.gameObject, defaultNoiseColor, time);
		
		foreach (LevelTransitionScale node in GameState.Instance.levelTransitionScaleNodes)
		{
			node.ScaleUp(time);
		}

		if (IsWind()) FadeOutWind();

		yield return new WaitForSeconds(time);

		GameState.Instance.NextLevel(false, false, exitToMenu);
	}

	//--------------------
	public void MainMenuOutro()
	{
		// Fades the menu and sound only; unlike the level outros, it does not call NextLevel.
		MainGUI.Instance.FadeOut();
		StartCoroutine(OutroSound());
	}

	//--------------------
	IEnumerator OutroSound()
	{
		// Fades this object's audio to silence over the outro length. The outro clip plays at 0.4
		// while playing a level and at 1.0 otherwise.
		iTween.AudioTo(gameObject, iTween.Hash("volume", 0.0f, "easetype", iTween.EaseType.easeInQuad, "time", LEVEL_OUTRO_TIME));
		if (outroClip != null)
		{
			float volume = 1.0f;
			if (GameState.Instance.IsPlayingLevel()) volume = 0.4f;
			audio.PlayOneShot(outroClip, volume);
		}

		yield break;
	}


	//--------------------
	void ZoomIn(float val)
	{
		Camera.main.orthographicSize = val;
	}


	//--------------------
	public void PlantedTree(Player p)
	{
		// The first plant only marks the player. A later plant counts as a replant: levels with
		// fewer than two zones rewind fully, while others only clear the lose and win state. Nav
		// buttons hide on every plant, and CheckWinLose shows them again on a loss.
		GameGUI.Instance.ToggleNavButtons(false);
		if (p.plantedTree == true || p.replantedTree)
		{
			p.replantedTree = true;
			if (zones.Count < 2)
			{
				MagicRestart();
			}
			else
			{
				// A win is only undone once 1.5 s have passed since winning. A replant right at
				// the win moment keeps the win.
				if (wonLevel && Time.time > winTime + 1.5f) ResetWinLevel();
				ResetWinTime();
				GameState.Instance.UpdateRetries();
				displayReplantTutorial = false;
				lostLevel = false;
			}
		}

		p.plantedTree = true;
		// Records when and how often the player planted in this level.
		timeOfLastPlant = Time.time;
		numPlantsThisLevel++;
		camController.ResetTimesUsedManualCam(0.33f);
	}


	//--------------------
	void MagicRestart()
	{
		// Uses the same 1.5 s rule as PlantedTree, then resets the player, movables, growth nodes,
		// triggers, gates and attract nodes.
		if (wonLevel && Time.time > winTime + 1.5f) ResetWinLevel();
		GameState.Instance.UpdateRetries();
		displayReplantTutorial = false;
		lostLevel = false;
		if (isTutorialPrune || GameState.DEMO_MODE) GameGUI.Instance.TutorialPruneEnd(true);
		numBranchesPrunedFromRocks = 0;

		GameState.Instance.player.MagicRestart();
		Moveable[] mvs = (Moveable[])FindObjectsOfType(typeof(Moveable));
		foreach (Moveable mv in mvs) mv.Rewind();
		foreach (GrowthNode growth in GameState.Instance.growthNodes) growth.Rewind();
		foreach (Trigger trigger in GameState.Instance.triggers) trigger.Reset();
		foreach (Gate gate in GameState.Instance.gates) gate.Rewind();
		foreach (AttractNode node in GameState.Instance.attractNodes) node.Reset();

		ResetWinTime();

		camController.StartSmartCam(false);

		// Cuts are cleared last, after the smart camera restarts.
		GameState.Instance.player.ClearCuts();
	}

	//--------------------
	public bool HasWonLevel()
	{
		return wonLevel;
	}


	//--------------------
	public void CheckWinLose()
	{
		// The order sets priority: a first win, then the secret goal, then a loss. The secret
		// branch is not gated by wonLevel, so it is reached on every call while the secret score
		// stays at 3 or more.
		if (!wonLevel && HasReachedScoreGoal())
		{
			WinLevel();
		}
		else if (GameState.Instance.HasSecret(GameState.Instance.levelIndex) && HasReachedScoreGoal(true))
		{
			if (GameState.Instance.HasFinishedGame())
			{
				GameState.showConstellation = true;
				GameState.Instance.FoundSecret();
				// WinLevel returns at once if the level is already won.
				WinLevel(true);
			}
			else
			{
				GameState.Instance.FoundSecret();
			}
		}
		else if (!wonLevel && ShouldDisplayReplantTutorial())
		{
			displayReplantTutorial = true;
			lostLevel = true;
			if (GameState.Instance.IsFirstLevel()) 
			{ 
				LeanTween.cancel(camController.gameObject); 
				Instance.allowSmartCam = true;
			}
			if (GameState.Instance.IsLastLevel()) 
			{
				postCivTouchedFirstStar = false;
			}
			GameGUI.Instance.ToggleNavButtons(true);

			// The list holds distinct level indices across levels. The prompt below shows while it
			// has four or fewer entries, so repeated losses on a listed level keep prompting.
			if (GameState.replantTutorialPromptLevels.IndexOf(GameState.Instance.levelIndex) == -1)
			{
				GameState.replantTutorialPromptLevels.Add(GameState.Instance.levelIndex);
			}

			// Treenglish tutorial levels always prompt, whatever the list's length.
			if (isTutorialTreenglish)
			{
				GameState.Instance.player.plantedTree = false;
				GameState.Instance.player.replantedTree = true;
				GameGUI.Instance.TutorialTreenglish(true);
			}
			else if (GameState.replantTutorialPromptLevels.Count <= 4) //don't prompt the replant after the 4th time lose the level (that's max prompt between the fisrt two levels )
			{
				GameState.Instance.player.plantedTree = false;
				GameState.Instance.player.replantedTree = true;
				GameGUI.Instance.TutorialPlant(replantTutorialDelay);
			}
		}
	}

	//--------------------
	private bool ShouldDisplayReplantTutorial()
	{
		// A loss needs the prompt not already shown, at least one zone, no seeds left and losing
		// allowed.
		if (displayReplantTutorial) return false;
		if (Instance.zones.Count == 0) return false;
		if (GameState.Instance.player.AvailableSeeds()) return false;
		if (!canLoseLevel) return false;
		// With a checkpoint tree, only that tree must have finished growing. Otherwise every tree
		// must have, and an empty tree list counts as finished.
		if (activeZoneCheckpoint != null && activeZoneCheckpoint.myTree != null) return activeZoneCheckpoint.myTree.finishedGrowing;
		for (int i = 0; i < GameState.Instance.trees.Count; i++)
		{
			if (!GameState.Instance.trees[i].finishedGrowing) return false;
		}
		return true;
	}


	//--------------------
	bool HasReachedScoreGoal(bool secret = false)
	{
		// The secret goal is a fixed 3. For the normal goal, a goalFruitScore of -1 can never be
		// met, and 0 is met at once.
		if (secret) return GameState.Instance.player.secretScore >= 3;
		return GameState.Instance.player.fruitScore >= goalFruitScore && goalFruitScore != -1;
	}

	//--------------------
	public float GetWinTime() { return winTime; }
	void ResetWinTime()
	{
		winTime = 0.0f;
	}

	//--------------------
	public void WinLevel(bool secretWin = false)
	{
		// Guards against starting a second win coroutine.
		if (wonLevel) return;
		StartCoroutine(WinLevel_Internal(secretWin));
	}

	//--------------------
	IEnumerator WinLevel_Internal(bool secretWin = false)
	{
		// Both are set before any wait, so win checks during the hold see the level as won.
		wonLevel = true;
		winTime = Time.time;

		foreach (Fruit fruit in GameState.Instance.fruit)
		{
			if (fruit != null && fruit.gameObject.activeInHierarchy) fruit.StartWin();
		}
		int treeCount = GameState.Instance.trees.Count;
		for (int i = 0; i < treeCount; i++)
		{
			Tree tree = GameState.Instance.trees[i];
			// The last tree reacts first. With 3 trees, the delays are 1.0, 0.5 and 0 s in list
			// order.
			float delay = (treeCount - i - 1) * 0.5f;
			tree.OnWin(delay);
		}

		// Secret wins skip saving level progress and the no-pruning achievement.
		if (!secretWin) 
		{
			GameState.Instance.UpdateLevelState();
			if (GameState.Instance.player.GetNumCuts() == 0) GameState.Instance.GooglePlay_UnlockAchievement_NoPruning();
		}

		camController.CamOutro();
		GameState.Instance.ColorTo(noiseSprite.gameObject, Util.IsPhone() ? noiseWinColorPhone : noiseWinColor, 0.75f);
		yield return new WaitForSeconds(WIN_HOLD_TIME);
		starsScore.ToggleMarkers(false, 2.0f);

		AudioWin();
		GameGUI.Instance.WinLevel(secretWin);
	}

	//--------------------
	void ResetWinLevel()
	{
		// Undoes a win's state, GUI, noise color and score markers. Callers clear winTime
		// themselves.
		wonLevel = false;
		GameGUI.Instance.ResetWinLevel();
		GameState.Instance.ColorTo(noiseSprite.gameObject, defaultNoiseColor, 1.0f);
		Instance.starsScore.ToggleMarkers(true, 2.0f);
	}


	//--------------------
	public void SkipLevel(bool exitToMenu = false)
	{
		// The GUI finishes at once, and progress is saved with UpdateLevelState(true). The fruit
		// finish step that FinishWinLevel runs is skipped.
		GameGUI.Instance.FinishLevel(0.0f);
		Music.Instance.infectStinger.FadeOut(1.0f);
		finishingLevel = true;
		GameState.Instance.UpdateLevelState(true);
		StartCoroutine(LevelOutro(exitToMenu));
	}


	//--------------------
	public void FinishWinLevel(float delay = 1.0f, bool exitToMenu = false)
	{
		StartCoroutine(FinishWinLevel_Internal(delay, exitToMenu));
	}


	//--------------------
	IEnumerator FinishWinLevel_Internal(float delay, bool exitToMenu)
	{
		// The first level ends through IntroLevelOutro, other levels through LevelOutro. The GUI
		// finish comes 1 s after the outro starts.
		foreach (Fruit fruit in GameState.Instance.fruit)
		{
			if (fruit != null && fruit.gameObject.activeInHierarchy) fruit.FinishWinLevel();
		}

		if (delay > 0.0f)
		{
			yield return new WaitForSeconds(delay);
		}

		Music.Instance.infectStinger.FadeOut(1.0f);
		finishingLevel = true;
		if (GameState.Instance.IsFirstLevel()) StartCoroutine(IntroLevelOutro());
		else StartCoroutine(LevelOutro(exitToMenu));
		yield return new WaitForSeconds(1.0f);
		GameGUI.Instance.FinishLevel(0.5f);
	}

	//--------------------
	void AudioWin()
	{
		audio.volume = 0.66f;
		
		// The integer Random.Range excludes its maximum, so any index in the array can be picked.
		// The array needs at least one clip.
		int idx = Random.Range(0, audioWinClips.Length);
		audio.PlayOneShot(audioWinClips[idx], 0.8f);

		Music.Instance.infectStinger.WinLevel();
		Music.Instance.DuckIn(1.0f, 0.4f);
	}

	//--------------------
	void ResetFruit()
	{
		// Iterates from the end, so entries removed from the list during the loop are not skipped.
		for (int i = GameState.Instance.fruit.Count-1; i >= 0; i--)
		{
			GameState.Instance.fruit[i].RecycleMe();
		}
	}

	//--------------------
	public bool IsFinishingLevel() { return finishingLevel; }
	public bool IsWind() { return wind != Vector2.zero; }
	public bool IsWindVolumes() { return windVolumes.Count > 0; }
	/// <summary>
	/// Wind x 10 gives 0.25 and x 75 gives 0.75; x 42.5 gives 0.5. Lerp clamps, so wind x below 10,
	/// negative included, gives 0.25.
	/// </summary>
	public float GetWindVolume() { return Mathf.Lerp(0.25f, 0.75f, (wind.x - 10.0f) / 65.0f); }

	//--------------------
	public float GetWindLeavesSpeed()
	{
		// Leaves move opposite to the sign of the wind. At x 50 the speed is -6.5; at x -50 it is
		// 6.5; at x 0 it is 3.
		if (wind.x > 0.0f) return -3.0f - (wind.x / 100.0f * 7.0f);
		return 3.0f + (-wind.x / 100.0f * 7.0f);
	}


	//--------------------
	public float GetWindEmissionRate()
	{
		// At |x| 50 the rate is 8.5. Values of 100 or more clamp to 16.
		return Mathf.Lerp(1.0f, 16.0f, Mathf.Abs(wind.x) / 100.0f);
	}


	//--------------------
	public IEnumerator RunWind()
	{
		// Without wind volumes, the leaves start at volume 0.1 and ease up to the wind volume over
		// 2 s. Positive wind moves the emitter to x = -16.
		AudioSource leavesAudio = leaves.GetComponent<AudioSource>();
		float defaultVolume = GetWindVolume();
		leavesAudio.volume = defaultVolume;
		if (!IsWindVolumes())
		{
			leaves.gameObject.SetActive(true);
			leaves.GetComponent<AudioSource>().volume = 0.1f;
			iTween.AudioTo(leaves.gameObject, iTween.Hash("volume", defaultVolume, "easetype", iTween.EaseType.easeInQuad, "time", 2.0f));
		}
		if (wind.x > 0) Util.SetX(leaves.transform, -16.0f);

		leaves.startSpeed = GetWindLeavesSpeed();
		leaves.emissionRate = GetWindEmissionRate();

		yield return new WaitForSeconds(0.5f);
		while (true)
		{
			// Check for wind
			Random.seed = Time.frameCount;
			// Each gust has 10% to 100% of the base wind and lasts 0.6 to 0.9 s. A 0.75 s gust
			// waits about 1.55 to 1.6 s before the next.
			Vector2 randomizedWind = wind * Random.Range(0.1f, 1.0f);
			float time = Random.Range(0.6f, 0.9f);
			for (int i = 0; i < GameState.Instance.trees.Count; i++)
			{
				Tree tree = GameState.Instance.trees[i];
				if (tree != null && tree.trunkBranch != null)
				{
					for (int j = 0; j < tree.GetTreeBranches().Length; j++)
					{
						TreeBranch branch = tree.GetTreeBranches()[j];
						// Stops at the first null entry in a tree's branch array.
						if (branch == null) break;
						if (branch.CanWind(windVolumes.Count > 0)) branch.Wind(randomizedWind, time);
					}
				}
			}

			for (int i = 0; i < GameState.Instance.grass.Count; i++)
			{
				if (GameState.Instance.grass[i] != null) GameState.Instance.grass[i].Wind();
			}

			yield return new WaitForSeconds (2.0f * time + Random.Range(0.05f, 0.1f));
		}
	}


	//--------------------
	public void FadeOutWind()
	{
		if (!IsWindVolumes())
		{
			iTween.AudioTo(leaves.gameObject, iTween.Hash("volume", 0.0f, "easetype", iTween.EaseType.linear, "time", LEVEL_OUTRO_TIME));
		}
		else
		{
			foreach (WindVolume windVolume in windVolumes)
			{
				windVolume.FadeOut(LEVEL_OUTRO_TIME);
			}
		}
	}


	//--------------------
	public Vector2 GetRadialWind(Vector3 radialWindPoint, Vector3 point)
	{
		// Crossing with forward gives the in-plane tangent around the center, with length equal to
		// the distance. An edge of (1,0,0) gives (0,-1,0), a clockwise push.
		Vector3 edge = point - radialWindPoint;
		Vector2 radialWind = Vector3.Cross(edge, Vector3.forward);
		return radialWind * Random.Range(0.1f, 1.0f);
	}


	//--------------------
	public bool IsUnderground(TreeBranch branch)
	{
		return IsUnderground(branch.containerTransform.position);
	}


	//--------------------
	public bool IsUnderground(Vector3 pos)
	{
		// Strictly below, so a height equal to groundPosY is not underground.
		return pos.y < groundPosY;
	}

	//--------------------
	public bool IsUnderground(float y)
	{
		return y < groundPosY;
	}


	//--------------------
	public float GetTransitionScaleUpSize(Vector2 pos, float scaleToUnitRatio)
	{
		// Returns a scale large enough to cover the camera view from pos, whatever its distance.
		// With orthographic size 5, no widescreen and pos 12 units from the camera: max(10, 17) =
		// 17, times 1.1 is 18.7, times the ratio. Distance uses x and y only.
		float orthographicSize = Camera.main.orthographicSize;
		float orthographicWidthSize = orthographicSize * CameraController.GetAspectRatio();
		float checkDist = GameState.Instance.IsWidescreen() ? orthographicWidthSize : orthographicSize;
		float finalOrthoSize = Mathf.Max(checkDist * 2.0f, Vector2.Distance(pos, Camera.main.transform.position) + checkDist);

		finalOrthoSize *= 1.1f; // add 10% just to make sure
		return scaleToUnitRatio * finalOrthoSize;
	}

	//--------------------
	public float GetTreenglishFactor()
	{
		// A factor above 1 is always used. A factor below 1 is used on the first level, and on
		// other levels until the level is completed or the game is finished; after that the
		// chapter value is used.
		if (treenglishFactor != 1.0f)
		{
			// for first level, dont check if you already solved the level, as you need to see it the first time you play
			if (!GameState.Instance.IsFirstLevel() && treenglishFactor < 1.0f) 
			{
				if (GameState.Instance.IsLevelCompleted(-1) || GameState.Instance.HasFinishedGame())
				{
					// chapter treenglish factor unchanged after solving the level
					return GameState.Instance.perChapterTreenglishFactor[GameState.Instance.chapterIndex];
				}
			}
			return treenglishFactor;
		}
		
		return GameState.Instance.perChapterTreenglishFactor[GameState.Instance.chapterIndex];
	}

	//--------------------
	public void StartCutscene()
	{
		// Marks the cutscene and fades the game GUI out.
		isCutscene = true;
		GameGUI.Instance.FadeOut(0.0f, -1.0f);
	}


	//--------------------
	public void StopCutscene()
	{
		isCutscene = false;
		GameGUI.Instance.FadeIn();
	}


	//--------------------
	public void FadeOutNoiseToDefault(float time = 0.5f)
	{
		// Saves the current color for FadeInNoise. A time of 0 snaps to the default without a
		// tween.
		currNoiseColor = noiseSprite.color;
		if (time == 0.0f) noiseSprite.color = defaultNoiseColor;
		else GameState.Instance.ColorTo(noiseSprite.gameObject, defaultNoiseColor, time);
	}

	//--------------------
	public void FadeInNoise(float time = 0.5f)
	{
		GameState.Instance.ColorTo(noiseSprite.gameObject, currNoiseColor, time);
	}


	//--------------------
	public void DebugRandomSeed(int amt)
	{
		randomSeedOverride += amt;
		GameGUI.Instance.ShowMessage("<color=white>Random seed " + randomSeedOverride + "</color>", 0.0f);
	}
}
