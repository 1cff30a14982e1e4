/*
 * Demo version of the level opening: a shorter fade-in, then tutorials and zones, then it waits
 * for the player to plant a tree. Three seconds after planting, the camera slowly zooms to
 * cameraEnd with manual and smart camera off. It then shows the outro splash, re-enters cutscene
 * mode and restarts the demo 35 s after the zoom began.
 */
using UnityEngine;
using System.Collections;

public class Cutscene20_Demo : LittleMissBehaviour
{
	public BadNode badNode;
	public Renderer circleMeshRenderer;
	public SpriteRenderer sunSprite;
	public SpriteRenderer sunGlowSprite;
	public Color sunStartColor;
	public Color sunGlowStartColor;
	public Transform cameraEnd;

	IEnumerator Start ()
	{
		GameState.Instance.ColorFrom (sunGlowSprite.gameObject, sunGlowStartColor, 20f);
		
		LevelState.Instance.starsScore.ToggleMarkers (false, -1f);
		
		CameraController.FadeInCamera (6f);

		yield return new WaitForSeconds (5.5f);
		
		GameGUI.Instance.Tutorials ();

		GameGUI.Instance.ToggleZones (true, true, -1f);
		
		LevelState.Instance.StopCutscene ();
		
		yield return new WaitForSeconds (3f);
		
		LevelState.Instance.starsScore.ToggleMarkers (true, 3f);
		
		// Wait for the user to plant a seed
		while (!GameState.Instance.player.plantedTree)
		{
			yield return null;
		}
		
		yield return new WaitForSeconds (3f);
		
		// The target size scales the default size by cameraEnd's x scale divided by 2.7; for
		// example, a scale of 5.4 gives twice the default.
		float endSize = cameraEnd.transform.localScale.x / 2.7f * CameraController.GetDefaultSize ();
		
		LevelState.Instance.camController.ZoomCameraTowardsOverTime (cameraEnd.transform.position, endSize, 40f, false);
		
		LevelState.Instance.allowManualPanZoom = false;
		LevelState.Instance.allowSmartCam = false;
		
		yield return new WaitForSeconds (10f);
		
		DemoGUI.Instance.Demo_ShowOutroSplash ();
		
		yield return new WaitForSeconds (5f);
		
		LevelState.Instance.StartCutscene ();
		
		yield return new WaitForSeconds (20f);
		
		DemoGUI.Instance.Demo_Restart ();
	}
}
