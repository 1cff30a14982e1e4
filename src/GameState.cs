using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Prime31;

/// <summary>
/// Persistent game state, created once with the data its scene gives it and kept across scenes:
/// the level list and the per-chapter tables, the registries that scene objects add themselves
/// to, level flow, saved progress and settings, strings, colour tweens and platform services.
/// </summary>
public class GameState : LittleMissBehaviour
{
	public const string VERSION = "1.0";
	const string SAVE_KEY = "saveData";
	const string SIGN_IN_PREF = "googlePlay_shouldSignIn";
	const int RETRIES_BEFORE_SKIP = 3;

	const string ACHIEVEMENT_BLUE_STAR = "achievement_blue_star";
	const string ACHIEVEMENT_NO_PRUNING = "achievement_no_pruning";
	const string ACHIEVEMENT_SHARE_INFECTION = "achievement_share_infection";

	public static GameState Instance { get; private set; }

	//--------------------
	// Flags
	//--------------------
	public static bool DEMO_MODE;
	public static bool DEBUG_MODE;
	public static bool debugCollision;
	public static bool debugScore;
	public static bool showTitle = true;
	public static bool showConstellation;
	public static bool skipIntroTransition;
	public static bool isRestart;
	public static bool allowSkipIntroLevel;
	public static bool firstTimePruned;
	public static bool firstTimeDragged;
	public static int flowerSoundVariant;
	public static int numTimesUsedManualCam;
	public static List<int> replantTutorialPromptLevels = new List<int>();
	/// <summary>
	/// Per level index: the number of secret nodes; above 0 means the level has a secret.
	/// </summary>
	public static int[] levelIndexToSecretNodes = new int[0];

	//--------------------
	// Scene data
	//--------------------
	[Header("LEVELS")]
	public string mainMenuLevel = "MainMenu";
	/// <summary>
	/// Scene names in play order.
	/// </summary>
	public string[] levels;
	public string[] levelTitles;
	/// <summary>
	/// Index of the first level of each chapter.
	/// </summary>
	public int[] chapterFirstLevels;
	public string civEndLevel = "CivEnding";

	[Header("PER CHAPTER")]
	public float[] perChapterGrowthRates;
	public float[] perChapterGrowthNodeBoostRate;
	public float[] perChapterTreenglishFactor;

	//--------------------
	// Registries
	//--------------------
	[HideInInspector] public List<Tree> trees = new List<Tree>();
	[HideInInspector] public List<Fruit> fruit = new List<Fruit>();
	[HideInInspector] public List<TreeNode> treeNodes = new List<TreeNode>();
	[HideInInspector] public List<Obstacle> obstacles = new List<Obstacle>();
	[HideInInspector] public List<GrowthNode> growthNodes = new List<GrowthNode>();
	[HideInInspector] public List<Trigger> triggers = new List<Trigger>();
	[HideInInspector] public List<Gate> gates = new List<Gate>();
	[HideInInspector] public List<AttractNode> attractNodes = new List<AttractNode>();
	[HideInInspector] public List<BadNode> badNodes = new List<BadNode>();
	[HideInInspector] public List<RockNode> rockNodes = new List<RockNode>();
	[HideInInspector] public List<Grass> grass = new List<Grass>();
	[HideInInspector] public List<LevelTransitionScale> levelTransitionScaleNodes = new List<LevelTransitionScale>();
	[HideInInspector] public Player player;
	[HideInInspector] public Tree activeTree;
	[HideInInspector] public Tree whiteTree;

	//--------------------
	// Level flow
	//--------------------
	[HideInInspector] public int levelIndex;
	[HideInInspector] public int chapterIndex;
	[HideInInspector] public int lastChapterIndex;
	[HideInInspector] public int cameFromLevelIndex = -1;
	/// <summary>
	/// The level loaded through LoadLevel; negative when the scene was not.
	/// </summary>
	[HideInInspector] public int activeLevelIndex = -1;
	[HideInInspector] public bool justSignedInToIntro;
	[HideInInspector] public bool languageChangedThisFrame;

