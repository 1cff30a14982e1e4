/*
 * Runs the in-game interface as a single instance: the HUD, the level-name banner, the pause and
 * camera menus, the win screen, the skip prompts, cutscene-skip confirmation, and a set of
 * tutorial hints for planting, pruning, dragging, treenglish and pinch-zoom. Start reads GameState
 * and LevelState to choose what to show, and NewLevel then starts the level banner and Tutorials.
 * Nearly every visual change goes through the FadeGroupIn, FadeGroupOut and FadeGroupTo coroutines
 * on CanvasGroups, which run on unscaled time so they keep working while the menus hold
 * Time.timeScale at 0. The menu flags isInMenu, cameraMode and isMenuTransitioning are shared
 * between the menu methods and the back-key handling in Update. Long-running hint coroutines are
 * kept in enumerator fields so later calls can stop them.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Analytics;

public class GameGUI : LittleMissBehaviour {

	/// <summary>
	/// Set by Awake. A later copy destroys its own GameObject, so Instance stays on the first one
	/// created.
	/// </summary>
	public static GameGUI Instance { get; private set; }

	private const float UI_FADE_TIME = 0.5f;
	/// <summary>
	/// Quick level navigation starts once a nav button is held longer than 0.5s. Steps then come
	/// every 0.3s and speed up to every 0.06s over the next 1.5s (see LevelNavHold_Internal).
	/// </summary>
	private const float QUICKNAV_HOLD_TIME = 0.5f;
	private const float QUICKNAV_LERP_TIME = 1.5f;
	private const float QUICKNAV_CYCLE_TIME_START = 0.3f;
	private const float QUICKNAV_CYCLE_TIME_END = 0.06f;
	/// <summary>
	/// Counted down in Update on unscaled time. This ignores repeated Escape or Menu key-ups within
	/// 0.5s, even while the pause menu has stopped time.
	/// </summary>
	private const float BACK_BTN_DEBOUNCE_TIME = 0.5f;
	private const float PINCH_ZOOM_TUT_FADE_TIME = 2f;

	
	void Awake() {
		// The return keeps the duplicate from overwriting Instance during the frame before Destroy
		// takes effect.
		if(Instance != null && Instance != this) {
			Destroy(this.gameObject);
			return;
		}
		Instance = this;
	}
	
	void OnLevelWasLoaded() {
		
	}
	
	// Use this for initialization
	void Start () {
		transform.position = Vector3.zero;
		
		disableHUD = false;
		// Demo builds hide the menu and camera entry points and show the demo logo group instead.
		if(GameState.DEMO_MODE) {
			menuButton.gameObject.SetActive(false);
			menuCameraButton.gameObject.SetActive(false);
			cameraButton.gameObject.SetActive(false);
			demoWinLogoGroup.gameObject.SetActive(true);
		}
		
		// On the main menu, Start returns here. The gesture icon, nav buttons, zones, skip prompt
		// and treenglish effect set up below are left unset in that case.
		if(GameState.Instance.IsLevelMainMenu()) {
			inGameGroup.gameObject.SetActive(false);
			return;
		} else {
			if(GameState.Instance.IsFirstLevel()) {
				menuButton.gameObject.SetActive(false);
			}
			
			// Cutscenes and trailers keep the HUD hidden but still fill in the level text. Because
			// NewLevel is skipped, Tutorials does not run for them.
			if(LevelState.Instance.isCutscene || LevelState.Instance.isTrailer) {
				ToggleHUD(false);
				SetLevelText();
			} else {
				NewLevel();
			}
		}
		
		// One gesture icon is created per scene. Both plant-tutorial coroutines reuse it, moving
		// the parent transform and animating the child sprite.
		gestureIconTransform = Instantiate(gestureIconPrefab) as Transform;
		gestureIcon = gestureIconTransform.GetComponentInChildren<SpriteRenderer>();
		gestureIcon.gameObject.SetActive(false);
		
		prevButton.gameObject.SetActive(false);
		nextButton.gameObject.SetActive(false);
		isNextButtonActive = isPrevButtonActive = false;

		// Zones start visible with a fade when the level asks for them. Otherwise they are hidden
		// immediately.
		if(LevelState.Instance.showZones) {
			ToggleZones(true, true);
		} else {
			ToggleZones(false, false);
		}

		if(GameState.Instance.ShouldShowSkip()) {
			SkipLevelPrompt();
		}

		treenglishEffect = Instantiate(treenglishEffectPrefab, Vector3.zero, Quaternion.Euler(270,0,0)) as ParticleSystem;
		if(LevelState.Instance.darkColorTreenglishEffect)
			treenglishEffect.startColor = new Color(0.5f, 0.5f, 0.5f);
		// GetComponentsInChildren also returns the root transform, so the root is skipped. The
		// first other transform becomes the wind-zone transform that UpdateTreenglishEffect
		// rotates.
		foreach(Transform t in treenglishEffect.GetComponentsInChildren<Transform>()) {
			if(t != treenglishEffect.transform) {
				treenglishWindZoneTransform = t;
				break;
			}
		}
		treenglishEffect.gameObject.SetActive(false);
	}

	public void ToggleZones(bool value, bool fade = false, float fadeTime = -1f) {
		foreach(Zone z in LevelState.Instance.zones) {
			z.Toggle(value, fade, fadeTime);
		}
	}
	private bool isScreenOrientationCurrentlyWidescreen;
	/// <summary>
	/// Repositions the menu buttons only when the widescreen state changes; the field records which
	/// layout was last applied. In widescreen the buttons sit at ±0.33 of the menu group's width (a
	/// width of 900 gives −297 and +297). Otherwise they sit at fixed ±100.
	/// </summary>
	void UpdateScreenOrientation() {
		if(!isScreenOrientationCurrentlyWidescreen && GameState.Instance.IsWidescreen()) {
			isScreenOrientationCurrentlyWidescreen = true;

			float w = menuGroup.GetComponent<RectTransform>().rect.width;
			Util.SetPosX(menuResumeButton.GetComponent<RectTransform>(), -0.33f*w);
			Util.SetPosX(menuExitButton.GetComponent<RectTransform>(), 0.33f*w);
			Util.SetPosX(camMenuResumeButton.GetComponent<RectTransform>(), 0.33f*w);
		} else if(isScreenOrientationCurrentlyWidescreen && !GameState.Instance.IsWidescreen()) {
			isScreenOrientationCurrentlyWidescreen = false;
			
			Util.SetPosX(menuResumeButton.GetComponent<RectTransform>(), -100);
			Util.SetPosX(menuExitButton.GetComponent<RectTransform>(), 100);
			Util.SetPosX(camMenuResumeButton.GetComponent<RectTransform>(), 100);
		}
	}

	/// <summary>
	/// The banner and HUD fade-in only run while a level is being played, but Tutorials runs in
	/// every case. When skipIntroTransition is set, the HUD becomes interactable at once instead of
	/// fading in over 2s.
	/// </summary>
	public void NewLevel()
	{
		if(GameState.Instance.IsPlayingLevel()) {
			levelText.gameObject.SetActive(true);
			displayLevelRoutine = DisplayLevelName();
			StartCoroutine(displayLevelRoutine);
			if(GameState.skipIntroTransition) {
				inGameGroup.interactable = true;
			} else {
				FadeIn();
			}
		}
		
		Tutorials();
	}
	
	/// <summary>
	/// Shows the level name for about 3s in total: a 0.25s fade-in, 0.75s of waiting, a 1s fade-out
	/// and a final 1s before the text is disabled. A negative levelIndex hides the text at once.
	/// Clearing displayLevelRoutine at each exit tells the nav-hold methods there is nothing left
	/// to stop.
	/// </summary>
	IEnumerator DisplayLevelName()
	{
		if(GameState.DEBUG_MODE) {
			GameState.Instance.DebugLevelNames();
		}
		if(GameState.Instance.levelIndex < 0) {
			levelText.enabled = false;
			displayLevelRoutine = null;
			yield break;
		}
		
		SetLevelText();
		
		FadeTextIn(levelText, 0.25f);
		yield return new WaitForSeconds(0.75f);
		FadeTextOut(levelText);
		yield return new WaitForSeconds(1f);
		levelText.enabled = false;

		displayLevelRoutine = null;
	}
	
	/// <summary>
	/// Sets the level text at once with no fade timing, so each quick-nav step shows the newly
	/// cycled level immediately.
	/// </summary>
	IEnumerator DisplayQuickLevelName()
	{
		SetLevelText();
		yield break;
	}

	/// <summary>
	/// Holds the running DisplayLevelName coroutine so that holding a nav button can stop its
	/// fade-out while the player cycles levels.
	/// </summary>
	private IEnumerator displayLevelRoutine;
	void SetLevelText() {
		levelText.enabled = true;
		// The same text goes to both the HUD banner and the pause-menu label.
		string text = GameState.Instance.GetLevelText(GameState.Instance.levelIndex);
		levelText.text = text;
		menuLevelText.text = text;
	}

	public void FadeIn() {
		FadeGroupIn(inGameGroup, 2f);
	}
	public void FadeOut(float delay = 0f, float timeOverride = -1f) {
		StartCoroutine(FadeOut_Internal(delay, timeOverride));
	}
	/// <summary>
	/// The plant-tutorial icon fades out over the same duration as the HUD.
	/// </summary>
	private IEnumerator FadeOut_Internal(float delay = 0f, float timeOverride = -1f)
	{
		if(delay > 0)
			yield return new WaitForSeconds(delay);
		// Without an override, the fade-out lasts 1.5s.
		float time = (timeOverride > 0) ? timeOverride : 1.5f;
		FadeGroupOut(inGameGroup, time);
		Instance.FadeOutPlantTutorial(time);
	}
	
	void Update()
	{
		if(backButtonDebounceTimer > 0)
			backButtonDebounceTimer -= Time.unscaledDeltaTime;
		
		// Back key rules: never on the main menu, during the debounce or during a menu transition.
		// On the first level it asks to quit. Otherwise it closes the camera menu, closes the
		// pause menu, or opens the pause menu, checked in that order.
		if(!GameState.Instance.IsLevelMainMenu() && backButtonDebounceTimer <= 0 && !isMenuTransitioning) {
			if(Input.GetKeyUp(KeyCode.Escape) || Input.GetKeyUp(KeyCode.Menu)) {
				backButtonDebounceTimer = BACK_BTN_DEBOUNCE_TIME;	
				if(GameState.Instance.IsFirstLevel()) {
					GameState.Instance.Android_ConfirmQuitGame();
				} else if(isInMenu && cameraMode) {
					CamMenu_Resume();
				} else if(isInMenu) {
					Menu_Resume();
				} else {
					Menu();
				}
			}
		}

		// Debug-only live score readout in the form fruit score / goal, refreshed every frame
		// while a level is played.
		if(GameState.DEBUG_MODE && GameState.debugScore && GameState.Instance.IsPlayingLevel()) {
			scoreDebugText.text = GameState.Instance.player.fruitScore + "/" + LevelState.Instance.goalFruitScore;
		}
	}
	
	/// <summary>
	/// Flipped by the parameterless ToggleHUD. True means the HUD is currently hidden by that
	/// toggle.
	/// </summary>
	private bool disableHUD = false;
	
	
	void LateUpdate() {
		// Orientation is checked once per frame after all Update calls.
		UpdateScreenOrientation();
	}
		
	
	private Transform gestureIconTransform;
	private SpriteRenderer gestureIcon;
	/// <summary>
	/// Pending HideMessage_Internal, stopped when a new message arrives so an older timer cannot
	/// hide it.
	/// </summary>
	private IEnumerator hideMessageEnumerator;
	private IEnumerator pruneEnumerator;
	private IEnumerator swipeEnumerator;
	private SpriteRenderer swipeIcon;

	/// <summary>
	/// Becomes true once quick navigation has taken at least one step. The commit coroutines then
	/// load the cycled levelIndex instead of moving one level.
	/// </summary>
	private bool levelNavHeld;
	private float levelNavHoldStartTime;

	/// <summary>
	/// True once SkipLevelPrompt has run. It turns the next button into a skip button and blocks
	/// hold-cycling forward.
	/// </summary>
	private bool showingSkip = false;
	private bool isNextButtonActive;
	private bool isPrevButtonActive;

	// Google Play
	public void GooglePlay_SignInDialog() {
		FadeGroupIn(signInScreenGroup, UI_FADE_TIME);
	}
	/// <summary>
	/// Both dialog answers fade the sign-in screen out, then continue through the same delayed
	/// callback.
	/// </summary>
	public void GooglePlay_SignIn() {
		PlayConfirmSound();
		FadeGroupOut(signInScreenGroup, UI_FADE_TIME);
		GameState.Instance.GooglePlay_SignIn(false);
		StartCoroutine(GooglePlay_SignInDialogCallBack_Internal());
	}
	public void GooglePlay_NotNow() {
		PlayConfirmSound();
		FadeGroupOut(signInScreenGroup, UI_FADE_TIME);
		GameState.Instance.GooglePlay_SignOut();
		StartCoroutine(GooglePlay_SignInDialogCallBack_Internal());
	}
	/// <summary>
	/// Marks justSignedInToIntro, then waits 1.25s so the dialog fade can finish before GameState
	/// moves on with NextLevel.
	/// </summary>
	private IEnumerator GooglePlay_SignInDialogCallBack_Internal() {
		GameState.Instance.justSignedInToIntro = true;
		yield return new WaitForSeconds(1.25f);
		GameState.Instance.NextLevel(false, false, true);
	}

	/// <summary>
	/// These clips are played through the single AudioSource on this object by the Play*Sound
	/// methods.
	/// </summary>
	public AudioClip buttonClip;
	public AudioClip confirmClip;
	public AudioClip cancelClip;
	public AudioClip selectClip;
	public AudioClip cameraClip;
	public Transform gestureIconPrefab;
	public GameObject swipeIconPrefab;
	public SpriteRenderer screenFlashPrefab;
	public ParticleSystem treenglishEffectPrefab;

	[Header("IN-GAME")]
	public CanvasGroup inGameGroup;
	public Button nextButton;
	public Button prevButton;
	public Button cameraButton;
	public Image skipIcon;
	public CanvasGroup skipIconGroup;
	public ScreenshotTool screenshotTool;
	
	[Header("MENU")]
	public CanvasGroup menuGroup;
	public Button menuButton;
	public Button menuResumeButton;
	public Button menuCameraButton;
	public Button menuExitButton;
	public RectTransform menuBar;
	public Text menuLevelText;

	[Header("CAM MENU")]
	public CanvasGroup camMenuGroup;
	public Button camMenuResumeButton;
	public Button camMenuCameraButton;
	public Button camMenuShareButton;
	public Button camMenuScreenshotResumeButton;
	public Text camMenuPinchZoomText;

	/// <summary>
	/// True only while the camera menu is open. Update uses it to send the back key to
	/// CamMenu_Resume.
	/// </summary>
	[HideInInspector] public bool cameraMode;
	/// <summary>
	/// True while the pause or camera menu is open. Menu_Internal sets it only after its 0.5s
	/// delay, while CamMenu sets it at once.
	/// </summary>
	[HideInInspector] public bool isInMenu;
	/// <summary>
	/// True for UI_FADE_TIME after any menu open or close. It blocks the back key during that fade.
	/// </summary>
	[HideInInspector] public bool isMenuTransitioning;
	
	[Header("WIN")]
	public CanvasGroup winGroup;
	public Button winButton;
	public Image winVignetteImage;
	public Image winImage;
	public RectTransform pulseRect;
	public Sprite winNextSprite;
	public Sprite winPlanetSprite;

	[Header("DEMO")]
	public CanvasGroup demoWinLogoGroup;

	[Header("OTHER")]
	public CanvasGroup screenFadeGroup;
	public Text messageText;
	public Text levelText;
	public Image skipCutsceneIcon;
	public CanvasGroup cutsceneGroup;
	public CanvasGroup loadingScreenGroup;
	public Text pinchZoomText;
	public CanvasGroup pinchZoomGroup;
	public CanvasGroup signInScreenGroup;
	public CanvasGroup windowsSignInScreenGroup;

	/// <summary>
	/// Cutscene-skip state used by TrySkip_Internal: 0 idle, 1 prompt fading, 2 armed so the next
	/// tap skips, 3 skip requested. ShouldSkipCutscene reports state 3.
	/// </summary>
	private int skipCutsceneConfirmMode;
	private IEnumerator trySkipRoutine;

	private IEnumerator tutorialPlantRoutine;
	/// <summary>
	/// Vector3.zero and −1 mean "not captured yet". The first treenglish tutorial run records the
	/// icon's start position and angle, and later runs restore them.
	/// </summary>
	private Vector3 tutorialTreenglishGestureIconDefaultPos = Vector3.zero;
	private float tutorialTreenglishGestureIconDefaultAngle = -1;

	private float backButtonDebounceTimer = 0;

	private bool isTutorialPlantActive;
	/// <summary>
	/// Captured on the first TutorialSwipe run and reused afterwards, so a restarted prune hint
	/// starts from the same position and rotation.
	/// </summary>
	private Vector3? swipeStartPos = null;
	private float? swipeStartZ = null;

	private IEnumerator swipeColorRoutine;

	/// <summary>
	/// Set when TutorialSwipe had to create its own swipe icon. In that case the icon is placed on
	/// a branch of the first tree.
	/// </summary>
	private bool isAutoTutorialPrune;

	private bool isTutorialTreenglishActive=false;
	private Vector3 windZoneAngles=Vector3.zero;
	private iTweenEvent[] tutorialTreenglishGestureIconTweenEvents;

	[Header("DEBUG")]
	public Text scoreDebugText;

	public Color secretWinColor;
	public Color secretWinHighlightColor;

	private bool showingPinchZoomTutorial;
	/// <summary>
	/// The pinch-zoom text's authored alpha. The attention pulse oscillates around it.
	/// </summary>
	private float defaultPinchZoomTextAlpha;
	/// <summary>
	/// True during the fade-in of the pinch-zoom hint, so HidePinchZoomTutorial waits until the
	/// fade-in ends before fading out.
	/// </summary>
	private bool fadingInPinchZoomTutorial;

	public void ToggleHUD() {
		disableHUD = !disableHUD;
		ToggleHUD(!disableHUD);
	}
	
	/// <summary>
	/// Switches instantly with no fade. The GameObject stays active, so a later FadeGroupIn or
	/// FadeGroupOut on inGameGroup can still run.
	/// </summary>
	public void ToggleHUD(bool on) {
		if(on) {
			inGameGroup.alpha = 1;
			inGameGroup.interactable = true;
		} else {
			inGameGroup.alpha = 0;
			inGameGroup.interactable = false;
		}
	}
	
	
	
	/// <summary>
	/// Each hint is decided on its own, so several may run in one level. In demo mode the prune
	/// hint runs on every level except the first, and the plant hint runs unless the level is a
	/// treenglish tutorial. The drag hint runs only on the level named Attract00.
	/// </summary>
	public void Tutorials() {
		if(LevelState.Instance.isTutorialPrune || (GameState.DEMO_MODE && !GameState.Instance.IsFirstLevel())) {
			TutorialPrune();
		}
		
		if(LevelState.Instance.isTutorialPlant || (GameState.DEMO_MODE && !LevelState.Instance.isTutorialTreenglish)) {
			TutorialPlant(LevelState.Instance.tutorialPlantDelay);
		}
		
		if(LevelState.Instance.isTutorialTreenglish) {
			TutorialTreenglish();
		}
		
		if(PruneUtil.IsLevel("Attract00")) {
			TutorialDrag();
		}

		if(LevelState.Instance.allowTutorialZoom || LevelState.Instance.forceTutorialZoom) {
			StartCoroutine(RunPinchZoomTutorial());
		}
	}
	
	private IEnumerator pulseWinButtonRoutine;

	
	public void WinLevel(bool secretWin = false) {
		// Coroutines cannot start on an inactive GameObject, so the win screen is skipped when
		// this object is inactive.
		if(!gameObject.activeInHierarchy) return;
		
		if(!GameState.Instance.IsFirstLevel() && !GameState.DEMO_MODE) {
			FadeButtonIn(cameraButton);
		}
		skipIcon.gameObject.SetActive(false);
		nextButton.gameObject.SetActive(false);
		
		// A secret win shows the planet sprite with the secret colours. A win that returns to the
		// main menu shows the planet sprite with the default colours. Any other win shows the next
		// sprite.
		if(secretWin) {
			winButton.image.sprite = winPlanetSprite;
			ColorBlock cb = winButton.colors;
			cb.disabledColor = cb.normalColor = secretWinColor;
			cb.pressedColor = cb.highlightedColor = secretWinHighlightColor;
			winButton.colors = cb;
			// The pulse ring is tinted 75% of the way from white toward the secret colour.
			pulseRect.GetComponent<Image>().color = Color.Lerp(Color.white, secretWinColor, 0.75f);
		} else if(GameState.Instance.ShouldDirectBackToMain()) {
			winButton.image.sprite = winPlanetSprite;
		} else {
			winButton.image.sprite = winNextSprite;
		}
		FadeGroupIn(winGroup);

		if(GameState.DEMO_MODE) {
			FadeGroupIn(demoWinLogoGroup, 8);
		}
		
		
		pulseWinButtonRoutine = PulseWinButton();
		StartCoroutine(pulseWinButtonRoutine);
	}
	/// <summary>
	/// Opens with a 2s pulse from 3× scale while fading in from transparent. It then repeats a
	/// 2.25s pulse from 1.6× back to the starting scale, with the alpha returning to its starting
	/// value. The loop ends only when ResetWinLevel stops it.
	/// </summary>
	IEnumerator PulseWinButton() {
		Vector3 startScale = pulseRect.localScale;
		Color startColor = pulseRect.GetComponent<Image>().color;
		
		pulseRect.localScale = startScale * 3f;
		LeanTween.scale(pulseRect, startScale, 2f).setEase(LeanTweenType.easeOutSine);
		pulseRect.GetComponent<Image>().color = Util.SetAlpha(startColor, 0);
		LeanTween.alpha(pulseRect, startColor.a, 2f).setEase(LeanTweenType.easeInSine);
		yield return new WaitForSeconds(2f);
		
		while(true) {
			pulseRect.localScale = startScale*1.6f;
			LeanTween.scale(pulseRect, startScale, 2.25f).setEase(LeanTweenType.easeInOutSine);
			pulseRect.GetComponent<Image>().color = Util.SetAlpha(startColor, 0);
			LeanTween.alpha(pulseRect, startColor.a, 2.25f).setEase(LeanTweenType.easeInSine);
			yield return new WaitForSeconds(2.25f);
		}
	}
	public void ResetWinLevel() {
		if(!GameState.DEMO_MODE) {
			FadeButtonOut(cameraButton);
		}
		FadeGroupOut(winGroup);
		if(pulseWinButtonRoutine != null) {
			StopCoroutine(pulseWinButtonRoutine);
			pulseWinButtonRoutine = null;
		}
	}
	
	/// <summary>
	/// Fades the HUD and the plant hint out over 1.25s after the given delay.
	/// </summary>
	public void FinishLevel(float delay = 0f) {
		FadeOut(delay, 1.25f);
	}
	
	/// <summary>
	/// All sounds share one AudioSource, so starting any of them cuts off the previous one. Each
	/// sets its own volume.
	/// </summary>
	public void PlayButtonNoise() {
		GetComponent<AudioSource>().clip = buttonClip;
		GetComponent<AudioSource>().volume = 0.75f;
		GetComponent<AudioSource>().Play();
	}
	
	public void PlayConfirmSound() {
		GetComponent<AudioSource>().clip = confirmClip;
		GetComponent<AudioSource>().volume = 0.2f;
		GetComponent<AudioSource>().Play();
	}
	
	public void PlayCancelSound() {
		GetComponent<AudioSource>().clip = cancelClip;
		GetComponent<AudioSource>().volume = 0.25f;
		GetComponent<AudioSource>().Play();
	}
	
	public void PlaySelectSound() {
		GetComponent<AudioSource>().clip = selectClip;
		GetComponent<AudioSource>().volume = 0.1f;
		GetComponent<AudioSource>().Play();
	}

	public void PlayCameraSound() {
		GetComponent<AudioSource>().clip = cameraClip;
		GetComponent<AudioSource>().volume = 0.1f;
		GetComponent<AudioSource>().Play();
	}
	
	/// <summary>
	/// Called when the button is pressed. It records the hold start, stops the banner's scheduled
	/// fade-out, keeps the text visible and starts backward cycling. The coroutine only steps once
	/// the hold passes QUICKNAV_HOLD_TIME.
	/// </summary>
	public void PrevLevelHold() {
		levelNavHoldStartTime = Time.time;
		if(displayLevelRoutine != null)
			StopCoroutine(displayLevelRoutine);
		FadeTextIn(levelText, UI_FADE_TIME);
		StartCoroutine(LevelNavHold_Internal(-1));
	}
	
	public void PrevLevelCommit() {
		StartCoroutine(PrevLevel_Internal());
	}
	/// <summary>
	/// The button is disabled so the commit runs only once. The click sound plays only for a tap,
	/// because held cycling has already clicked on each step. After 0.1s it loads either the cycled
	/// level or the previous one.
	/// </summary>
	IEnumerator PrevLevel_Internal() {
		prevButton.interactable = false;
		
		if(!levelNavHeld) PlayButtonNoise();
		yield return new WaitForSeconds(0.1f);
		
		if(levelNavHeld) {
			GameState.Instance.LoadLevel(GameState.Instance.levelIndex);
		} else {
			GameState.Instance.PrevLevel(true);
		}
	}
	
	
	/// <summary>
	/// While the skip prompt is showing, holding the button does not cycle, so releasing it skips
	/// instead.
	/// </summary>
	public void NextLevelHold() {
		levelNavHoldStartTime = Time.time;
		if(displayLevelRoutine != null)
			StopCoroutine(displayLevelRoutine);
		FadeTextIn(levelText, UI_FADE_TIME);
		if(!showingSkip)
			StartCoroutine(LevelNavHold_Internal(1));
	}
	/// <summary>
	/// Once past the hold threshold, each step waits a delay that shrinks linearly. For example,
	/// 0.75s after the threshold the ratio is 0.5 and the delay is Lerp(0.3, 0.06, 0.5) = 0.18s;
	/// from 1.5s on it stays at 0.06s. Cycling stops when GameState says no further step is
	/// possible. A click sounds only when the index actually changed.
	/// </summary>
	IEnumerator LevelNavHold_Internal(int amt) {
		while(true) {
			if(Time.time - levelNavHoldStartTime > QUICKNAV_HOLD_TIME) {
				float timeSinceStartHold = Time.time - levelNavHoldStartTime - QUICKNAV_HOLD_TIME;
				float ratio = Mathf.Clamp01(timeSinceStartHold / QUICKNAV_LERP_TIME);
				float delay = Mathf.Lerp(QUICKNAV_CYCLE_TIME_START, QUICKNAV_CYCLE_TIME_END, ratio);
				levelNavHeld = true;
				
				if(!GameState.Instance.CanCycleLevel(amt)) {
					yield break;
				}
				
				int prevLevelIndex = GameState.Instance.levelIndex;
				GameState.Instance.CycleLevelIndex(amt);
				
				if(prevLevelIndex != GameState.Instance.levelIndex)
					PlayButtonNoise();
	
				StartCoroutine(DisplayQuickLevelName());
				yield return new WaitForSeconds(delay);
				
			} else {
				yield return null;
			}
		}
	}
	
	
	public void NextLevelCommit() {
		StartCoroutine(NextLevel_Internal());
	}
	/// <summary>
	/// Three outcomes after a 0.1s delay. With the skip prompt showing, the level is skipped. After
	/// held cycling, the cycled level loads. Otherwise the game moves on with NextLevel.
	/// </summary>
	IEnumerator NextLevel_Internal() {
		nextButton.interactable = false;
		
		if(!levelNavHeld) {
			if(showingSkip) {
				PlayConfirmSound();
			} else {
				PlayButtonNoise();
			}
		}

		yield return new WaitForSeconds(0.1f);
		
		
		if(showingSkip) {
			LevelState.Instance.SkipLevel(GameState.Instance.ShouldDirectBackToMain());
		} else if(levelNavHeld) {
			GameState.Instance.LoadLevel(GameState.Instance.levelIndex);
		} else {
			GameState.Instance.NextLevel(true, true, false);
		}
	}
	
	
	/// <summary>
	/// Disables the win button so a second press cannot trigger another finish, then hands off to
	/// LevelState with a 1s value.
	/// </summary>
	public void FinishWinLevel() {
		winButton.interactable = false;
		PlayConfirmSound();
		FadeGroupOut(winGroup);
		LevelState.Instance.FinishWinLevel(1f, GameState.Instance.ShouldDirectBackToMain());
	}
	
	public void SkipLevelPrompt() {
		// The guard keeps to a single prompt coroutine, because its loop runs for as long as
		// showingSkip stays true.
		if(!showingSkip) {
			showingSkip = true;
			StartCoroutine(SkipLevelPrompt_Internal());
		}
	}
	/// <summary>
	/// After 1s, the next button reappears as a skip button. The icon fades in over 3s, while the
	/// button image is hidden, fades to half alpha, grows to 1.2× and slides in from x = −0.5, each
	/// over 1s.
	/// </summary>
	private IEnumerator SkipLevelPrompt_Internal() {
		yield return new WaitForSeconds(1.0f);
		
		nextButton.gameObject.SetActive(true);
		Util.SetHighlightColor(nextButton, Color.white);

		skipIcon.gameObject.SetActive(true);
		float time = 1f;
		FadeGroupIn(skipIconGroup, time*3);
		nextButton.GetComponent<Image>().enabled = false;
		FadeButtonTo(nextButton, 0.5f, time);

		Vector3 defaultScale = nextButton.transform.localScale;
		iTween.ScaleTo(nextButton.gameObject, iTween.Hash("time", time, "scale", defaultScale*1.2f, "easetype", iTween.EaseType.easeInOutQuad));

		iTween.MoveFrom(nextButton.gameObject, iTween.Hash("time", time, "x", -0.5f, "easetype", iTween.EaseType.easeInOutQuad));		
	
		while(showingSkip) {
			// Alpha swings between 0.4 and 1.0.
			skipIconGroup.alpha = 0.7f + 0.3f*Mathf.Sin(2.5f*Time.time);
			yield return null;
		}
	}
	/// <summary>
	/// Returns true when the pause menu is open and the tap is at or above the menu bar's first
	/// world corner, so the menu handles the tap. A tap below that point resumes play and returns
	/// false, as does any tap while no menu is open.
	/// </summary>
	public bool HandleExitMenu(Vector3 worldPos) {
		if(!isInMenu) return false;
		Vector3[] v = new Vector3[4];
		menuBar.GetWorldCorners(v);
		Vector3 topLeftMenuWorldPos = Camera.main.ScreenToWorldPoint(v[0]);
		if(worldPos.y < topLeftMenuWorldPos.y) {
			Menu_Resume();
			return false;
		}
		return true;
	}

	/// <summary>
	/// Waits in real time, so the flag also clears while timeScale is 0.
	/// </summary>
	IEnumerator SetMenuTransitioning() {
		isMenuTransitioning = true;
		// Uses real time because timeScale may already be 0; the block lasts as long as the menu
		// fades.
		yield return StartCoroutine(Util.WaitForRealTime(UI_FADE_TIME));
		isMenuTransitioning = false;
	}
	
	public void Menu() {
		StartCoroutine(Menu_Internal());
	}
	
	/// <summary>
	/// The HUD fades out and the menu fades in first. Time is frozen only after a 0.5s scaled wait,
	/// and only then does isInMenu become true. The star markers are hidden only when the level has
	/// a stars score.
	/// </summary>
	IEnumerator Menu_Internal() {
		StartCoroutine(SetMenuTransitioning());
		PlayConfirmSound();
		FadeGroupOut(inGameGroup, UI_FADE_TIME);
		if(LevelState.Instance.starsScore != null) {
			LevelState.Instance.starsScore.ToggleMarkers(false, 0.5f);
		}
		FadeGroupIn(menuGroup, UI_FADE_TIME);
		yield return new WaitForSeconds(0.5f);
		Time.timeScale = 0;
		isInMenu = true;
	}
	
	/// <summary>
	/// As in Menu_Internal, the markers are toggled only when the level has a stars score.
	/// </summary>
	public void Menu_Resume() {
		isInMenu = false;
		StartCoroutine(SetMenuTransitioning());
		// Time restarts at once, as the menu begins fading. Markers come back only if the level is
		// not yet won.
		Time.timeScale = 1;
		PlayCancelSound();
		FadeGroupIn(inGameGroup, UI_FADE_TIME);
		FadeGroupOut(menuGroup, UI_FADE_TIME);
		if(!LevelState.Instance.HasWonLevel() && LevelState.Instance.starsScore != null)
			LevelState.Instance.starsScore.ToggleMarkers(true, 0.5f);
		
	}
	
	public void Menu_Exit() {
		StartCoroutine(Menu_Exit_Internal());
	}
	/// <summary>
	/// Restores timeScale so the scaled waits can finish. After 0.5s the camera fades over 2s, wind
	/// fades if the level has it, and after 2 more seconds level select loads.
	/// </summary>
	IEnumerator Menu_Exit_Internal() {
		isInMenu = false;
		StartCoroutine(SetMenuTransitioning());
		Time.timeScale = 1;
		FadeGroupOut(inGameGroup);
		FadeGroupOut(menuGroup);
		PlayConfirmSound();

		yield return new WaitForSeconds(0.5f);
		CameraController.FadeOutCamera(2f);

		if(LevelState.Instance.IsWind()) {
			LevelState.Instance.FadeOutWind();
		}

		yield return new WaitForSeconds(2);
		GameState.Instance.LoadLevelSelect(true);
	}
	
	/// <summary>
	/// Switching from the pause menu to the camera menu: both other groups fade out, zones hide
	/// without a fade, the smart camera stops, markers hide and time freezes. Demo builds ignore
	/// the call.
	/// </summary>
	public void CamMenu() {
		if(GameState.DEMO_MODE) {
			return;
		}
		PlayConfirmSound();
		isInMenu = true;
		StartCoroutine(SetMenuTransitioning());
		FadeGroupOut(menuGroup, UI_FADE_TIME);
		FadeGroupOut(inGameGroup, UI_FADE_TIME);
		FadeGroupIn(camMenuGroup, UI_FADE_TIME);
		ToggleZones(false);
		LevelState.Instance.FadeOutNoiseToDefault();
		LevelState.Instance.allowSmartCam = false;
		LevelState.Instance.camController.StopSmartCam();
		LevelState.Instance.starsScore.ToggleMarkers(false);
		Time.timeScale = 0;

		cameraMode = true;
	}
	
	/// <summary>
	/// Reverses CamMenu: any share in progress stops, zones fade back over 1s, noise fades in over
	/// 0.5s and the smart camera restarts. Markers return only for an unwon level.
	/// </summary>
	public void CamMenu_Resume() {
		isInMenu = false;
		StartCoroutine(SetMenuTransitioning());
		Time.timeScale = 1;

		screenshotTool.StopSharing();

		PlayCancelSound();
		FadeGroupIn(inGameGroup, UI_FADE_TIME);
		FadeGroupOut(camMenuGroup, UI_FADE_TIME);
		ToggleZones(true, true, 1);
		LevelState.Instance.FadeInNoise(0.5f);
		LevelState.Instance.allowSmartCam = true;
		LevelState.Instance.camController.StartSmartCam();
		
		if(!LevelState.Instance.HasWonLevel()) {
			LevelState.Instance.starsScore.ToggleMarkers(true, 0.5f);
		}

		cameraMode = false;
	}

	public void CamMenu_TakeScreenshot() {
		if(GameState.DEMO_MODE)
			return;
		PlayButtonNoise();
		PlayCameraSound();
		StartCoroutine(TakeScreenshot_Internal());
	}
	/// <summary>
	/// The camera menu is deactivated so it is not in the capture. A flash sprite then shows for
	/// 0.2s of real time, because time is frozen in this menu. The menu fades back before sharing
	/// starts.
	/// </summary>
	private IEnumerator TakeScreenshot_Internal() {
		camMenuGroup.gameObject.SetActive(false);
		yield return StartCoroutine(screenshotTool.TakeScreenshot());
		SpriteRenderer screenFlash = Instantiate(screenFlashPrefab);
		yield return StartCoroutine(Util.WaitForRealTime(0.2f));
		Destroy(screenFlash.gameObject);
		FadeGroupIn(camMenuGroup, UI_FADE_TIME);
		yield return StartCoroutine(screenshotTool.Share());
	}

	/// <summary>
	/// The hint is skipped for players who used the manual camera more than twice, and for chapters
	/// after index 2. Forced levels show it after 6s whatever the player is doing. The loop ends
	/// once the manual camera is used this level, hiding the hint if it is visible.
	/// </summary>
	IEnumerator RunPinchZoomTutorial() {
		// The first show waits for 1 second of stalled tree growth; the timer resets whenever the
		// tree grows again.
		float timer = 1f;
		defaultPinchZoomTextAlpha = pinchZoomText.color.a;

		// Don't show; player is familiar with cam controller
		if(GameState.numTimesUsedManualCam > 2) {
			yield break;
		}

		// Don't show after The Wind level
		if(GameState.Instance.chapterIndex > 2) {
			yield break;
		}

		if(LevelState.Instance.forceTutorialZoom) {
			yield return new WaitForSeconds(6);
			StartCoroutine(ShowPinchZoomTutorial());
		}

		while(true) {
			// If player has manually finished playing, stop and fade out tutorial
			if(LevelState.Instance.camController.timesUsedManualCamThisLevel > 0) {
				if(showingPinchZoomTutorial) {
					StartCoroutine(HidePinchZoomTutorial());
				}
				yield break;
			}

			// Draw attention to text only if tutorial is already showing
			if(showingPinchZoomTutorial) {
				Color color = pinchZoomText.color;
				// Pulses the text alpha by ±0.25 around its default, so with a default of 0.75 it
				// moves between 0.5 and 1.0.
				color.a = defaultPinchZoomTextAlpha + Mathf.Sin(2.4f*Time.time)*0.25f;
				pinchZoomText.color = color;
			} 

			// If player is idle and tree is growing, show tutorial
			else {
				Tree tree = GameState.Instance.activeTree;
				
				bool treeStalled = tree != null && !tree.currentlyGrowing && !tree.IsTreeLost() && !LevelState.Instance.HasWonLevel();

				if(treeStalled) {
					timer -= Time.deltaTime;
					// Only one show starts, because ShowPinchZoomTutorial sets
					// showingPinchZoomTutorial in its first frame and the next loop pass takes the
					// pulse branch instead.
					if(timer <= 0) {
						StartCoroutine(ShowPinchZoomTutorial());
					}
				} else {
					timer = 1f;
				}
			}

			yield return null;
		}
	}
	IEnumerator ShowPinchZoomTutorial() {
		showingPinchZoomTutorial = true;
		FadeGroupIn(pinchZoomGroup, PINCH_ZOOM_TUT_FADE_TIME);
		fadingInPinchZoomTutorial = true;
		yield return new WaitForSeconds(PINCH_ZOOM_TUT_FADE_TIME);
		fadingInPinchZoomTutorial = false;
	}
	IEnumerator HidePinchZoomTutorial() {
		while(fadingInPinchZoomTutorial) yield return null;
		yield return new WaitForSeconds(0.5f);
		showingPinchZoomTutorial = false;
		FadeGroupOut(pinchZoomGroup, PINCH_ZOOM_TUT_FADE_TIME);
	}

	/// <summary>
	/// Kept in pruneEnumerator so TutorialPruneEnd(true) can stop a hint that is still waiting.
	/// </summary>
	public void TutorialPrune() {
		pruneEnumerator = TutorialPrune_Internal();
		StartCoroutine(pruneEnumerator);
	}
	
	/// <summary>
	/// Outside the main menu it waits until a tree is planted. firstTimePruned is then cleared, and
	/// the hint is abandoned if it becomes true during the delay, which is the level's own delay or
	/// 19s in demo mode.
	/// </summary>
	IEnumerator TutorialPrune_Internal() {
		if(!GameState.Instance.IsLevelMainMenu()) {
			while(!GameState.Instance.player.plantedTree)
				yield return null;
		}

		GameState.firstTimePruned = false;

		if(LevelState.Instance.isTutorialPrune)
			yield return new WaitForSeconds(LevelState.Instance.tutorialPruneDelay);
		else if(GameState.DEMO_MODE)
			yield return new WaitForSeconds(19);

		if(GameState.firstTimePruned) yield break;
		
		swipeEnumerator = TutorialSwipe();
		StartCoroutine(swipeEnumerator);
	}
	
	/// <summary>
	/// Reuses a scene object named SwipeIcon, or creates one from the prefab and switches to branch
	/// placement. Branch placement needs at least one tree with two or more branches and a
	/// non-trunk branch; otherwise the hint ends at once.
	/// </summary>
	IEnumerator TutorialSwipe(string swipeObjName = "SwipeIcon") {
		GameObject obj = GameObject.Find("SwipeIcon");
		if(obj == null) {
			obj = Instantiate(swipeIconPrefab) as GameObject;
			obj.name = "SwipeIcon";
			isAutoTutorialPrune = true;
		}

		swipeIcon = obj.GetComponent<SpriteRenderer>();
		
		float direction = 1f;
		if(!swipeStartPos.HasValue)
			swipeStartPos = swipeIcon.transform.position;
		swipeIcon.transform.position = swipeStartPos.Value;

		if(isAutoTutorialPrune) {
			if(GameState.Instance.trees.Count == 0 || GameState.Instance.trees[0].branches.Count < 2) {
				TutorialPruneEnd();
				yield break;
			}

			TreeBranch branch = GameState.Instance.trees[0].GetFirstNonTrunkBranch(LevelState.Instance.autoTutorialPruneOnRightBranch);
			if(branch == null) {
				TutorialPruneEnd();
				yield break;
			}

			Vector3 pos = branch.GetMidPos() + Vector2.right * LevelState.Instance.autoTutorialPruneXOffset;
			swipeIcon.transform.position = pos;
			swipeStartPos = pos;
		} 
		// Move to match tree pos in first level, since several trees could spawn
		else if(GameState.Instance.IsFirstLevel()) {
			// The list is searched from the end, so the most recently added planted tree is used.
			// The icon then sits 0.37 to the right of it.
			Tree tree = null;
			for(int i=GameState.Instance.trees.Count-1; i>=0; i--) {
				if(GameState.Instance.trees[i].IsPlanted()) {
					tree = GameState.Instance.trees[i];
					break;
				}
			}
			if(tree != null) {
				Util.SetX(swipeIcon.transform, tree.transform.position.x+0.37f);
			}
		}

		if(!swipeStartZ.HasValue)
			swipeStartZ = swipeIcon.transform.eulerAngles.z;
		
		// Each 3s cycle fades the icon in over 0.5s, resets its angle and sweeps it 100 degrees
		// over 1.5s. The fade-out starts 1s into the sweep.
		while(true) {
			GameState.Instance.ColorTo(swipeIcon.gameObject, Util.SetAlpha(swipeIcon.color,1), 0.5f);
			Util.SetRotZ(swipeIcon.transform, swipeStartZ.Value);
			iTween.RotateTo(swipeIcon.gameObject, iTween.Hash("z", swipeStartZ.Value - direction*100, "time", 1.5f, "easetype", iTween.EaseType.easeInOutSine));
			yield return new WaitForSeconds(1f);
			GameState.Instance.ColorTo(swipeIcon.gameObject, Util.SetAlpha(swipeIcon.color,0), 0.5f);
			yield return new WaitForSeconds(2f);
		}
	}
	
	public void TutorialPruneEnd(bool restart = false) {
		StartCoroutine(TutorialPruneEnd_Internal(restart));
	}
	/// <summary>
	/// With restart, both prune coroutines and the icon's tweens stop, the icon fades out over
	/// 0.4s, and after 0.1s TutorialPrune starts over, waiting again for a planted tree and the
	/// delay. Without restart, the prune is recorded and only the swipe loop stops, fading the icon
	/// over 0.5s.
	/// </summary>
	IEnumerator TutorialPruneEnd_Internal(bool restart = false) {
		
		if(restart) {
			GameState.firstTimePruned = false;

			if(pruneEnumerator != null) {
				StopCoroutine(pruneEnumerator);
			}
			if(swipeEnumerator != null) {
				StopCoroutine(swipeEnumerator);
			}

			if(swipeIcon != null) {
				GameState.Instance.StopColorLerp(swipeIcon.gameObject);
				iTween.Stop(swipeIcon.gameObject);
				if(swipeIcon.color.a > 0)
					GameState.Instance.ColorTo(swipeIcon.gameObject, Util.SetAlpha(swipeIcon.color,0), 0.4f);
			}
			yield return new WaitForSeconds(0.1f);
			TutorialPrune();
		} else {
			GameState.firstTimePruned = true;
			if(swipeEnumerator != null) {
				StopCoroutine(swipeEnumerator);
				GameState.Instance.StopColorLerp(swipeIcon.gameObject);
				GameState.Instance.ColorTo(swipeIcon.gameObject, Util.SetAlpha(swipeIcon.color,0), 0.5f);
			}
		}
	}
	
	public void TutorialInfected() {
	}

	void TutorialDrag() {
		StartCoroutine(TutorialDrag_Internal());
	}
	/// <summary>
	/// Runs only if the player has not dragged within 3s of planting, and needs a scene object
	/// named TapIcon. Each loop lasts about 3.35s, and the firstTimeDragged checks let the icon
	/// fade out within a quarter second of the next check.
	/// </summary>
	IEnumerator TutorialDrag_Internal() {
		GameState.firstTimeDragged = false;
		yield return new WaitForSeconds(2);
		while(!GameState.Instance.player.plantedTree)
			yield return null;
		yield return new WaitForSeconds(3);
		if(GameState.firstTimeDragged) yield break;
		
		SpriteRenderer tapIcon = GameObject.Find("TapIcon").GetComponent<SpriteRenderer>();
		Vector3 startPos = tapIcon.transform.position;
		while(true) {
			tapIcon.transform.position = startPos;
			GameState.Instance.ColorTo(tapIcon.gameObject, Util.SetAlpha(tapIcon.color,1), 0.5f);
			yield return new WaitForSeconds(0.5f);
			if(GameState.firstTimeDragged) {
				GameState.Instance.ColorTo(tapIcon.gameObject, Util.SetAlpha(tapIcon.color,0), 0.25f);
				break;
			}
			// The icon moves up 1.5 units over 1.5s; firstTimeDragged is checked after each wait to
			// fade the icon out early.
			LeanTween.move(tapIcon.gameObject, tapIcon.transform.position + new Vector3(0,1.5f,0), 1.5f);
			yield return new WaitForSeconds(0.75f);
			GameState.Instance.ColorTo(tapIcon.gameObject, Util.SetAlpha(tapIcon.color,0), UI_FADE_TIME);
			yield return new WaitForSeconds(0.5f);
			if(GameState.firstTimeDragged) {
				GameState.Instance.ColorTo(tapIcon.gameObject, Util.SetAlpha(tapIcon.color,0), 0.25f);
				break;
			}
			yield return new WaitForSeconds(1.6f);
			if(GameState.firstTimeDragged) {
				GameState.Instance.ColorTo(tapIcon.gameObject, Util.SetAlpha(tapIcon.color,0), 0.25f);
				break;
			}
		}
	}
	
	/// <summary>
	/// With a tree node, the hint is placed on that node and is not stored. Without one, it uses
	/// the bottom zone and is kept in tutorialPlantRoutine so FadeOutPlantTutorial can stop it.
	/// </summary>
	public void TutorialPlant(float delay = 0f, TreeNode treeNode = null) {
		if(treeNode != null) {
			StartCoroutine(TutorialPlantTreeNode_Internal(delay, treeNode));
		} else {
			tutorialPlantRoutine = TutorialPlant_Internal(delay);
			StartCoroutine(tutorialPlantRoutine);
		}
	}

	IEnumerator TutorialPlant_Internal(float delay = 0f) {
		if(delay > 0)
			yield return new WaitForSeconds(delay);
		
		// isTutorialPlantActive prevents two plant hints from animating the shared gesture icon at
		// once.
		if(GameState.Instance.player.plantedTree || isTutorialPlantActive) {
			yield break;
		}
		
		// Find bottom zone
		Zone bottomZone = null;
		if(LevelState.Instance.zones.Count == 0) yield break;

		// The first zone marked as ground or with id 0 is used, falling back to the first zone in
		// the list.
		bottomZone = LevelState.Instance.zones[0];
		foreach(Zone z in LevelState.Instance.zones) {
			if(z.isGround || z.id == 0) {
				bottomZone = z;
				break;
			}
		}
		
		bool fromBottom = false;
		
		// A tilted bottom zone (z rotation not approximately 0 with tolerance 1) gets no hint,
		// except on Attract21. There the icon is flipped 180 degrees and moves downward.
		if(!Util.Approximately(bottomZone.transform.eulerAngles.z, 0, 1)) {
			fromBottom = PruneUtil.IsLevel("Attract21");
			if(!fromBottom) yield break;
		}
		float moveY = fromBottom ? -0.5f : 0.5f;
		if(fromBottom) {
			Util.SetRotZ(gestureIcon.transform, 180);
		}
		
		float delayAppear = GameState.Instance.IsFirstLevel() ? 2.5f : 3.5f;
		
		// The parent is placed moveY below the zone and the child rises by moveY, ending level
		// with the zone plus the x offset. For example, a zone at y = −3 puts the parent at −3.5
		// and the icon rises to −3.0 over 1.6s.
		gestureIconTransform.position = bottomZone.transform.position - Vector3.up*moveY + Vector3.right * LevelState.Instance.tutorialPlantXOffset;
		gestureIconTransform.eulerAngles = Vector3.zero;
		gestureIcon.gameObject.SetActive(true);
		isTutorialPlantActive = true;
		
		// Each cycle lasts 1.1s plus delayAppear (3.6s on the first level, 4.6s elsewhere).
		// Planting is checked only at the end of a cycle.
		while(true) {			
			// Plant tutorial plant icon
			GameState.Instance.ColorTo(gestureIcon.gameObject, Util.SetAlpha(gestureIcon.color,1), 0.5f);
			Util.SetLocalPosY(gestureIcon.transform, 0);
			LeanTween.moveLocalY(gestureIcon.gameObject, moveY, 1.6f).setEase(LeanTweenType.easeOutSine);
			
			yield return new WaitForSeconds(1.1f);
			
			// Fade out, wait to fade in again
			GameState.Instance.ColorTo(gestureIcon.gameObject, Util.SetAlpha(gestureIcon.color,0), UI_FADE_TIME);
			yield return new WaitForSeconds(delayAppear);
			if(GameState.Instance.player.plantedTree) {
				isTutorialPlantActive = false;
				gestureIcon.gameObject.SetActive(false);
				yield break;
			}
		}
	}

	IEnumerator TutorialPlantTreeNode_Internal(float delay = 0f, TreeNode treeNode = null) {
		if(delay > 0)
			yield return new WaitForSeconds(delay);
		
		// If player has planted since we got here, or another plant tutorial thread is running, stop.
		if(treeNode.plantedTree || isTutorialPlantActive) {
			yield break;
		}
		
		// Otherwise, start showing tutorial prompt
		isTutorialPlantActive = true;
		// The icon sits on the node's rim, 0.2 inside its radius, in the direction of
		// tutorialPlantAngle, and is rotated to match. It then rises 0.4 along its local Y every
		// 3.3s.
		gestureIconTransform.position = treeNode.transform.position + Util.AngleToUnitVector(treeNode.tutorialPlantAngle, true) * (treeNode.radius - 0.2f);
		Util.SetRotZ(gestureIconTransform, treeNode.tutorialPlantAngle);
		gestureIcon.gameObject.SetActive(true);
		
		float moveY = 0.4f;
		
		while(true) {			
			// Plant tutorial plant icon
			GameState.Instance.ColorTo(gestureIcon.gameObject, Util.SetAlpha(gestureIcon.color,1), 0.5f);
			Util.SetLocalPosY(gestureIcon.transform, 0);
			LeanTween.moveLocalY(gestureIcon.gameObject, moveY, 1.3f);
			
			yield return new WaitForSeconds(0.8f);
			
			// Fade out, wait to fade in again
			GameState.Instance.ColorTo(gestureIcon.gameObject, Util.SetAlpha(gestureIcon.color,0), 0.5f);
			yield return new WaitForSeconds(2.5f);
			
			// If player planted since we prompted him, stop
			if(treeNode.plantedTree) {
				isTutorialPlantActive = false;
				gestureIcon.gameObject.SetActive(false);
				break;
			}
		}
	}

	/// <summary>
	/// Does nothing unless a plant hint is active. The pending colour lerp is cancelled so it
	/// cannot fight the fade to transparent. A node-based hint is not stopped here and keeps its
	/// loop.
	/// </summary>
	public void FadeOutPlantTutorial(float time) {
		if(!isTutorialPlantActive) return;
		if(tutorialPlantRoutine != null) {
			// Stop TutorialPlant_Internal from going
			StopCoroutine(tutorialPlantRoutine);
		}
		GameState.Instance.StopColorLerp(gestureIcon.gameObject);
		GameState.Instance.ColorTo(gestureIcon.gameObject, Util.SetAlpha(gestureIcon.color,0), time);
		isTutorialPlantActive = false;
	}

	public void HidePlantTutorial() {
		// Only the renderer is disabled; the plant coroutines keep running.
		gestureIcon.enabled = false;
	}

	#region TutorialTreenglish
	public void TutorialTreenglish(bool replant = false) {
		StartCoroutine(TutorialTreenglish_Internal(replant));
	}

	/// <summary>
	/// Waits 2s after a replant or 5.5s otherwise, then starts unless a tree is planted or the hint
	/// is already active. The icon's stored start position and angle are restored so its tweens
	/// replay from the same place.
	/// </summary>
	IEnumerator TutorialTreenglish_Internal(bool replant = false) {
		float delay = replant ? 2f : 5.5f;

		yield return new WaitForSeconds(delay);
		if(GameState.Instance.player.plantedTree || isTutorialTreenglishActive) {
			yield break;
		}
		
		if(tutorialTreenglishGestureIconTweenEvents == null)
			tutorialTreenglishGestureIconTweenEvents = LevelState.Instance.treenglishTutorialGestureIcon.GetComponents<iTweenEvent>();
		
		if(tutorialTreenglishGestureIconDefaultPos == Vector3.zero) {
			tutorialTreenglishGestureIconDefaultPos = LevelState.Instance.treenglishTutorialGestureIcon.transform.position;
		} else {
			LevelState.Instance.treenglishTutorialGestureIcon.transform.position = tutorialTreenglishGestureIconDefaultPos;
		}
		if(tutorialTreenglishGestureIconDefaultAngle == -1) {
			tutorialTreenglishGestureIconDefaultAngle = LevelState.Instance.treenglishTutorialGestureIcon.transform.eulerAngles.z;
		} else {
			Util.SetRotZ(LevelState.Instance.treenglishTutorialGestureIcon.transform, tutorialTreenglishGestureIconDefaultAngle);
		}
		
		isTutorialTreenglishActive = true;
		LevelState.Instance.treenglishTutorialEffect.gameObject.SetActive(true);
		LevelState.Instance.treenglishTutorialEffect.Play();
		LevelState.Instance.treenglishTutorialGestureIcon.enabled = true;
		
		foreach(iTweenEvent tween in tutorialTreenglishGestureIconTweenEvents) {
			tween.Play();
		}
		StartCoroutine(FadeInTreenglishTutorialEffect());
		
		// Each 3s cycle snaps the icon to transparent, fades it in over 0.75s, holds, then fades
		// it out. The loop ends at the first check after StopTutorialTreenglish clears the flag.
		while(isTutorialTreenglishActive) {
			// show
			LevelState.Instance.treenglishTutorialGestureIcon.color = Util.SetAlpha(LevelState.Instance.treenglishTutorialGestureIcon.color, 0);
			GameState.Instance.ColorTo(LevelState.Instance.treenglishTutorialGestureIcon.gameObject, Util.SetAlpha(LevelState.Instance.treenglishTutorialGestureIcon.color,1), 0.75f);
			yield return new WaitForSeconds(2.25f);
			
			// hide
			GameState.Instance.ColorTo(LevelState.Instance.treenglishTutorialGestureIcon.gameObject, Util.SetAlpha(LevelState.Instance.treenglishTutorialGestureIcon.color,0), 0.75f);
			yield return new WaitForSeconds(.75f);
		}
	}
	
	/// <summary>
	/// Takes one snapshot of up to 100 current particles, then writes it back each frame with alpha
	/// t / 1s. At t = 0.5s the alpha is 0.5.
	/// </summary>
	IEnumerator FadeInTreenglishTutorialEffect() {
		ParticleSystem.Particle[] particles = new ParticleSystem.Particle[100];
		int cnt = LevelState.Instance.treenglishTutorialEffect.GetParticles(particles);
		
		float startTime = 0;
		float maxTime = 1f;
		
		for(float t=startTime; t<maxTime; t+=Time.deltaTime) {
			for(int i=0; i<cnt; i++) {
				particles[i].color = new Color(1,1,1,t/maxTime);
			}
			LevelState.Instance.treenglishTutorialEffect.SetParticles(particles, cnt);
			yield return null;
		}
	}
	
	public void StopTutorialTreenglish() {
		StartCoroutine(StopTutorialTreenglish_Internal());
	}

	/// <summary>
	/// The null checks cover tween components that were destroyed, or an event list that was never
	/// filled because the hint never started.
	/// </summary>
	IEnumerator StopTutorialTreenglish_Internal() {
		isTutorialTreenglishActive = false;
		LevelState.Instance.treenglishTutorialEffect.Stop();
		LevelState.Instance.treenglishTutorialEffect.gameObject.SetActive(false);
		LevelState.Instance.treenglishTutorialGestureIcon.enabled = false;
		
		if(tutorialTreenglishGestureIconTweenEvents != null) {
			foreach(iTweenEvent tween in tutorialTreenglishGestureIconTweenEvents) {
				if(tween != null) {
					tween.Stop();
				}
			}
		}
		yield break;
	}
	#endregion 

	public void ShowTreenglishEffect(Vector3 pos) {
		treenglishEffect.gameObject.SetActive(true);
		treenglishEffect.transform.position = pos;
		treenglishEffect.Play();
	}
	/// <summary>
	/// The effect's x rotation is angle − 90 wrapped into −180..180; for example, angle 300 gives
	/// −150. Lifetime scales from 0 to 3s with height (0.5 gives 1.5s), and the wind zone tilts
	/// from −90 to +90 with english. Stop and Play restart emission on every call.
	/// </summary>
	public void UpdateTreenglishEffect(float angle, float height, float english) {
		Vector3 angles = new Vector3(-90, -90, 0);
		angles.x = Mathf.DeltaAngle(0, angle-90);
		treenglishEffect.transform.eulerAngles = angles;
		
		treenglishEffect.startLifetime = Mathf.Lerp(0, 3, height);
		
		windZoneAngles = Vector3.zero;
		windZoneAngles.x = Mathf.Lerp(-90, 90, english);
		treenglishWindZoneTransform.localRotation = Quaternion.Euler(windZoneAngles);
		
		treenglishEffect.Stop();
		treenglishEffect.Play();
	}
	public void HideTreenglishEffect() {
		treenglishEffect.Stop();
		treenglishEffect.gameObject.SetActive(false);
	}
	
	private ParticleSystem treenglishEffect;
	private Transform treenglishWindZoneTransform;

	#region Iris
	/// <summary>
	/// Multiplies the Y scale by aspect / 0.75. On a 16:9 screen (aspect 1.78) the factor is about
	/// 2.37.
	/// </summary>
	void FixAspectRatio(Transform t) {
		float aspectRatio = (float)(Screen.width) / (float)(Screen.height);
		float scaleY = 0.75f;
		Util.SetScaleY(t, t.localScale.y*(1f/scaleY)*aspectRatio);
	}
	#endregion
	
	
	public void ToggleNavButtons(bool value) {
	}
	
	#region Skip Cutscene
	/// <summary>
	/// Only skippable cutscenes respond. On the first level a skip also needs level −1 completed or
	/// allowSkipIntroLevel set. Each accepted tap starts a new TrySkip_Internal.
	/// </summary>
	public void TrySkip() {
		if(!LevelState.Instance.isCutsceneSkippable)
			return;
		
		if(GameState.Instance.IsFirstLevel() && !GameState.Instance.IsLevelCompleted(-1) && !GameState.allowSkipIntroLevel)
			return;
		
		trySkipRoutine = TrySkip_Internal();
		StartCoroutine(trySkipRoutine);
	}
	/// <summary>
	/// A first tap shows the prompt and arms it after 0.66s for 3s. If no second tap comes, the
	/// prompt fades over 1s and the state returns to 0. A tap while armed requests the skip. Taps
	/// during fades (state 1) are ignored.
	/// </summary>
	IEnumerator TrySkip_Internal() {
		// do it
		if(skipCutsceneConfirmMode == 2) {
			skipCutsceneConfirmMode = 3;
			FadeGroupOut(cutsceneGroup, UI_FADE_TIME);
			
			StopCoroutine(trySkipRoutine);
			yield break;
		} 
		 
		// first time
		else if(skipCutsceneConfirmMode == 0) {
			skipCutsceneConfirmMode = 1;
			FadeGroupIn(cutsceneGroup);
			yield return new WaitForSeconds(0.66f);
			
			skipCutsceneConfirmMode = 2;
			yield return new WaitForSeconds(3);

			skipCutsceneConfirmMode = 1;
			FadeGroupOut(cutsceneGroup);
			yield return new WaitForSeconds(1);

			skipCutsceneConfirmMode = 0;
		}
	}
	
	public bool ShouldSkipCutscene() {
		return skipCutsceneConfirmMode == 3;
	}
	
	public void ClearSkipCutscene() {
		skipCutsceneConfirmMode = 0;
	}
	
	public void SetSkipCutsceneLight() {
		skipCutsceneIcon.color = new Color(1,1,1,0.5f);
	}
	
	public void SetSkipCutsceneDark() {
		skipCutsceneIcon.color = new Color(0,0,0,0.5f);
	}
	#endregion
	
	public void ShowLoadingScreen() {
		loadingScreenGroup.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// These wrappers need a CanvasGroup on the Text or Button.
	/// </summary>
	void FadeTextIn(Text text, float time = 1f) {
		var group = text.GetComponent<CanvasGroup>();
		FadeGroupIn(group, time);
	}
	
	void FadeButtonIn(Button button, float time = 1f) {
		var group = button.GetComponent<CanvasGroup>();
		FadeGroupIn(group, time);
	}
	
	
	public void FadeGroupIn(CanvasGroup group, float time = 1f) {
		StartCoroutine(FadeGroupIn_Internal(group, time));
	}
	/// <summary>
	/// Resets alpha to 0 first, so calling it on a visible group restarts the fade from
	/// transparent. At 60 fps a 0.5s fade takes about 30 frames. The group becomes interactable
	/// only once fully opaque.
	/// </summary>
	private IEnumerator FadeGroupIn_Internal(CanvasGroup group, float time = 1f) {
		group.gameObject.SetActive(true);
		group.alpha = 0;
		while(group.alpha < 1f) {
			// Unscaled time keeps fades moving while timeScale is 0. During frame capture,
			// deltaTime is fixed per frame, so recorded fades keep their length.
			float dt = Time.captureFramerate > 0 ? Time.deltaTime : Time.unscaledDeltaTime; // capturing video frames
			group.alpha = Mathf.Clamp01(group.alpha + dt/time);
			yield return null;
		}
		group.interactable = true;
	}
	
	
	void FadeTextOut(Text text, float time = 1f) {
		var group = text.GetComponent<CanvasGroup>();
		FadeGroupOut(group, time);
	}
	
	void FadeButtonOut(Button button, float time = 1f) {
		var group = button.GetComponent<CanvasGroup>();
		FadeGroupOut(group, time);
	}
	
	public void FadeGroupOut(CanvasGroup group, float time = 1f) {
		// A group that is already transparent is left as it is, including its active state.
		if(group.alpha == 0) return;
		StartCoroutine(FadeGroupOut_Internal(group, time));
	}
	private IEnumerator FadeGroupOut_Internal(CanvasGroup group, float time = 1f) {
		// Input is cut off at the start of the fade. The GameObject is deactivated only once alpha
		// reaches 0.
		group.interactable = false;
		while(group.alpha > 0) {
			float dt = Time.captureFramerate > 0 ? Time.deltaTime : Time.unscaledDeltaTime; // capturing video frames
			group.alpha = Mathf.Clamp01(group.alpha - dt/time);
			yield return null;
		}
		group.gameObject.SetActive(false);
	}
	
	void FadeTextTo(Text text, float alpha, float time = 1f) {
		var group = text.GetComponent<CanvasGroup>();
		FadeGroupTo(group, alpha, time);
	}
	
	void FadeButtonTo(Button button, float alpha, float time = 1f) {
		var group = button.GetComponent<CanvasGroup>();
		FadeGroupTo(group, alpha, time);
	}
	
	void FadeGroupTo(CanvasGroup group, float alpha, float time = 1f) {
		if(group.alpha == alpha) return;
		StartCoroutine(FadeGroupTo_Internal(group, alpha, time));
	}
	
	/// <summary>
	/// Lerps on unscaled time and leaves interactable unchanged. For example, 0 to 0.5 over 1s
	/// gives 0.2 at t = 0.4.
	/// </summary>
	private IEnumerator FadeGroupTo_Internal(CanvasGroup group, float alpha, float time = 1f) {
		group.gameObject.SetActive(true);
		float startAlpha = group.alpha;
		
		float t = 0;
		// Lerp runs over the given time; the exact assignment below lands the final alpha.
		while(t <= time) {
			group.alpha = Mathf.Lerp(startAlpha, alpha, t / time);
			yield return null;
			t += Time.unscaledDeltaTime;
		}
		group.alpha = alpha;
	}
	
	public void ShowMessage(string _text, float time = 0) {
		messageText.enabled = true;
		messageText.text = _text;
		// A hide still pending from an earlier message is cancelled, so it cannot fade out this
		// text.
		if(hideMessageEnumerator != null)
			StopCoroutine(hideMessageEnumerator);
		FadeTextIn(messageText, UI_FADE_TIME);
		
		if(time > 0)
			HideMessage(time);
	}
	
	public void HideMessage(float time = 0) {
		hideMessageEnumerator = HideMessage_Internal(time);
		StartCoroutine(hideMessageEnumerator);
	}
	/// <summary>
	/// Uses scaled time, so a pending hide does not progress while the game is paused. The text is
	/// disabled once the fade-out has finished.
	/// </summary>
	private IEnumerator HideMessage_Internal(float time = 0) {
		yield return new WaitForSeconds(time);
		FadeTextOut(messageText, UI_FADE_TIME);
		yield return new WaitForSeconds (UI_FADE_TIME);
		messageText.enabled = false;
	}
	
	public void ToggleDebugScore() {
		// Shows the debug score text only while GameState.debugScore is on.
		scoreDebugText.gameObject.SetActive(GameState.debugScore);
	}
}
