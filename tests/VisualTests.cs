/*
 * Starts real game scenes and steps frames to check small visual effects. These are the counts of
 * stars and trails, the sign fade-in, caption shadow, vignette scale and particle lifetime. It
 * also checks the camera's path through the intro, play and outro.
 */
using UnityEngine;
using PigeonCoopToolkit.Effects.Trails;
using Xunit;

public class VisualTests
{
	[Fact]
	public void SmallVisualsFollowTheCameraTheTreeAndTheirOwnClocks()
	{
		Shell shell = TestGame.Start();
		shell.Frames(1);
		Assert.Equal(30, Object.FindObjectsOfType<BackgroundStar>().Length);
		Assert.True(Object.FindObjectsOfType<SmoothTrail>().Length >= 20);

		shell = TestGame.StartLevel("Level51");
		SpriteRenderer sign = GameObject.Find("Sign").GetComponent<SpriteRenderer>();
		Transform vignette = GameObject.Find("Vignette").transform;
		// The caption's first child holds a shadow copy of the text, offset 3 pixels right and 3
		// down.
		GUIText shadow = GameObject.Find("Caption").transform.GetChild(0).GetComponent<GUIText>();
		Assert.Equal(0f, sign.color.a);
		Assert.Equal("Drift", shadow.text);
		Assert.Equal(new Vector2(3f, -3f), shadow.pixelOffset);
		Camera.main.orthographicSize = 7f;
		shell.Frames(1);
		// After one frame, an orthographic size of 7 yields a vignette scale of 2.
		Assert.Equal(2f, vignette.localScale.x, 2);
		Tree tree = TestGame.Plant(shell);
		Assert.True(TestGame.Until(shell, 10f, () => sign.color.a == 1f));
		float y = tree.trunkBranch.GetEndPos().y + 0.3f;
		// A fast horizontal drag 0.3 above the trunk's end spawns particles, and they have removed
		// themselves by 3 s later.
		shell.Drag(-4f, y, 4f, y, 0.3f);
		Assert.NotEmpty(Object.FindObjectsOfType<ParticleSelfDestruct>());
		shell.Wait(3f);
		Assert.Empty(Object.FindObjectsOfType<ParticleSelfDestruct>());
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void CameraMarkersSetTheIntroTheOriginAndTheOutro()
	{
		Shell shell = TestGame.Start(null, "Attract21");
		shell.Frames(2);
		// The camera starts high, at y 5, then settles at (0, 0.5) within 5 s.
		Assert.Equal(5f, Camera.main.transform.position.y, 1);
		shell.Wait(5f);
		Assert.Equal(0f, Camera.main.transform.position.x, 1);
		Assert.Equal(0.5f, Camera.main.transform.position.y, 1);
		LevelState.Instance.goalFruitScore = 1;
		// Setting the goal to one fruit lets a single vertical drag win the level.
		shell.Drag(0f, 2.8f, 0f, 1.5f, 0.5f);
		Assert.True(TestGame.Until(shell, 30f, () => LevelState.Instance.HasWonLevel()));
		shell.Wait(7f);
		// Seven seconds after the win, the camera has moved to y 4 and widened to size 7.
		Assert.Equal(4f, Camera.main.transform.position.y, 0);
		Assert.Equal(7f, Camera.main.orthographicSize, 0);
		Assert.Equal("", TestGame.Errors());
	}
}