	[HideInInspector] public GameSaveData saveData;
	[HideInInspector] public Diffusion diffusion;

	int[] retries;
	bool signedIn;
	bool audioMuteApplied = true;
	Bounds cachedTreeBounds;
	int cachedTreeBoundsFrame = -1;
	Dictionary<GameObject, IEnumerator> colorLerps = new Dictionary<GameObject, IEnumerator>();

	//--------------------
	// Setup
	//--------------------
	void Awake()
	{
		if (Instance != null && Instance != this)
		{
			Destroy(gameObject);
			return;
		}
		Instance = this;
		DontDestroyOnLoad(gameObject);

		retries = new int[levels.Length];
		LoadSave();
		// a player who signed in stays signed in from one start to the next
		if (PlayerPrefs.GetInt(SIGN_IN_PREF, 0) == 1) GooglePlay_SignIn(false);

		StringManager.OnLoadStrings += OnStringsLoaded;
		StringManager.LoadStrings(Application.systemLanguage);
		StringManager.SetReplacement("[BTN_BACK]", StringManager.GetString("backButtonName"));
		StringManager.ProcessStringReplacements();

		diffusion = gameObject.AddComponent<Diffusion>();
		AndroidSocialGate.OnShareIntentCallback += OnShareClosed;
	}

	void OnDestroy()
	{
		if (Instance != this) return;
		StringManager.OnLoadStrings -= OnStringsLoaded;
		AndroidSocialGate.OnShareIntentCallback -= OnShareClosed;
	}

	void OnStringsLoaded()
	{
		languageChangedThisFrame = true;
		if (gameObject.activeInHierarchy) StartCoroutine(ClearLanguageChanged());
	}

	IEnumerator ClearLanguageChanged()
	{
		yield return new WaitForEndOfFrame();
		languageChangedThisFrame = false;
	}

	void OnShareClosed(bool shared, string package)
	{
		if (!shared) diffusion.Cancelled();
	}

	void OnLevelWasLoaded()
	{
		StartCoroutine(ClearLoadFlags());
	}

	/// <summary>
	/// The flags for the new level are read by its scripts' Start; they are cleared once the
	/// first frame has run.
	/// </summary>
	IEnumerator ClearLoadFlags()
	{
		yield return null;
		skipIntroTransition = false;
		isRestart = false;
	}

	void LateUpdate()
	{
		ApplyAudioSettings();
		// the camera's line renderer draws (and expires) the collision lines while they are on
		if (DEBUG_MODE && LevelState.Instance != null && LevelState.Instance.camController != null)
		{
			LevelState.Instance.camController.lineRenderer.enabled = debugCollision;
		}
	}

	//--------------------
	// Level list
	//--------------------
	int LoadedLevel()
	{
		return Array.IndexOf(levels, Application.loadedLevelName);
	}

	public int GetChapter(int index)
	{
		int chapter = 0;
		for (int c = 0; c < chapterFirstLevels.Length; c++)
		{
			if (index >= chapterFirstLevels[c]) chapter = c;
		}
		return chapter;
	}

	int ChapterEnd(int chapter)
	{
		return chapter + 1 < chapterFirstLevels.Length ? chapterFirstLevels[chapter + 1] : levels.Length;
	}

	bool IsLastLevelOfChapter(int index)
	{
		return index == ChapterEnd(GetChapter(index)) - 1;
	}

	public bool IsLevelMainMenu() { return Application.loadedLevelName == mainMenuLevel; }
	public bool IsPlayingLevel() { return LoadedLevel() >= 0; }
	public bool IsFirstLevel() { return LoadedLevel() == 0; }
	public bool IsLastLevel() { return levels.Length > 0 && LoadedLevel() == levels.Length - 1; }
	public bool IsCivEnd() { return Application.loadedLevelName == civEndLevel; }

	public string GetLevelText(int index)
	{
		return index >= 0 && index < levelTitles.Length ? levelTitles[index] : "";
	}

