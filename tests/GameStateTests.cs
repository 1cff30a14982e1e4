/*
 * Checks the game-wide state held by GameState: a single instance across scene loads, progress and
 * settings saved to PlayerPrefs and read back on a later start, chapter unlocking, skips, chapter
 * transitions, secrets and the quit prompt. A second TestGame.Start with the same prefs folder
 * acts as a relaunch.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class GameStateTests
{
	[Fact]
	public void StartCreatesOneGameStateKeptAcrossScenesAndFadesTheMenuIn()
	{
		Shell shell = TestGame.Start();
		GameState gs = GameState.Instance;
		Assert.Equal("MainMenu", Application.loadedLevelName);
		// The menu starts faded out. The title sequence is running at 3 seconds, and by 8 seconds
		// the fade is gone and the main group is fully shown.
		Assert.True(iTween.CameraFadeAlpha > 0.9f);
		shell.Wait(3f);
		Assert.True(MainGUI.Instance.isTitleSequence);
		shell.Wait(5f);
		Assert.Equal(0f, iTween.CameraFadeAlpha);
		Assert.False(MainGUI.Instance.isTitleSequence);
		Assert.Equal(1f, MainGUI.Instance.mainGroup.alpha);
		gs.LoadLevel(2);
		shell.Frames(2);
		Assert.Equal("Rocks01", Application.loadedLevelName);
		Assert.Same(gs, GameState.Instance);
		Assert.Single(Object.FindObjectsOfType<GameState>());
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void ProgressAndSettingsComeBackAfterARestart()
	{
		// A new Guid in "N" format, 32 hex digits with no hyphens, names the folder, so each run
		// gets a save of its own.
		string prefs = Path.Combine(Path.GetTempPath(), "game-tests", System.Guid.NewGuid().ToString("N"));
		TestGame.Start(prefs);
		GameState.Instance.levelIndex = 2;
		GameState.Instance.UpdateLevelState();
		GameState.Instance.levelIndex = 3;
		// Level 2 is updated without an argument and level 3 with true. After the relaunch they
		// read back as completed and SKIPPED.
		GameState.Instance.UpdateLevelState(true);
		GameState.Instance.GUI_ToggleSFX();

		TestGame.Start(prefs);
		GameState gs = GameState.Instance;
		Assert.True(gs.IsLevelCompleted(2));
		Assert.Equal(LEVEL_STATE.SKIPPED, gs.saveData.levelStates[3]);
		Assert.False(gs.IsLevelCompleted(3));
		Assert.False(gs.saveData.sfxToggle);
		Assert.True(gs.saveData.musicToggle);
	}

	[Fact]
	public void AnUnreadableSaveStartsFresh()
	{
		string prefs = Path.Combine(Path.GetTempPath(), "game-tests", System.Guid.NewGuid().ToString("N"));
		PlayerPrefs.Folder = prefs;
		// Stores text that is not a save under the saveData key. The game must still reach the
		// menu, log the warning and hold one fresh state per level.
		PlayerPrefs.SetString("saveData", "not a save");
		Shell shell = TestGame.Start(prefs);
		shell.Wait(1f);
		Assert.Equal("MainMenu", Application.loadedLevelName);
		Assert.False(GameState.Instance.HasFinishedGame());
		Assert.Equal(Scenes.Levels.Length, GameState.Instance.saveData.levelStates.Length);
		Assert.Contains(TestGame.Log, l => l.StartsWith("Warning: Could not read the save"));
	}

	[Fact]
	public void ChaptersUnlockWhenThePreviousOneIsDoneOrTheGameFinished()
	{
		TestGame.Start();
		GameState gs = GameState.Instance;
		Assert.True(gs.IsChapterUnlocked(0));
		Assert.False(gs.IsChapterUnlocked(1));
		// A skipped level 3 still unlocks chapter 1, whose next level is 5. Once the game is
		// finished, the last unlocked chapter is 4.
		for (int i = 0; i < 5; i++) gs.saveData.levelStates[i] = i == 3 ? LEVEL_STATE.SKIPPED : LEVEL_STATE.COMPLETED;
		Assert.True(gs.IsChapterUnlocked(1));
		Assert.False(gs.IsChapterUnlocked(2));
		Assert.Equal(1, gs.GetLastUnlockedChapter());
		Assert.Equal(5, gs.GetChapterNextLevel(1));
		gs.saveData.finishedGame = true;
		Assert.Equal(4, gs.GetLastUnlockedChapter());
	}

	[Fact]
	public void ReplantingOftenOffersTheSkipAndTakingItRecordsASkip()
	{
		Shell shell = TestGame.StartLevel("Rocks01");
		for (int i = 0; i < 4; i++)
		{
			TestGame.Plant(shell);
			shell.Wait(2.5f);
		}
		Assert.True(GameState.Instance.ShouldShowSkip());
		shell.Wait(2f);
		Assert.True(shell.Click("NextButton"));
		shell.Wait(5f);
		Assert.Equal(LEVEL_STATE.SKIPPED, GameState.Instance.saveData.levelStates[2]);
		Assert.Equal("Attract00", Application.loadedLevelName);
	}

	[Fact]
	public void TheLastLevelOfAChapterReturnsToThePlanetWhichTurnsToTheNextChapter()
	{
		Shell shell = TestGame.StartLevel("Light01");
		GameState gs = GameState.Instance;
		Assert.True(gs.ShouldDirectBackToMain());
		for (int i = 0; i < 5; i++) gs.saveData.levelStates[i] = LEVEL_STATE.COMPLETED;
		gs.NextLevel(false, false, false);
		shell.Frames(2);
		Assert.Equal("MainMenu", Application.loadedLevelName);
		Assert.Equal(1, gs.chapterIndex);
		Assert.Equal(0, gs.lastChapterIndex);
		Assert.Equal(5, gs.levelIndex);
		Assert.True(ChapterPlanet.Instance.transitioningToNewChapter);
		shell.Wait(17f);
		Assert.Equal(1, ChapterPlanet.Instance.GetCurrChapterIndex());
		// After 17 seconds the planet must face chapter 1, at a z angle of 70 to 74 degrees.
		Assert.InRange(ChapterPlanet.Instance.transform.eulerAngles.z, 70f, 74f);

		gs.LoadLevel(6);
		shell.Frames(2);
		Assert.False(gs.ShouldDirectBackToMain());
		gs.NextLevel(false, false, false);
		shell.Frames(2);
		Assert.Equal("Attract21", Application.loadedLevelName);
	}

	[Fact]
	public void ASecretIsRecordedAndSavedOnce()
	{
		TestGame.StartLevel("Light01");
		GameState gs = GameState.Instance;
		// Light01 is level 4, since the saved levelSecretStates[4] becomes 1. Here -1 stands for
		// the current level.
		Assert.True(gs.HasSecret(-1));
		gs.FoundSecret();
		Assert.True(gs.HasFoundSecret(-1));
		gs.saveData.finishedGame = true;
		gs.FoundSecret();
		// finishedGame was set after the first FoundSecret and still reads false from the save, so
		// the second call did not save again.
		Assert.False(PlayerPrefsSerializer.Load<GameSaveData>("saveData").finishedGame);
		Assert.Equal(1, PlayerPrefsSerializer.Load<GameSaveData>("saveData").levelSecretStates[4]);
	}

	[Fact]
	public void BackOnTheMenuAsksThenQuits()
	{
		Shell shell = TestGame.Start();
		shell.Wait(8f);
		shell.Key("Escape");
		shell.Frames(1);
		Assert.Contains(TestGame.Log, l => l.StartsWith("[dialog] Quit"));
		Assert.True(Application.QuitRequested);
	}
}
