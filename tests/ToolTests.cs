/*
 * Tests of the trailer, capture and debug tools, driven through a Shell. Load starts the game
 * straight into a named scene and runs two frames before the first check. The tests cover the
 * teaser's run of shots, the time-lapse scenes, capture mode and its frame output, the mesh
 * builders and the debug views. The capture test changes the working directory and
 * Application.dataPath so that the files it writes land in a temporary folder.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ToolTests
{
	static Shell Load(string scene)
	{
		Shell shell = TestGame.Start(null, scene);
		// Two frames let the scene finish loading before the test reads it.
		shell.Frames(2);
		return shell;
	}

	[Fact]
	public void TheTeaserRunsItsShotsInOrderAndQuits()
	{
		Shell shell = Load("Teaser");
		Teaser teaser = Object.FindObjectOfType<Teaser>();
		Assert.True(teaser.shots[0].activeSelf);
		Assert.False(teaser.shots[1].activeSelf);
		Assert.True(TestGame.Until(shell, 8f, () => teaser.shots[1].activeSelf));
		Assert.True(TestGame.Until(shell, 5f, () => GameState.Instance.trees.Count == 1));
		Assert.True(TestGame.Until(shell, 30f, () => teaser.buildingLeft.gameObject.activeSelf));
		Assert.True(TestGame.Until(shell, 30f, () => teaser.titleSprite.enabled));
		Assert.True(TestGame.Until(shell, 30f, () => teaser.comingSoonGroup.gameObject.activeInHierarchy && teaser.comingSoonGroup.alpha > 0.5f));
		Assert.True(TestGame.Until(shell, 30f, () => teaser.websiteGroup.gameObject.activeInHierarchy && teaser.websiteGroup.alpha > 0.5f));
		// The teaser ends by asking the application to quit.
		Assert.True(TestGame.Until(shell, 40f, () => Application.QuitRequested));
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void TimeLapsesMoveFadeTurnAndMorphAndTheTrailersSetTrailerMode()
	{
		Shell shell = Load("TrailerTimeLapse");
		Assert.True(LevelState.Instance.isTrailer);
		Assert.Equal(0f, GameGUI.Instance.inGameGroup.alpha);
		TimeLapse lapse = Object.FindObjectOfType<TimeLapse>();
		Transform cloud = GameObject.Find("LapseCloud").transform;
		// The cloud's x and the sun's angle are recorded so that, 10 seconds later, the test can
		// check that the cloud has moved more than 1 unit right and the sun has turned.
		float x = cloud.localPosition.x, sun = lapse.sunPivot.eulerAngles.z;
		shell.Wait(10f);
		Assert.True(cloud.localPosition.x > x + 1f);
		Assert.NotEqual(sun, lapse.sunPivot.eulerAngles.z);
		Assert.True(TestGame.Until(shell, 20f, () => GameObject.Find("OutNowGroup") != null));

		shell = Load("TrailerTimeLapseIntro");
		// The intro's time-lapse audio is silent at the start and playing after 5 seconds, and the
		// camera is zoomed in closer than its default size.
		Assert.False(Object.FindObjectOfType<TimeLapse>().audio.isPlaying);
		shell.Wait(5f);
		Assert.True(Object.FindObjectOfType<TimeLapse>().audio.isPlaying);
		Assert.True(Camera.main.orthographicSize < CameraController.GetDefaultSize());

		shell = Load("Capture");
		Assert.False(LevelState.Instance.isTrailer);
		// The capture rig button turns on trailer mode two frames after it is clicked.
		Assert.True(shell.Click("CaptureRigButton"));
		shell.Frames(2);
		Assert.True(LevelState.Instance.isTrailer);

		shell = TestGame.Start();
		shell.Wait(8f);
		shell.Click("SettingsButton");
		shell.Wait(1f);
		shell.Click("UnlockAllButton");
		shell.Click("SettingsCloseButton");
		shell.Wait(14f);
		PolyMesh terrain = GameObject.Find("TerrainFrom").GetComponent<PolyMesh>();
		float y = terrain.keyPoints[1].y;
		// The finger is moved directly, one step per frame, from x 600 to 270 in 30-pixel steps
		// along y 100. This drag must raise the second key point of the menu terrain.
		EasyTouch.SetFinger(0, new Vector2(600f, 100f));
		shell.Frames(1);
		for (int i = 0; i < 12; i++) { EasyTouch.SetFinger(0, new Vector2(600f - 30f * i, 100f)); shell.Frames(1); }
		Assert.True(terrain.keyPoints[1].y > y + 0.01f);
		// Lifting the finger and running one more frame ends the touch before the error check.
		EasyTouch.LiftFinger(0);
		shell.Frames(1);
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void SpaceCapturesNumberedFramesAndFiveRunsThePromoMove()
	{
		string project = Path.Combine(Path.GetTempPath(), "game-tests", System.Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(project);
		string before = Directory.GetCurrentDirectory();
		// The working directory is changed so that the capture's output folder is created inside
		// the temporary project.
		Directory.SetCurrentDirectory(project);
		Application.dataPath = Path.Combine(project, "Assets");
		Shell shell = Load("Capture");
		shell.Key("Space");
		shell.Wait(2f);
		// The directory is restored before the assertions, so a failing assertion can't leave it
		// changed.
		Directory.SetCurrentDirectory(before);
		// Two seconds of capture write ten numbered PNG files.
		Assert.Equal(10, Directory.GetFiles(Path.Combine(project, "ScreenshotMovieOutput"), "shot *.png").Length);
		// game time keeps to real time again once the capture ends
		Assert.Equal(0, Time.captureFramerate);

		Assert.Equal(0f, Camera.main.transform.position.x, 1);
		shell.Key("5");
		// Right after the key press the camera is already past x = 3, and one second later it
		// settles at 3.
		Assert.True(Camera.main.transform.position.x > 3f);
		shell.Wait(1f);
		Assert.Equal(3f, Camera.main.transform.position.x, 1);
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void MeshBuildersTriangulateTheirOutlines()
	{
		Load("Meshes");
		PolyMesh[] meshes = GameObject.Find("AllMeshes").GetComponentsInChildren<PolyMesh>();
		Assert.Equal(2, meshes.Length);
		Assert.All(meshes, m => Assert.NotEqual(0, m.GetComponent<MeshFilter>().sharedMesh.vertexCount));
		// the outline runs down the right side and up the left, narrowing to the top
		PolyMesh outline = GameObject.Find("BranchOutline").GetComponent<PolyMesh>();
		// Key points 0 to 4 run down the right side from y 1 to 0. Key points 5 to 9 run up the
		// left side.
		Assert.Equal(new[] { 1f, 0.75f, 0.5f, 0.25f, 0f, 0f, 0.25f, 0.5f, 0.75f, 1f }, outline.keyPoints.Select(p => p.y));
		float[] right = { 0.425f, 0.44375f, 0.4625f, 0.48125f, 0.5f };
		for (int i = 0; i < right.Length; i++)
		{
			Assert.Equal(right[i], outline.keyPoints[i].x, 3);
			// The left side mirrors the right: key point 9 - i has x = -right[i]. For example, i =
			// 0 gives key point 0 at 0.425 and key point 9 at -0.425. The outline widens by
			// 0.01875 at each step down.
			Assert.Equal(-right[i], outline.keyPoints[9 - i].x, 3);
		}
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void DebugViewsDrawCollisionLinesShowTheScoreNameTheLevelsAndToggleTheHUD()
	{
		// The fourth argument starts the debug views. The first start only checks that the default
		// scene runs for 2 seconds without errors.
		Shell shell = TestGame.Start(null, null, false, true);
		shell.Wait(2f);
		Assert.Equal("", TestGame.Errors());
		shell = TestGame.Start(null, "Growth01", false, true);
		shell.Wait(1f);
		// The debug log names the level as level 12 in chapter 4.
		Assert.Contains(TestGame.Log, l => l.StartsWith("Level 12 (chapter 4): Growth01"));
		TestGame.Plant(shell);
		shell.Wait(1f);
		// At least two GL vertices have been drawn, which is enough for one collision line.
		Assert.True(GL.Vertices.Count >= 2);
		Assert.True(shell.Click("DebugScoreButton"));
		// The debug score shows the player's fruit score over 10.
		Assert.Equal(GameState.Instance.player.fruitScore + "/10", GameGUI.Instance.scoreDebugText.text);
		GameGUI.Instance.ToggleHUD();
		Assert.Equal(0f, GameGUI.Instance.inGameGroup.alpha);
		GameGUI.Instance.ToggleHUD();
		Assert.Equal(1f, GameGUI.Instance.inGameGroup.alpha);
		Assert.Equal("", TestGame.Errors());
	}
}