	public void DebugLevelNames()
	{
		for (int i = 0; i < levels.Length; i++)
		{
			Debug.Log("Level " + i + " (chapter " + (GetChapter(i) + 1) + "): " + levels[i] + " - " + GetLevelText(i));
		}
	}

	//--------------------
	// Level flow
	//--------------------
	void LoadScene(string scene)
	{
		trees.Clear();
		fruit.Clear();
		treeNodes.Clear();
		obstacles.Clear();
		growthNodes.Clear();
		triggers.Clear();
		gates.Clear();
		attractNodes.Clear();
		badNodes.Clear();
		rockNodes.Clear();
		grass.Clear();
		levelTransitionScaleNodes.Clear();
		player = null;
		activeTree = whiteTree = null;
		Time.timeScale = 1f;
		Application.LoadLevel(scene);
	}

	public void LoadLevel(int index)
	{
		isRestart = index == levelIndex && LoadedLevel() == index;
		if (IsLevelMainMenu()) lastChapterIndex = GetChapter(index);
		levelIndex = activeLevelIndex = index;
		chapterIndex = GetChapter(index);
		LoadScene(levels[index]);
	}

	/// <summary>
	/// instant skips the next level's intro transition; quickNav steps through the list without
	/// stopping at the planet; exitToMenu returns to the planet.
	/// </summary>
	public void NextLevel(bool instant, bool quickNav, bool exitToMenu)
	{
		skipIntroTransition = instant;
		bool chapterDone = IsLastLevelOfChapter(levelIndex);
		if (!quickNav && (exitToMenu || chapterDone))
		{
			cameFromLevelIndex = levelIndex;
			lastChapterIndex = chapterIndex;
			if (levelIndex + 1 < levels.Length)
			{
				levelIndex++;
				chapterIndex = GetChapter(levelIndex);
			}
			LoadScene(mainMenuLevel);
			return;
		}
		if (levelIndex + 1 < levels.Length) LoadLevel(levelIndex + 1);
		else LoadLevelSelect(false);
	}

	public void PrevLevel(bool instant)
	{
		skipIntroTransition = instant;
		if (levelIndex > 0) LoadLevel(levelIndex - 1);
	}

	public void FirstLevel()
	{
		LoadLevel(0);
	}

	/// <summary>
	/// Back to the planet: abandoned from the pause menu (true) or at the end of the game (false).
	/// </summary>
	public void LoadLevelSelect(bool abandoned)
	{
		cameFromLevelIndex = abandoned ? -1 : levelIndex;
		lastChapterIndex = chapterIndex;
		LoadScene(mainMenuLevel);
	}

	public bool CanCycleLevel(int amt)
	{
		int next = levelIndex + amt;
		return next >= 0 && next < levels.Length;
	}

	public void CycleLevelIndex(int amt)
	{
		if (CanCycleLevel(amt)) levelIndex += amt;
	}

	/// <summary>
	/// The first level of the chapter not yet completed or skipped, or its first level.
	/// </summary>
	public int GetChapterNextLevel(int chapter)
	{
		for (int i = chapterFirstLevels[chapter]; i < ChapterEnd(chapter); i++)
		{
			if (saveData.levelStates[i] == LEVEL_STATE.UNPLAYED) return i;
		}
		return chapterFirstLevels[chapter];
	}

	public bool CameFromLastLevel()
	{
		return cameFromLevelIndex >= 0 && cameFromLevelIndex == levels.Length - 1;
	}

	public bool ShouldDirectBackToMain()
	{
		return IsLastLevelOfChapter(levelIndex) || showConstellation;
	}

	public void UpdateRetries()
	{
		if (levelIndex < 0 || levelIndex >= retries.Length) return;
		retries[levelIndex]++;
		if (ShouldShowSkip() && GameGUI.Instance != null) GameGUI.Instance.SkipLevelPrompt();
	}

	public bool ShouldShowSkip()
	{
		if (!IsPlayingLevel() || LevelState.Instance == null || !LevelState.Instance.canSkip) return false;
		if (IsFirstLevel() || IsLevelCompleted(-1)) return false;
		return retries[levelIndex] >= RETRIES_BEFORE_SKIP;
	}

