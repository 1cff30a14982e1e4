/*
 * Tests of the main menu, driven through a Shell in the same way as the level tests. ReadyMenu
 * starts the game and waits 13 seconds before the menu is used. The tests cover turning the
 * chapter planet by dragging, tapping planet buttons, the settings toggles and screens, and the
 * sign-in button. The sign-in test passes a prefs path to both of its starts, so that state saved
 * during the first start is read again by the second.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
	static Shell ReadyMenu(string prefs = null)
	{
		Shell shell = TestGame.Start(prefs);
		// Waits 13 seconds before the menu is used; the tests below then drag, tap and click it.
		shell.Wait(13f);
		return shell;
	}

	/// <summary>
	/// Throws if no object has that name or it has no Text component.
	/// </summary>
	static string Label(string name)
	{
		return GameObject.Find(name).GetComponent<Text>().text;
	}

	[Fact]
	public void DraggingThePlanetTurnsToTheNearestUnlockedChapterAndTheMusicFollows()
	{
		Shell shell = ReadyMenu();
		// A drag from right to left along y = -4 turns the planet.
		shell.Drag(3f, -4f, -3f, -4f, 1f);
		shell.Wait(2f);
		// With only chapter 0 unlocked, the planet turns back to chapter 0, within ±5.1 degrees of
		// zero.
		Assert.Equal(0, ChapterPlanet.Instance.GetCurrChapterIndex());
		Assert.InRange(Mathf.DeltaAngle(0f, ChapterPlanet.Instance.transform.eulerAngles.z), -5.1f, 5.1f);

		// Marking the first five levels completed unlocks chapter 1. The planet then stops there
		// at about 72 degrees (between 70 and 74), and the chapter's music plays.
		for (int i = 0; i < 5; i++) GameState.Instance.saveData.levelStates[i] = LEVEL_STATE.COMPLETED;
		ChapterPlanet.Instance.Refresh();
		shell.Wait(13f);
		shell.Drag(3f, -4f, -3f, -4f, 1f);
		shell.Wait(2f);
		Assert.Equal(1, ChapterPlanet.Instance.GetCurrChapterIndex());
		Assert.InRange(ChapterPlanet.Instance.transform.eulerAngles.z, 70f, 74f);
		Assert.Equal("II", Label("ChapterText"));
		Assert.Equal("chapterMusic1", Music.Instance.audio.clip.name);
		Assert.True(Music.Instance.audio.isPlaying);
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void TappingTheChaptersButtonPlaysItsNextLevelAndOtherTapsDoNot()
	{
		Shell shell = ReadyMenu();
		GameState.Instance.saveData.levelStates[0] = LEVEL_STATE.COMPLETED;
		// PlanetButton2 belongs to a chapter that is still locked, so tapping it must leave the
		// game on MainMenu.
		Vector3 locked = GameObject.Find("PlanetButton2").transform.position;
		shell.Tap(locked.x, locked.y);
		shell.Wait(2f);
		Assert.Equal("MainMenu", Application.loadedLevelName);

		Vector3 button = GameObject.Find("PlanetButton1").transform.position;
		shell.Tap(button.x, button.y);
		Assert.Equal(0, ChapterPlanet.Instance.activePlanet.chapterIndex);
		shell.Wait(0.5f);
		Assert.True(MainGUI.Instance.mainGroup.alpha < 1f);
		shell.Wait(1.5f);
		// The tap starts level index 1, which is the Cutscene10 scene.
		Assert.Equal("Cutscene10", Application.loadedLevelName);
		Assert.Equal(1, GameState.Instance.levelIndex);
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void SettingsToggleSoundOpenScreensResetAndCheat()
	{
		Shell shell = ReadyMenu();
		GameState gs = GameState.Instance;
		Assert.True(shell.Click("SettingsButton"));
		shell.Wait(1f);
		Assert.True(shell.Click("MusicButton"));
		Assert.True(shell.Click("SoundButton"));
		shell.Wait(1f);
		Assert.False(gs.saveData.musicToggle);
		Assert.False(gs.saveData.sfxToggle);
		Assert.True(Music.Instance.audio.mute);
		Assert.True(GameGUI.Instance.GetComponent<AudioSource>().mute);
		// The music setting is saved to PlayerPrefs under "saveData" at once, as well as kept in
		// memory.
		Assert.False(PlayerPrefsSerializer.Load<GameSaveData>("saveData").musicToggle);
		Assert.True(shell.Click("MusicButton"));
		shell.Wait(1f);
		Assert.False(Music.Instance.audio.mute);
		// Turning the music back on leaves sound effects muted, because each toggle works on its
		// own.
		Assert.True(GameGUI.Instance.GetComponent<AudioSource>().mute);

		Assert.True(shell.Click("CreditsButton"));
		shell.Wait(1f);
		Assert.True(MainGUI.Instance.creditsGroup.gameObject.activeSelf);
		Assert.True(shell.Click("TwitterButton2"));
		Assert.True(shell.Click("StudioButton"));
		// The two link buttons log their links in the order they were clicked.
		Assert.Equal(new[] { "[url] twitter:///user?screen_name=dev_beta", "[url] http://www.studio.example" }, TestGame.Log.Where(l => l.StartsWith("[url]")));
		Assert.True(shell.Click("CreditsCloseButton"));
		shell.Wait(1f);
		Assert.False(MainGUI.Instance.creditsGroup.gameObject.activeSelf);

		Assert.True(shell.Click("UnlockAllButton"));
		// Unlock all makes chapter 4 the last unlocked chapter. The blue stars button marks secret
		// 4 as found without marking all secrets as found.
		Assert.Equal(4, gs.GetLastUnlockedChapter());
		Assert.True(shell.Click("BlueStarsButton"));
		Assert.True(gs.HasFoundSecret(4));
		Assert.False(gs.HasFoundAllSecrets());

		Assert.True(shell.Click("ResetProgressButton"));
		shell.Wait(1f);
		Assert.True(shell.Click("ResetConfirmButton"));
		shell.Wait(1f);
		Assert.Equal(0, GameState.Instance.GetLastUnlockedChapter());
		Assert.False(GameState.Instance.HasFoundSecret(4));
		// After the reset the chapters and secrets are back to their starting state, the music
		// toggle is on again and the main menu is reloaded.
		Assert.True(GameState.Instance.saveData.musicToggle);
		Assert.Equal("MainMenu", Application.loadedLevelName);
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void SigningInAndOutChangesTheButtonLastsToTheNextStartAndTheAchievementsShow()
	{
		// A unique folder under the temp path keeps the saved sign-in state to this test, while
		// both of its starts share it.
		string prefs = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests", System.Guid.NewGuid().ToString("N"));
		Shell shell = ReadyMenu(prefs);
		shell.Click("SettingsButton");
		shell.Wait(1f);
		Assert.Equal("Sign in", GameObject.Find("GooglePlayButton").GetComponent<Text>().text);
		// While signed out there is no achievements button.
		Assert.Null(Shell.FindButton("AchievementsButton"));
		Assert.True(shell.Click("GooglePlayButton"));

		shell = ReadyMenu(prefs);
		shell.Click("SettingsButton");
		shell.Wait(1f);
		Assert.Equal("Sign out", GameObject.Find("GooglePlayButton").GetComponent<Text>().text);
		Assert.True(shell.Click("AchievementsButton"));
		Assert.Equal("[social] show achievements", TestGame.Log.Last());
		Assert.True(shell.Click("GooglePlayButton"));
		shell.Wait(0.5f);
		Assert.Equal("Sign in", GameObject.Find("GooglePlayButton").GetComponent<Text>().text);
		// Signing out saves 0 under this key. The default of 1 makes the assertion fail if the key
		// was never written.
		Assert.Equal(0, PlayerPrefs.GetInt("googlePlay_shouldSignIn", 1));
	}
}
