/*
 * Story tests play the game's set pieces through a Shell: the first level and its sign-in prompt,
 * the cutscenes, the ending and credits, demo mode and the shakes. Each waits with TestGame.Until
 * for the next stage, so a stage that never comes fails the test at its time limit. Progress
 * checks use level indices, such as 0 for Intro and 17 for CivEnding, and the test fails on any
 * error logged during the run.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StoryTests
{
	[Fact]
	public void TheFirstLevelZoomsOnThePlantShowsTheHorizonAndAsksToSignInBeforeTheMenu()
	{
		Shell shell = TestGame.StartLevel("Intro");
		TestGame.Plant(shell);
		shell.Wait(4f);
		// Four seconds after planting, the camera has zoomed in on the plant to a size below 3.
		Assert.True(Camera.main.orthographicSize < 3f);
		// the scenery piece that stays at rest size here is at rest, on its own layer
		LevelTransitionScale hill = Object.FindObjectOfType<LevelTransitionScale>();
		Assert.False(hill.isTransitioning);
		Assert.Equal("Default", hill.spriteRenderer.sortingLayerName);
		Assert.True(TestGame.Until(shell, 40f, () => LevelState.Instance.HasWonLevel()));
		shell.Wait(2f);
		Assert.True(GameObject.Find("Horizon").activeInHierarchy);
		// Two seconds after the win the tree's energy is at 0.
		Assert.Equal(0f, GameState.Instance.trees[0].GetEnergy());
		Assert.True(TestGame.Until(shell, 5f, () => shell.Click("WinButton")));
		Assert.True(TestGame.Until(shell, 15f, () => GameGUI.Instance.signInScreenGroup.alpha == 1f));
		Assert.True(shell.Click("NotNowButton"));
		shell.Wait(2f);
		Assert.Equal("MainMenu", Application.loadedLevelName);
		// "Not now" saves 0 under the sign-in key, and the default of 1 means the key must have
		// been written. Intro is level index 0.
		Assert.Equal(0, PlayerPrefs.GetInt("googlePlay_shouldSignIn", 1));
		Assert.True(GameState.Instance.IsLevelCompleted(0));
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void TheFirstCutscenePlaysItsThreeShotsAndTwoTapsSkipIt()
	{
		Shell shell = TestGame.StartLevel("Cutscene10");
		Cutscene10 cut = Object.FindObjectOfType<Cutscene10>();
		Assert.True(cut.shots[0].activeSelf);
		// The shots change after about 6 seconds and again 5.5 seconds later.
		shell.Wait(6f);
		Assert.True(cut.shots[1].activeSelf);
		shell.Wait(5.5f);
		Assert.True(cut.shots[2].activeSelf);
		Assert.True(LevelState.Instance.isCutscene);
		Assert.True(TestGame.Until(shell, 20f, () => !LevelState.Instance.isCutscene));

		shell = TestGame.StartLevel("Cutscene10");
		cut = Object.FindObjectOfType<Cutscene10>();
		// The first skip click leaves shot 0 showing. A second click a second later jumps to the
		// last shot, ends the cutscene and sets the camera size to 9.
		Assert.True(shell.Click("SkipCutsceneButton"));
		Assert.True(cut.shots[0].activeSelf);
		shell.Wait(1f);
		Assert.True(shell.Click("SkipCutsceneButton"));
		shell.Wait(0.5f);
		Assert.True(cut.shots[2].activeSelf);
		Assert.False(LevelState.Instance.isCutscene);
		Assert.Equal(9f, Camera.main.orthographicSize, 0);
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void TheOtherCutscenesPlayTheirStepsAndHandBackOrMoveOn()
	{
		Shell shell = TestGame.StartLevel("Cutscene20");
		Assert.True(LevelState.Instance.isCutscene);
		// Cutscene20 brings a BadNode in within 8 seconds and hands control back to the player
		// within 4 seconds after that.
		Assert.True(TestGame.Until(shell, 8f, () => Object.FindObjectOfType<BadNode>() != null));
		Assert.True(TestGame.Until(shell, 4f, () => !LevelState.Instance.isCutscene));

		shell = TestGame.StartLevel("UndergroundStart");
		Assert.True(LevelState.Instance.isCutscene);
		Assert.True(TestGame.Until(shell, 12f, () => !LevelState.Instance.isCutscene));
		// UndergroundStart ends its cutscene, clears its falling petal and brings the HUD back to
		// full alpha, one after another.
		Assert.True(TestGame.Until(shell, 3f, () => GameObject.Find("FallingPetal") == null));
		Assert.True(TestGame.Until(shell, 3f, () => GameGUI.Instance.inGameGroup.alpha == 1f));
		Assert.True(shell.Click("MenuButton"));

		// Winning either of these levels leads back to the main menu within 30 seconds.
		foreach (string level in new[] { "PreEnd", "RedsEnd" })
		{
			shell = TestGame.StartLevel(level);
			TestGame.Plant(shell);
			Assert.True(TestGame.Until(shell, 40f, () => LevelState.Instance.HasWonLevel()));
			Assert.True(TestGame.Until(shell, 5f, () => shell.Click("WinButton")));
			Assert.True(TestGame.Until(shell, 30f, () => Application.loadedLevelName == "MainMenu"));
		}
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void TheEndingExplodesAtTwoFlowersClimbsToTheStarsRollsTheCreditsAndFinishesTheGame()
	{
		Shell shell = TestGame.StartLevel("CivEnding");
		TestGame.Plant(shell);
		Assert.True(TestGame.Until(shell, 30f, () => GameState.Instance.player.fruitScore >= 2));
		bool lost = false;
		// The lambda sets lost on every poll, so a loss that happens and is then cleared before
		// the Thanks scene still fails the test.
		Assert.True(TestGame.Until(shell, 30f, () =>
		{
			lost |= LevelState.Instance.lostLevel;
			return Application.loadedLevelName == "Thanks";
		}));
		Assert.False(lost);
		Assert.True(GameState.Instance.IsLevelCompleted(17));
		// After the Thanks scene loads, the scene comes down to one tree, the first star is
		// touched and the credits appear, each within its own time limit.
		Assert.True(TestGame.Until(shell, 30f, () => GameState.Instance.trees.Count == 1));
		Assert.True(TestGame.Until(shell, 40f, () => LevelState.Instance.postCivTouchedFirstStar));
		Assert.True(TestGame.Until(shell, 40f, () => GameObject.Find("CreditsGroup1") != null));
		Assert.True(GameState.Instance.HasFinishedGame());
		// Two skip clicks, one second apart, end the credits and return to the main menu.
		Assert.True(shell.Click("SkipCutsceneButton"));
		shell.Wait(1f);
		Assert.True(shell.Click("SkipCutsceneButton"));
		Assert.True(TestGame.Until(shell, 5f, () => Application.loadedLevelName == "MainMenu"));
		shell.Wait(2f);
		// Once the game is finished, the menu shows the finished-only object, hides the
		// unfinished-only one and shows the planet's ending.
		Assert.NotNull(GameObject.Find("GameFinishedObject"));
		Assert.Null(GameObject.Find("UnfinishedOnlyObject"));
		Assert.True(ChapterPlanet.Instance.gameEnding.activeSelf);
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void DemoModeShowsItsSplashesLinksTheStoreAndLoopsToTheFirstLevel()
	{
		// With the third argument set, the game starts in Cutscene20 and DemoGUI.Instance exists,
		// while the in-game menu button is hidden.
		Shell shell = TestGame.Start(null, "Cutscene20", true);
		shell.Frames(1);
		Assert.NotNull(DemoGUI.Instance);
		Assert.False(GameGUI.Instance.menuButton.gameObject.activeSelf);
		shell.Wait(6f);
		TestGame.Plant(shell);
		Assert.True(TestGame.Until(shell, 30f, () => DemoGUI.Instance.demoOutroSplashGroup.alpha == 1f));
		Assert.True(TestGame.Until(shell, 10f, () => shell.Click("StoreBadgeButton")));
		// The store badge logs exactly one link, and the demo then goes back to the Intro level.
		Assert.Single(TestGame.Log, l => l.StartsWith("[url]"));
		Assert.True(TestGame.Until(shell, 40f, () => Application.loadedLevelName == "Intro"));
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void ShakesRollThroughTheSceneryAndTheCamera()
	{
		Shell shell = TestGame.StartLevel("PreEnd");
		Transform building = GameObject.Find("Building0").transform;
		bool cameraShook = false, buildingShook = false;
		// each shake ends in a pause before the next
		int still = 0, longestStill = 0;
		for (int i = 0; i < 100; i++)
		{
			shell.Wait(0.1f);
			bool rolled = Mathf.Abs(Mathf.DeltaAngle(0f, Camera.main.transform.eulerAngles.z)) > 0.01f;
			// still counts how many samples in a row the camera has stayed level since its first
			// roll. It stays at 0 until the first roll and goes back to 0 on every roll. For
			// example, a roll followed by eight level samples gives 8.
			still = rolled || !cameraShook ? 0 : still + 1;
			longestStill = Mathf.Max(longestStill, still);
			cameraShook |= rolled;
			buildingShook |= Mathf.Abs(Mathf.DeltaAngle(0f, building.eulerAngles.z)) > 0.01f;
		}
		Assert.True(cameraShook);
		Assert.True(buildingShook);
		// Eight level samples in a row at 0.1 s each means a pause of at least 0.8 seconds.
		Assert.True(longestStill >= 8);
		Assert.Equal("", TestGame.Errors());
	}
}