	public void TrailerMode()
	{
		LevelState.Instance.isTrailer = true;
		if (GameGUI.Instance != null) GameGUI.Instance.ToggleHUD(false);
	}

	//--------------------
	// Progress
	//--------------------
	void LoadSave()
	{
		try
		{
			saveData = PlayerPrefsSerializer.Load<GameSaveData>(SAVE_KEY);
		}
		catch (Exception e)
		{
			Debug.LogWarning("Could not read the save, starting fresh: " + e.Message);
			saveData = null;
		}
		if (saveData == null) saveData = new GameSaveData();
		FitSave();
	}

	/// <summary>
	/// Makes the saved arrays match the level list, keeping what they hold.
	/// </summary>
	void FitSave()
	{
		if (saveData.levelStates == null) saveData.levelStates = new LEVEL_STATE[0];
		if (saveData.levelSecretStates == null) saveData.levelSecretStates = new int[0];
		Array.Resize(ref saveData.levelStates, levels.Length);
		Array.Resize(ref saveData.levelSecretStates, levels.Length);
	}

	public void Save()
	{
		saveData.gameVersion = VERSION;
		PlayerPrefsSerializer.Save(SAVE_KEY, saveData);
	}

	public string GetVersion()
	{
		return "v" + VERSION;
	}

	/// <summary>
	/// Records the current level as completed, or as skipped; a completed level stays completed.
	/// Completing the last level finishes the game.
	/// </summary>
	public void UpdateLevelState(bool skipped = false)
	{
		if (levelIndex < 0 || levelIndex >= levels.Length) return;
		if (!skipped) saveData.levelStates[levelIndex] = LEVEL_STATE.COMPLETED;
		else if (saveData.levelStates[levelIndex] != LEVEL_STATE.COMPLETED) saveData.levelStates[levelIndex] = LEVEL_STATE.SKIPPED;
		if (!skipped && levelIndex == levels.Length - 1) saveData.finishedGame = true;
		Save();
	}

	public bool IsLevelCompleted(int index)
	{
		if (index == -1) index = levelIndex;
		return index >= 0 && index < levels.Length && saveData.levelStates[index] == LEVEL_STATE.COMPLETED;
	}

	/// <summary>
	/// The first chapter is always open; another opens once every level before it is completed
	/// or skipped, or when the game is finished.
	/// </summary>
	public bool IsChapterUnlocked(int chapter)
	{
		if (chapter <= 0 || HasFinishedGame()) return true;
		if (chapter >= chapterFirstLevels.Length) return false;
		for (int i = 0; i < chapterFirstLevels[chapter]; i++)
		{
			if (saveData.levelStates[i] == LEVEL_STATE.UNPLAYED) return false;
		}
		return true;
	}

	public int GetLastUnlockedChapter()
	{
		int last = 0;
		for (int c = 0; c < chapterFirstLevels.Length; c++)
		{
			if (IsChapterUnlocked(c)) last = c;
		}
		return last;
	}

	public bool HasFinishedGame()
	{
		return saveData.finishedGame;
	}

	public bool HasSecret(int index)
	{
		if (index == -1) index = levelIndex;
		return index >= 0 && index < levelIndexToSecretNodes.Length && levelIndexToSecretNodes[index] > 0;
	}

	public bool HasFoundSecret(int index)
	{
		if (index == -1) index = levelIndex;
		return index >= 0 && index < levels.Length && saveData.levelSecretStates[index] > 0;
	}

	/// <summary>
	/// Records this level's secret; called every fixed step while the secret goal holds, it saves
	/// only the first time.
	/// </summary>
	public void FoundSecret()
	{
		if (!HasSecret(-1) || HasFoundSecret(-1)) return;
		saveData.levelSecretStates[levelIndex] = 1;
		Save();
	}

	public bool HasFoundAllSecrets()
	{
		for (int i = 0; i < levels.Length; i++)
		{
			if (HasSecret(i) && !HasFoundSecret(i)) return false;
		}
		return true;
	}

