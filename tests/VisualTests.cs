using UnityEngine;
using UnityEngine.StandIn;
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
		SpriteRenderer scaler = null, sign = null;
		GUIText caption = null;
		CameraFocusPoint focus = null;
		GameObject spark = null;
		Runtime.BuildScene(() =>
		{
			scaler = Build.Sprite("Scaler", null);
			scaler.gameObject.AddComponent<ScaleWithCamera>();
			sign = Build.Sprite("Sign", null, 0f, 1f);
			DistanceAlpha fade = sign.gameObject.AddComponent<DistanceAlpha>();
			fade.sprites = new[] { sign };
			fade.distFullTransparent = 4f;
			fade.distFullOpaque = 1f;
			caption = Build.Obj("Caption").AddComponent<GUIText>();
			caption.text = "<b>Hi</b>";
			caption.gameObject.AddComponent<TextShadow>();
			focus = Build.Obj("Focus").AddComponent<CameraFocusPoint>();
			spark = Build.Particles("Spark").gameObject;
			spark.AddComponent<ParticleSelfDestruct>();
		});
		shell.Frames(2);
		Assert.Equal(0f, sign.color.a);
		GUIText shadow = caption.transform.GetChild(0).GetComponent<GUIText>();
		Assert.Equal("Hi", shadow.text);
		Assert.Equal(new Vector2(3f, -3f), shadow.pixelOffset);
		Camera.main.orthographicSize = 7f;
		shell.Frames(1);
		Assert.Equal(2f, scaler.transform.localScale.x, 2);
		shell.Wait(2.5f);
		Assert.True(focus.focusRatio > 0.5f);
		Assert.True(spark == null);
		TestGame.Plant(shell);
		Assert.True(TestGame.Until(shell, 10f, () => sign.color.a == 1f));
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void CameraMarkersSetTheIntroTheOriginAndTheOutro()
	{
		Shell shell = TestGame.Start();
		GameState.Instance.LoadLevel(14);
		shell.Frames(1);
		Runtime.BuildScene(() =>
		{
			Build.Obj("CamStart", null, 0f, 5f).AddComponent<CameraStart>().transform.localScale = Vector3.one * 2.7f;
			Build.Obj("CamOrigin", null, 2f, 1f).AddComponent<CameraOriginOverride>();
			Build.Obj("CamEnd", null, 0f, 6f).AddComponent<CameraEnd>().transform.localScale = Vector3.one * 5.4f;
		});
		shell.Frames(2);
		Assert.Equal(5f, Camera.main.transform.position.y, 1);
		shell.Wait(5f);
		Assert.Equal(2f, Camera.main.transform.position.x, 1);
		Assert.Equal(0.5f, Camera.main.transform.position.y, 1);
		LevelState.Instance.goalFruitScore = 1;
		TestGame.Plant(shell, 2f);
		Assert.True(TestGame.Until(shell, 30f, () => LevelState.Instance.HasWonLevel()));
		shell.Wait(7f);
		Assert.Equal(6f, Camera.main.transform.position.y, 0);
		Assert.Equal(7f, Camera.main.orthographicSize, 0);
		Assert.Equal("", TestGame.Errors());
	}
}
