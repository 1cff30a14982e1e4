/*
 * Drives the title and main menu screen. Awake hides or restyles scene objects from GameState's
 * title and constellation flags. Start runs a timed intro coroutine that fades the main, title and
 * chapter groups in through GameGUI. The public methods are UI callbacks that swap canvas groups
 * for the settings, credits and reset panels, and the isInSettings, isInCredits and isInReset
 * flags let Update map the Escape or Menu key to closing an open panel, or to a GameState quit
 * confirmation when none is open. Panel changes start SetMenuTransitioning, which, together with a
 * debounce timer, blocks the back key for half a second.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class MainGUI : LittleMissBehaviour 
{
	#region CONSTANTS
	const float                 	UI_FADE_TIME = .5f;
	/// <summary>
	/// Seconds the back key is ignored after a press, and how long SetMenuTransitioning holds
	/// isMenuTransitioning true.
	/// </summary>
	const float						BACK_BTN_DEBOUNCE_TIME = 0.5f;
	/// <summary>
	/// CheatButton_Up unlocks everything only when the hold lasted strictly longer than this many
	/// seconds.
	/// </summary>
	const float                 	CHEAT_BUTTON_HOLD_TIME = 6f;	
	#endregion
	#region PROPERTIES
	public CameraStart camStart;
	public CameraStart camStartGameFinished;
	/// <summary>
	/// Hidden at once when the title is skipped, otherwise after the title sequence's waits in
	/// Start.
	/// </summary>
	public GameObject planetCircle;	
	public CanvasGroup screenFadeGroup;
	public CanvasGroup loadingScreenGroup;

	[Header("MAIN GROUP")]
	public CanvasGroup mainGroup;
    public CanvasGroup titleGroup;
    public CanvasGroup chapterGroup;
	public Text chapterText;
	public Text versionText;
	public Image titleImage;
	public Sprite titleWhiteSprite;

	[Header("SETTINGS MENU")]
	public CanvasGroup 		settingsGroup;
	public CanvasGroup		resetProgressButtonGroup;
	public CanvasGroup 		resetProgressGroup;
	public Button 			settingsButton;
	public Button 			settingsCloseButton;	
	public Button 			settingsMusicButton;
	public Button 			settingsSFXButton;
	public Button 			googlePlayButton;
	public Button 			googlePlayAchievementsButton;
	public Button			windowsCloudSaveButton;
	public Sprite 			musicOnSprite;
	public Sprite 			musicOffSprite;
	public Sprite 			sfxOnSprite;
	public Sprite 			sfxOffSprite;
	
	[Header("CREDITS MENU")]
	public CanvasGroup		creditsGroup;
	#endregion
	#region FIELDS
	/// <summary>
	/// Update closes the settings panel on back only when neither credits nor reset is open.
	/// </summary>
	[HideInInspector] public bool 			                isInSettings;
	[HideInInspector] public bool							isInCredits;
	[HideInInspector] public bool							isInReset;
	/// <summary>
	/// True for BACK_BTN_DEBOUNCE_TIME after a menu change; Update ignores the back key meanwhile.
	/// </summary>
	[HideInInspector] public bool			                isMenuTransitioning;
	/// <summary>
	/// True only during the first timed wait of the title intro in Start.
	/// </summary>
	[HideInInspector] public bool							isTitleSequence;

	/// <summary>
	/// Time.time of the last cheat button press, compared on release.
	/// </summary>
	private float									cheatButtonStartTime = -1f;
	
	/// <summary>
	/// Layout x of the sign-in button, restored by FixedUpdate while connected; when disconnected
	/// the button is moved to x = 0.
	/// </summary>
	private float						        defaultGooglePlayButtonXPos;
	private Text 							        googlePlayButtonText;
	
	/// <summary>
	/// Counts down by frame time in Update; a back press sets it to 0.5 and further presses are
	/// ignored until it reaches zero or below.
	/// </summary>
	private float						        backButtonDebounceTimer = 0f;
	
	private bool							googlePlayIsConnected;
	#endregion
	#region SETTERS/GETTERS
	/// <summary>
	/// Set by the first MainGUI to run Awake; any later copy destroys its own game object before
	/// touching fields.
	/// </summary>
	public static MainGUI Instance { get; private set; }
	#endregion
	#region METHODS
	void Awake()
	{
        if( Instance != null && Instance != this )
        {
            Destroy(gameObject);
            return;
        }
		
		// setup the singleton
		Instance = this;

		// Cached before any repositioning so FixedUpdate can return the button to its layout
		// position.
		defaultGooglePlayButtonXPos = googlePlayButton.GetComponent<RectTransform>().anchoredPosition.x;
		googlePlayButtonText = googlePlayButton.GetComponent<Text>();

		if(!GameState.showTitle)
		{
			titleGroup.gameObject.SetActive(false);
			camStart.gameObject.SetActive(false);
			planetCircle.SetActive(false);
		}
		
		if(!GameState.showConstellation)
		{
			// The finished-game camera stays active only if the constellation is pending, or the
			// game is finished and the title is showing.
			if( ! GameState.Instance.HasFinishedGame() || !GameState.showTitle )
				camStartGameFinished.gameObject.SetActive(false);
		}
		
		CameraController.FadeInCamera(5f);
		
		// A finished game switches the title to its white sprite and the chapter text to white.
		if( GameState.Instance.HasFinishedGame() )
		{
			titleImage.sprite = titleWhiteSprite;
			chapterText.color = Color.white;
		}
	} // Awake
	
	/// <summary>
	/// SetupSettingsMenu runs first so the toggle sprites match saved settings before any group
	/// becomes visible.
	/// </summary>
	IEnumerator Start()
	{
		SetupSettingsMenu();
		
		// Title path: wait 8 s if the game is finished, else 5 s, then 0.5 s more, fade main in
		// over 1 s and title over 4 s; the title fade-out starts 6 s and one frame later.
		// Unfinished example: main starts fading at 5.5 s, title fade-out near 11.5 s.
		if(GameState.showTitle)
		{
			isTitleSequence = true;
			
			// Hide and lock the main menu until the intro fade-in.
			mainGroup.alpha = 0f;
			mainGroup.interactable = false;
			
			audio.Play();
			
			yield return new WaitForSeconds(GameState.Instance.HasFinishedGame() ? 8f : 5f);
			
			isTitleSequence = false;
			
			yield return new WaitForSeconds( UI_FADE_TIME );
			
			planetCircle.SetActive(false);
			
			GameGUI.Instance.FadeGroupIn(mainGroup, 1f );
			GameGUI.Instance.FadeGroupIn(titleGroup, 4f );

			yield return new WaitForEndOfFrame();
			
			// Once cleared, later runs of Awake and Start take the non-title paths.
			GameState.showTitle = false;
			
			yield return new WaitForSeconds(6f);
		
			FadeTitleOut();
		}
		else if ( GameState.showConstellation )
		{
			// Cleared at once so the constellation delay happens only once; the main menu then
			// waits 8 s before fading in.
			GameState.showConstellation = false;
			
			mainGroup.alpha = 0f;
			mainGroup.interactable = false;
			
			yield return new WaitForSeconds(8f);
			
			GameGUI.Instance.FadeGroupIn(mainGroup, 1f );
			
		}
		else
		{
			GameGUI.Instance.FadeGroupIn(mainGroup, 3f);
		}
		
		// All three paths meet here; the chapter label fades in 1.25 s later unless ChapterPlanet
		// reports a chapter transition.
		yield return new WaitForSeconds(1.25f);
		
		if ( ! ChapterPlanet.Instance.transitioningToNewChapter )
			GameGUI.Instance.FadeGroupIn(chapterGroup, 1.75f);
	} // Start
	
	void Update()
	{
		if( backButtonDebounceTimer > 0f )
			backButtonDebounceTimer -= Time.deltaTime;
		
		// The back key is handled only when no menu transition runs and the debounce timer is zero
		// or below.
		if( !isMenuTransitioning && backButtonDebounceTimer <= 0f ) 
		{									
			if( Input.GetKeyUp( KeyCode.Escape ) || Input.GetKeyUp( KeyCode.Menu ) )
			{	
				backButtonDebounceTimer = BACK_BTN_DEBOUNCE_TIME;
				
				// back button prioritizes closing GUI before quitting the game
				if( isInCredits )
				{	
					CloseCreditsMenu();
				}
				else if( isInReset )
				{
					CancelResetProgress();	
				}
				else if( isInSettings )
				{	
					CloseSettingsMenu();
				}
				
				// deal with confirm quit game if we are on the main screen (hit back button while main screen activated)
				else 
				{	
					// No panel open: lock the menu briefly and hand the quit confirmation to
					// GameState.
					StartCoroutine(SetMenuTransitioning());
					GameState.Instance.Android_ConfirmQuitGame();
				}
			}
		}
	}
	
	/// <summary>
	/// Polls the connection every physics step so the button label, position and achievements
	/// button follow GooglePlay_IsConnected.
	/// </summary>
	void FixedUpdate()
	{
		if(GameState.Instance.GooglePlay_IsConnected())
		{
			googlePlayButtonText.text = StringManager.GetString("signOutBtn");
			Util.SetPosX(googlePlayButton.GetComponent<RectTransform>(), defaultGooglePlayButtonXPos);
			googlePlayAchievementsButton.gameObject.SetActive(true);
		}
		else
		{
			googlePlayButtonText.text = StringManager.GetString("signInBtn");
			Util.SetPosX(googlePlayButton.GetComponent<RectTransform>(), 0);
			googlePlayAchievementsButton.gameObject.SetActive(false);
		}
	}

	// Public callback for external processes
	public void SetChapterFade(float alpha)
	{
		chapterGroup.alpha = alpha;
	}
	
	public void SetChapter(int index, bool fadeIn = false)
	{
		switch (index)
		{
		case 0:
			chapterText.text = "I";
			break;
		case 1:
			chapterText.text = "II";
			break;
		case 2:
			chapterText.text = "III";
			break;
		case 3:
			chapterText.text = "IV";
			break;
		case 4:
			chapterText.text = "V";
			break;
		}
		
		if ( fadeIn )
		{
			GameGUI.Instance.FadeGroupIn(chapterGroup, 1f);
		}
	}
	
	public void Hide()
	{
		// Deactivates the main group's object outright, whereas FadeOut animates it through
		// GameGUI.
		mainGroup.gameObject.SetActive(false);
	}

	public void FadeOut()
	{
		GameGUI.Instance.FadeGroupOut(mainGroup, UI_FADE_TIME);
	}
	
	public void FadeIn()
	{
		GameGUI.Instance.FadeGroupIn(mainGroup, UI_FADE_TIME); 
	}
	
	public void FadeTitleOut()
	{
		GameGUI.Instance.FadeGroupOut(titleGroup, 1.75f);
	}
	
	/// <summary>
	/// Shows both Google Play buttons; FixedUpdate then hides the achievements button while
	/// disconnected.
	/// </summary>
	private void SetupSettingsMenu()
	{
		versionText.text = GameState.Instance.GetVersion();

		settingsMusicButton.image.sprite = GameState.Instance.saveData.musicToggle ? musicOnSprite : musicOffSprite;
		settingsSFXButton.image.sprite = GameState.Instance.saveData.sfxToggle ? sfxOnSprite : sfxOffSprite;

		googlePlayButton.gameObject.SetActive(true);
		googlePlayAchievementsButton.gameObject.SetActive(true);
	}

	/// <summary>
	/// Overlapping runs each clear the flag after their own 0.5 s, so the first to finish releases
	/// the lock.
	/// </summary>
	IEnumerator SetMenuTransitioning()
	{
		isMenuTransitioning = true;
		yield return new WaitForSeconds(BACK_BTN_DEBOUNCE_TIME);
		isMenuTransitioning = false;
	}

	public void SettingsMenu()
	{
		GameGUI.Instance.PlayConfirmSound();
		// CloseSettingsMenu reverses these three fades.
		GameGUI.Instance.FadeGroupOut(mainGroup, UI_FADE_TIME);
		GameGUI.Instance.FadeGroupIn(settingsGroup, UI_FADE_TIME);
		GameGUI.Instance.FadeGroupIn(screenFadeGroup, UI_FADE_TIME);
		
		isInSettings = true;
		StartCoroutine(SetMenuTransitioning());
	}
	
	public void CloseSettingsMenu()
	{
		GameGUI.Instance.PlayCancelSound();
		GameGUI.Instance.FadeGroupIn(mainGroup, UI_FADE_TIME);
		GameGUI.Instance.FadeGroupOut(settingsGroup, UI_FADE_TIME);
		GameGUI.Instance.FadeGroupOut(screenFadeGroup, UI_FADE_TIME);
		
		isInSettings = false;
		StartCoroutine(SetMenuTransitioning());
	}

	/// <summary>
	/// Credits replace the settings panel rather than the main group, so closing them returns to
	/// settings.
	/// </summary>
	public void CreditsMenu()
	{
		isInCredits = true;
		GameGUI.Instance.PlayConfirmSound();
		GameGUI.Instance.FadeGroupOut(settingsGroup, UI_FADE_TIME);
		GameGUI.Instance.FadeGroupIn(creditsGroup, UI_FADE_TIME);
		StartCoroutine(SetMenuTransitioning());
	}
	
	public void CloseCreditsMenu()
	{
		isInCredits = false;
		GameGUI.Instance.PlayCancelSound();
		GameGUI.Instance.FadeGroupIn(settingsGroup, UI_FADE_TIME);
		GameGUI.Instance.FadeGroupOut(creditsGroup, UI_FADE_TIME);
		StartCoroutine(SetMenuTransitioning());
	}
	
	/// <summary>
	/// Swaps the reset button for its confirmation group; CancelResetProgress swaps them back.
	/// </summary>
	public void ResetProgressMenu()
	{
		isInReset = true;
		GameGUI.Instance.PlayConfirmSound();
		GameGUI.Instance.FadeGroupOut(resetProgressButtonGroup, UI_FADE_TIME);
		GameGUI.Instance.FadeGroupIn(resetProgressGroup, UI_FADE_TIME);
		StartCoroutine(SetMenuTransitioning());
	}
	
	/// <summary>
	/// Clears the flag and delegates to GameState without fading groups or locking the back key.
	/// </summary>
	public void ResetProgress()
	{
		isInReset = false;

		GameGUI.Instance.PlayConfirmSound();
		GameState.Instance.ResetProgress();
	}
	
	public void CancelResetProgress()
	{
		isInReset = false;
		GameGUI.Instance.PlayCancelSound();
		GameGUI.Instance.FadeGroupIn(resetProgressButtonGroup, UI_FADE_TIME);
		GameGUI.Instance.FadeGroupOut(resetProgressGroup, UI_FADE_TIME);
		StartCoroutine(SetMenuTransitioning());
	}

	public void ToggleUnlock()
	{
		GameGUI.Instance.PlayConfirmSound();
		GameState.Instance.UnlockAll();
	}
	
	public void ToggleMusic()
	{
		GameState.Instance.GUI_ToggleMusic();
		// Sprite and sound follow the value GameState holds after toggling: on plays confirm, off
		// plays cancel.
		settingsMusicButton.image.sprite = GameState.Instance.saveData.musicToggle ? musicOnSprite : musicOffSprite;
		if( GameState.Instance.saveData.musicToggle )
			GameGUI.Instance.PlayConfirmSound();
		else
			GameGUI.Instance.PlayCancelSound();
		
		StartCoroutine(ToggleMusic_Internal());
	}
	
	/// <summary>
	/// Disables the button for 0.5 s so a quick second tap cannot toggle again.
	/// </summary>
	IEnumerator ToggleMusic_Internal()
	{
		settingsMusicButton.interactable = false;
		yield return new WaitForSeconds(0.5f);
		settingsMusicButton.interactable = true;
	}
	
	public void ToggleSFX()
	{
		GameState.Instance.GUI_ToggleSFX();
		settingsSFXButton.image.sprite = GameState.Instance.saveData.sfxToggle ? sfxOnSprite : sfxOffSprite;
		if( GameState.Instance.saveData.sfxToggle )
			GameGUI.Instance.PlayConfirmSound();
		else
			GameGUI.Instance.PlayCancelSound();
		
		StartCoroutine(ToggleSFX_Internal());
	}
	
	IEnumerator ToggleSFX_Internal()
	{
		settingsSFXButton.interactable = false;
		yield return new WaitForSeconds(0.5f);
		settingsSFXButton.interactable = true;
	}
	
	// super special cheat button!
	public void CheatButton_Down()
	{
		cheatButtonStartTime = Time.time;
    }
	
	public void CheatButton_Up()
	{	
		// E.g. pressed at 10 s and released at 16.5 s gives 6.5 > 6, so everything unlocks;
		// release at exactly 16 s does not.
		if ( Time.time - cheatButtonStartTime > CHEAT_BUTTON_HOLD_TIME ) 
		{
			// UnlockAll may be buggy and broke things on iOS before, should test
			GameState.Instance.UnlockAll();
		}
    }
	
	public void BlueStarsCheat()
	{
		GameState.Instance.GetAllBlueStarsExceptOne();
	}
	
	public void TwitterJalmera()
	{
		StartCoroutine(OpenTwitter("dev_alpha"));
	}
	
	public void TwitterIxvatec()
	{
		StartCoroutine(OpenTwitter("dev_beta"));
	}
	
	public void TwitterPrinomex()
	{
		StartCoroutine(OpenTwitter("dev_gamma"));
	}
	
	IEnumerator OpenTwitter(string username)
	{
		// Opens the Twitter app profile for the given screen name; the coroutine ends at once.
		Application.OpenURL("twitter:///user?screen_name=" + username);
		
		yield break;
	}
	
	public void OpenAdditionalCredits()
	{
		Application.OpenURL("http://www.game.example/credits.html");
	}
	
	public void OpenQuaratec()
	{
		Application.OpenURL("http://www.studio.example");
	}
	
	public void GooglePlayConnect()
	{
		GameGUI.Instance.PlayConfirmSound();
		// FixedUpdate picks up the new connection state for the button label.
		if( GameState.Instance.GooglePlay_IsConnected() )
		{
			GameState.Instance.GooglePlay_SignOut();
		}
		else
		{	
			GameState.Instance.GooglePlay_SignIn(true);
		}
	}
	
	public void GooglePlayAchievements()
	{
		GameGUI.Instance.PlayConfirmSound();
		GameState.Instance.GooglePlay_ShowAchievements();
	}
	
	public void WindowsConnect()
	{
	}
	
	public void ToggleLoadingScreen( bool value )
	{
		// Does nothing when no loading group is assigned.
		if( loadingScreenGroup != null && loadingScreenGroup.gameObject != null )
			loadingScreenGroup.gameObject.SetActive(value);
	}
	#endregion
} // MainGUI