	public void GetAllBlueStarsExceptOne()
	{
		int lastSecret = -1;
		for (int i = 0; i < levels.Length; i++)
		{
			if (!HasSecret(i)) continue;
			saveData.levelSecretStates[i] = 1;
			lastSecret = i;
		}
		if (lastSecret >= 0) saveData.levelSecretStates[lastSecret] = 0;
		Save();
	}

	public void UnlockAll()
	{
		for (int i = 0; i < levels.Length; i++)
		{
			if (saveData.levelStates[i] == LEVEL_STATE.UNPLAYED) saveData.levelStates[i] = LEVEL_STATE.COMPLETED;
		}
		Save();
		if (ChapterPlanet.Instance != null) ChapterPlanet.Instance.Refresh();
	}

	/// <summary>
	/// Wipes the progress (the sound settings stay) and returns to the planet's first chapter.
	/// </summary>
	public void ResetProgress()
	{
		GameSaveData fresh = new GameSaveData();
		fresh.musicToggle = saveData.musicToggle;
		fresh.sfxToggle = saveData.sfxToggle;
		saveData = fresh;
		FitSave();
		Save();
		retries = new int[levels.Length];
		levelIndex = chapterIndex = lastChapterIndex = 0;
		cameFromLevelIndex = -1;
		showTitle = showConstellation = false;
		LoadScene(mainMenuLevel);
	}

	//--------------------
	// Settings
	//--------------------
	public void GUI_ToggleMusic()
	{
		saveData.musicToggle = !saveData.musicToggle;
		audioMuteApplied = false;
		Save();
	}

	public void GUI_ToggleSFX()
	{
		saveData.sfxToggle = !saveData.sfxToggle;
		audioMuteApplied = false;
		Save();
	}

	/// <summary>
	/// Mutes the music or the effects that the settings turn off. Sources keep appearing while a
	/// setting is off, so the pass repeats every frame until both are on again.
	/// </summary>
	void ApplyAudioSettings()
	{
		if (audioMuteApplied && saveData.musicToggle && saveData.sfxToggle) return;
		AudioSource music = Music.Instance != null ? Music.Instance.audio : null;
		foreach (AudioSource source in FindObjectsOfType<AudioSource>())
		{
			source.mute = source == music ? !saveData.musicToggle : !saveData.sfxToggle;
		}
		audioMuteApplied = true;
	}

	//--------------------
	// Colour tweens
	//--------------------
	public void ColorTo(GameObject obj, Color color, float time)
	{
		StopColorLerp(obj);
		SpriteRenderer sprite = obj.GetComponent<SpriteRenderer>();
		Graphic graphic = obj.GetComponent<Graphic>();
		if (sprite == null && graphic == null) return;
		Color from = sprite != null ? sprite.color : graphic.color;
		StartColorLerp(obj, ColorLerp(obj, from, color, time, c => { if (sprite != null) sprite.color = c; else graphic.color = c; }));
	}

	/// <summary>
	/// Sets the colour, then tweens back to the one the object had.
	/// </summary>
	public void ColorFrom(GameObject obj, Color color, float time)
	{
		StopColorLerp(obj);
		SpriteRenderer sprite = obj.GetComponent<SpriteRenderer>();
		Graphic graphic = obj.GetComponent<Graphic>();
		if (sprite == null && graphic == null) return;
		Color to = sprite != null ? sprite.color : graphic.color;
		if (sprite != null) sprite.color = color; else graphic.color = color;
		ColorTo(obj, to, time);
	}

	/// <summary>
	/// Tweens a branch's vertex colours through the branch, so its own colour follows.
	/// </summary>
	public void ColorToBranch(GameObject obj, Color color, float time, ref Color32[] meshColors, MeshFilter meshFilter, TreeBranch branch)
	{
		StopColorLerp(obj);
		Color from = meshColors != null && meshColors.Length > 0 ? (Color)meshColors[0] : color;
		StartColorLerp(obj, ColorLerp(obj, from, color, time, branch.SetColor));
	}

