/*
 * End-to-end xunit tests that play levels and the tutorial hints through a Shell. Each test starts
 * the game with TestGame.Start or TestGame.StartLevel, moves time forward with Frames or Wait, and
 * feeds input with Click, Drag, Pinch and Key. It then checks the state held by the GameState,
 * LevelState and GameGUI singletons. TestGame.Until keeps advancing the shell until a condition
 * holds or its time limit runs out, and returns whether the condition held. Every test ends by
 * requiring TestGame.Errors() to be empty, so an error logged at any point during the run fails
 * the test.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LevelTests
{
	static bool Shows(string name)
	{
		GameObject go = GameObject.Find(name);
		return go != null && go.GetComponent<CanvasGroup>().alpha > 0f;
	}

	[Fact]
	public void ALevelOpensWithGroundTintTitleShrinkingPiecesAndTheHUD()
	{
		Shell shell = TestGame.Start();
		GameState.Instance.LoadLevel(9);
		// Two frames give the scene load time to finish, so that GameObject.Find can see the new
		// objects.
		shell.Frames(2);
		Assert.Equal("Wind01", Application.loadedLevelName);
		Assert.NotNull(GameObject.Find("Ground"));
		Assert.Equal(new Color(200f / 255f, 200f / 255f, 200f / 255f), LevelState.Instance.GetBackground().color);
		Transform hill = GameObject.Find("Hill").transform;
		Assert.True(hill.localScale.x > 5f);
		Assert.Equal("Wind", GameGUI.Instance.levelText.text);
		// the stars leave the shared random sequence alone
		float random = Random.value;
		shell.Frames(1);
		Assert.NotEqual(random, Random.value);
		shell.Wait(2.5f);
		Assert.Equal(1.5f, hill.localScale.x, 2);
		Assert.Equal(1f, GameGUI.Instance.inGameGroup.alpha);
		Assert.False(GameGUI.Instance.levelText.enabled);
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void FlowersFillTheStarsWinTheLevelAndTheWinButtonBlowsThemToTheNext()
	{
		Shell shell = TestGame.StartLevel("Rocks01");
		TestGame.Plant(shell);
		float musicVolume = Music.Instance.audio.volume;
		// Until returns false if the level is still not won after 40 simulated seconds.
		Assert.True(TestGame.Until(shell, 40f, () => LevelState.Instance.HasWonLevel()));
		Player player = GameState.Instance.player;
		Assert.True(player.fruitScore >= 10);
		Assert.Equal(10, LevelState.Instance.starsScore.stars.Count(s => s.filled));
		Assert.True(GameState.Instance.IsLevelCompleted(2));
		shell.Wait(2f);
		Assert.True(Music.Instance.audio.volume < musicVolume);
		Assert.True(shell.Click("WinButton"));
		shell.Wait(3f);
		// Three seconds after the win button is pressed, at least one star shows its bar sprite.
		// Three seconds later the next level, Attract00, is loaded.
		Assert.Contains(LevelState.Instance.starsScore.stars, s => s.barSprite.gameObject.activeSelf);
		shell.Wait(3f);
		Assert.Equal("Attract00", Application.loadedLevelName);
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void AFinishedTreeShortOfTheGoalWithNoSeedsLosesAndHintsAReplant()
	{
		Shell shell = TestGame.StartLevel("Rocks01");
		// A goal of 100 is out of reach for one tree, so the level must end in a loss.
		LevelState.Instance.goalFruitScore = 100;
		TestGame.Plant(shell);
		Assert.True(TestGame.Until(shell, 40f, () => LevelState.Instance.lostLevel));
		// After the loss the player no longer counts as having planted a tree, which leaves room
		// for a replant.
		Assert.False(GameState.Instance.player.plantedTree);
		shell.Wait(5f);
		Assert.True(GameObject.Find("Hand") != null);
		Vector3 cam = Camera.main.transform.position;
		// Five seconds after the loss the camera has come back near the origin: x within ±0.5 and
		// y between -1 and 0.5.
		Assert.InRange(cam.x, -0.5f, 0.5f);
		Assert.InRange(cam.y, -1f, 0.5f);
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void ThePauseMenuStopsTimeResumesAndExitsToThePlanet()
	{
		Shell shell = TestGame.StartLevel("Rocks01");
		shell.Wait(2f);
		Assert.True(shell.Click("MenuButton"));
		shell.Wait(1f);
		Assert.Equal(0f, Time.timeScale);
		Assert.True(GameGUI.Instance.isInMenu);
		Assert.Equal("Press Back to resume", GameObject.Find("MenuHint").GetComponent<Text>().text);
		float t = Time.time;
		shell.Wait(1f);
		// With timeScale at 0, a further simulated second must leave Time.time unchanged.
		Assert.Equal(t, Time.time);
		Assert.True(shell.Click("MenuResumeButton"));
		shell.Wait(1f);
		Assert.Equal(1f, Time.timeScale);
		Assert.False(GameGUI.Instance.isInMenu);
		// Escape opens the pause menu just as the menu button does.
		shell.Key("Escape");
		shell.Wait(1f);
		Assert.True(GameGUI.Instance.isInMenu);
		Assert.True(shell.Click("MenuExitButton"));
		shell.Wait(3f);
		Assert.Equal("MainMenu", Application.loadedLevelName);
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void CameraModeAfterAWinPausesLetsTheCameraMoveAndSharesAScreenshot()
	{
		Shell shell = TestGame.StartLevel("Rocks01");
		TestGame.Plant(shell);
		Assert.True(TestGame.Until(shell, 40f, () => LevelState.Instance.HasWonLevel()));
		// the outro's camera allows only zooming for its first four seconds
		shell.Wait(5f);
		Assert.True(shell.Click("CameraButton"));
		shell.Wait(1f);
		Assert.Equal(0f, Time.timeScale);
		Assert.True(GameGUI.Instance.cameraMode);
		Assert.Equal(0f, GameGUI.Instance.inGameGroup.alpha);
		// In camera mode the win button can't be clicked, so Click returns false.
		Assert.False(shell.Click("WinButton"));
		float size = Camera.main.orthographicSize;
		// A pinch factor of 2 zooms in, which lowers orthographicSize.
		shell.Pinch(0f, 0f, 2f);
		Assert.True(Camera.main.orthographicSize < size);
		// one finger pans by the drag, and a drag from the ground plants nothing
		float x = Camera.main.transform.position.x;
		shell.Drag(0f, 0f, -1f, 0f, 0.5f);
		Assert.InRange(Camera.main.transform.position.x - x, 0.5f, 2.5f);
		float y = Camera.main.transform.position.y;
		shell.Drag(0f, -3f, 0f, -2f, 0.5f);
		Assert.InRange(Camera.main.transform.position.y - y, -2.5f, -0.5f);
		// The drag that started at y -3 did not add a tree, and the win still stands.
		Assert.Single(GameState.Instance.trees);
		Assert.True(LevelState.Instance.HasWonLevel());
		Assert.True(shell.Click("CamMenuCameraButton"));
		shell.Wait(1f);
		// The screenshot is shared exactly once, as one log line starting "[share]" and ending
		// "(image)".
		Assert.Single(TestGame.Log, l => l.StartsWith("[share]") && l.EndsWith("(image)"));
		Assert.True(shell.Click("CamMenuResumeButton"));
		shell.Wait(1f);
		Assert.Equal(1f, Time.timeScale);
		Assert.False(GameGUI.Instance.cameraMode);
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void AReplantAfterAWinCountsOnlyTheNewTreesFlowersAndWinsAgain()
	{
		Shell shell = TestGame.StartLevel("Rocks01");
		// A goal of 3 lets one tree win quickly, which leaves time to replant.
		LevelState.Instance.goalFruitScore = 3;
		TestGame.Plant(shell);
		Assert.True(TestGame.Until(shell, 30f, () => LevelState.Instance.HasWonLevel()));
		shell.Wait(5f);
		TestGame.Plant(shell);
		// Replanting clears the win. The fruit score then counts only the new tree, so it drops
		// below the goal of 3.
		Assert.False(LevelState.Instance.HasWonLevel());
		Assert.True(GameState.Instance.player.fruitScore < 3);
		Assert.True(TestGame.Until(shell, 30f, () => LevelState.Instance.HasWonLevel()));
		// The win button may not be clickable at once, so the click is retried for up to 5
		// seconds.
		Assert.True(TestGame.Until(shell, 5f, () => shell.Click("WinButton")));
		Assert.True(TestGame.Until(shell, 10f, () => Application.loadedLevelName == "Attract00"));
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void APrunedFlowerGoesToTheReserveAndGrowsBackElsewhere()
	{
		Shell shell = TestGame.StartLevel("Rocks01");
		// The high goal stops the level from ending while the flower is being pruned.
		LevelState.Instance.goalFruitScore = 100;
		TestGame.Plant(shell);
		TestGame.Until(shell, 30f, () => GameState.Instance.fruit.Count >= 3);
		// a flower that may go back to the reserve, cut off across its branch's base
		Fruit flower = GameState.Instance.fruit.First(f => f.transform.position.y > -1f && !f.transform.parent.GetComponentInChildren<TreeBranch>().IsOnMinibranch());
		TreeBranch branch = flower.transform.parent.GetComponentInChildren<TreeBranch>();
		// The cut is placed 15% along the branch. across is the branch direction turned 90° and
		// scaled to 0.4. For example, a branch pointing up along (0,1) gives across = (-0.4,0), so
		// the swipe runs 0.8 units sideways through that point.
		Vector3 at = branch.GetPos(0.15f), along = (branch.GetEndPos() - at).normalized, across = new Vector3(-along.y, along.x) * 0.4f;
		shell.Drag(at.x - across.x, at.y - across.y, at.x + across.x, at.y + across.y, 0.2f);
		bool trail = false;
		// The redistribution effect only exists for a short time, so it is sampled every 0.1 s for
		// 4 seconds and any single sighting counts.
		for (int i = 0; i < 40; i++)
		{
			shell.Wait(0.1f);
			trail |= Object.FindObjectsOfType<FruitRedistEffect>().Length > 0;
		}
		Assert.True(trail);
		Assert.Contains(GameState.Instance.fruit, f => f.IsReserve());
		Assert.Equal("", TestGame.Errors());
	}
}

public class TutorialTests
{
	/// <summary>
	/// Returns 0 when no object has that name, so a hint that has been removed counts as hidden.
	/// </summary>
	static float Alpha(string name)
	{
		GameObject go = GameObject.Find(name);
		return go == null ? 0f : go.GetComponent<SpriteRenderer>().color.a;
	}

	/// <summary>Whether the hint's sprite showed at some point over the next seconds.</summary>
	static bool Showed(Shell shell, string name, float seconds)
	{
		bool seen = false;
		// Because the loop adds 0.1 each time as a float, a span of 3 seconds gives about thirty
		// samples of 0.1 s each.
		for (float t = 0f; t < seconds; t += 0.1f)
		{
			shell.Wait(0.1f);
			seen |= Alpha(name) > 0.5f;
		}
		return seen;
	}

	[Fact]
	public void TheHintsShowUntilThePlayerDoesWhatTheyAsk()
	{
		Shell shell = TestGame.StartLevel("Intro");
		// The hand hint appears once the Intro level has run for 7.5 seconds without a seed being
		// planted.
		shell.Wait(7.5f);
		Assert.NotNull(GameObject.Find("Hand"));
		Tree tree = TestGame.Plant(shell);
		shell.Wait(6f);
		Assert.Null(GameObject.Find("Hand"));
		Assert.True(Showed(shell, "SwipeIcon", 3f));
		// The swipe runs 3 units to each side of a point 0.3 above the trunk's end, so it cuts
		// across the top of the tree.
		Vector3 mid = tree.trunkBranch.GetEndPos() + Vector3.up * 0.3f;
		shell.Drag(mid.x - 3f, mid.y, mid.x + 3f, mid.y, 0.3f);
		shell.Wait(1.5f);
		Assert.True(GameState.firstTimePruned);
		Assert.Equal(0f, Alpha("SwipeIcon"));

		// Each hint is tested in a fresh start of its own level.
		shell = TestGame.StartLevel("Attract00");
		TestGame.Plant(shell);
		shell.Wait(4f);
		Assert.True(Showed(shell, "TapIcon", 3f));

		shell = TestGame.StartLevel("Light01");
		LevelState.Instance.goalFruitScore = 100;
		TestGame.Plant(shell);
		TestGame.Until(shell, 40f, () => GameGUI.Instance.pinchZoomGroup.alpha != 0f);
		Assert.True(GameGUI.Instance.pinchZoomGroup.gameObject.activeSelf);
		// One pinch of 1.5 is enough to hide the pinch hint for good within 5 seconds.
		shell.Pinch(0f, 0f, 1.5f);
		shell.Wait(5f);
		Assert.False(GameGUI.Instance.pinchZoomGroup.gameObject.activeSelf);

		shell = TestGame.StartLevel("Level51");
		LevelState.Instance.goalFruitScore = 100;
		// The Treenglish tutorial starts after three plantings on Level51.
		for (int i = 0; i < 3; i++)
		{
			TestGame.Plant(shell);
			shell.Wait(2.5f);
		}
		Assert.True(LevelState.Instance.isTutorialTreenglish);
		TestGame.Until(shell, 40f, () => LevelState.Instance.treenglishTutorialEffect.gameObject.activeSelf);
		Assert.True(LevelState.Instance.treenglishTutorialGestureIcon.enabled);
		// The drag from below the ground up into the air is the gesture the tutorial asks for. It
		// turns the tutorial effect off straight away.
		shell.Drag(0f, -3f, 1.5f, -1f, 0.5f);
		Assert.False(LevelState.Instance.treenglishTutorialEffect.gameObject.activeSelf);
		Assert.Equal("", TestGame.Errors());
	}
}