	public void StopColorLerp(GameObject obj)
	{
		IEnumerator running;
		if (colorLerps.TryGetValue(obj, out running))
		{
			StopCoroutine(running);
			colorLerps.Remove(obj);
		}
	}

	void StartColorLerp(GameObject obj, IEnumerator lerp)
	{
		colorLerps[obj] = lerp;
		StartCoroutine(lerp);
	}

	IEnumerator ColorLerp(GameObject obj, Color from, Color to, float time, Action<Color> set)
	{
		for (float t = 0f; t < time; t += Time.deltaTime)
		{
			if (obj == null) break;
			set(Color.Lerp(from, to, t / time));
			yield return null;
		}
		if (obj != null) set(to);
		colorLerps.Remove(obj);
	}

	//--------------------
	// Trees
	//--------------------
	public Bounds GetTotalTreeBounds()
	{
		Bounds total = new Bounds();
		bool any = false;
		foreach (Tree tree in trees)
		{
			if (tree == null || tree.isDecaying || !tree.IsPlanted()) continue;
			Bounds b = tree.GetCamBounds();
			if (!any) total = b;
			else total.Encapsulate(b);
			any = true;
		}
		return total;
	}

	public Bounds GetCachedTotalTreeBounds()
	{
		if (cachedTreeBoundsFrame != Time.frameCount)
		{
			cachedTreeBounds = GetTotalTreeBounds();
			cachedTreeBoundsFrame = Time.frameCount;
		}
		return cachedTreeBounds;
	}

	/// <summary>
	/// True while the game is paused: per-frame work waits.
	/// </summary>
	public bool ShouldSleep()
	{
		return Time.timeScale == 0f;
	}

	public bool TreesInfected()
	{
		foreach (Tree tree in trees)
		{
			if (tree.parms.isRed) continue;
			foreach (TreeBranch branch in tree.GetTreeBranches())
			{
				if (branch == null) break;
				if (branch.infected) return true;
			}
		}
		return false;
	}

	public bool IsWidescreen()
	{
		return Screen.width > Screen.height;
	}

	//--------------------
	// Services
	//--------------------
	public bool GooglePlay_IsConnected()
	{
		return signedIn && Social.localUser.authenticated;
	}

	/// <summary>
	/// fromSettings: the settings button asked; otherwise the game did, at the start or at the
	/// prompt at the end of the first level.
	/// </summary>
	public void GooglePlay_SignIn(bool fromSettings)
	{
		Debug.Log("Google Play sign-in from " + (fromSettings ? "settings" : "the game"));
		Social.localUser.Authenticate(success =>
		{
			signedIn = success;
			if (success) PlayerPrefs.SetInt(SIGN_IN_PREF, 1);
		});
	}

	public void GooglePlay_SignOut()
	{
		signedIn = false;
		PlayerPrefs.SetInt(SIGN_IN_PREF, 0);
	}

	public void GooglePlay_ShowAchievements()
	{
		if (GooglePlay_IsConnected()) Social.ShowAchievementsUI();
	}

	void ReportAchievement(string id, double progress)
	{
		if (GooglePlay_IsConnected()) Social.ReportProgress(id, progress, null);
	}

	public void GooglePlay_UnlockAchievement_BlueStar() { ReportAchievement(ACHIEVEMENT_BLUE_STAR, 100.0); }
	public void GooglePlay_UnlockAchievement_NoPruning() { ReportAchievement(ACHIEVEMENT_NO_PRUNING, 100.0); }

	/// <summary>
	/// complete: the achievement is done; otherwise one more infection was passed on.
	/// </summary>
	public void GooglePlay_UpdateAchievement_ShareInfection(bool complete)
	{
		ReportAchievement(ACHIEVEMENT_SHARE_INFECTION, complete ? 100.0 : 1.0);
	}

	public void Android_ConfirmQuitGame()
	{
		AndroidDialog dialog = AndroidDialog.Create(StringManager.GetString("quitTitle"), StringManager.GetString("quitMessage"));
		dialog.ActionComplete += result =>
		{
			if (result == AndroidDialogResult.YES) Application.Quit();
		};
	}
}
