/*
 * Opens the level. The sun glow fades from its start colour over 20 s and the camera fades in over
 * 6 s with star markers hidden. The bad node is revealed at 7 s; at 10 s the zones show and the
 * cutscene ends, and at 13 s the markers return over 3 s.
 */
using UnityEngine;
using System.Collections;

public class Cutscene20 : LittleMissBehaviour
{
	public BadNode badNode;
	public Renderer circleMeshRenderer;
	public SpriteRenderer sunSprite;
	public SpriteRenderer sunGlowSprite;
	public Color sunStartColor;
	public Color sunGlowStartColor;

	IEnumerator Start ()
	{
		GameState.Instance.ColorFrom (sunGlowSprite.gameObject, sunGlowStartColor, 20f);

		LevelState.Instance.starsScore.ToggleMarkers (false, -1f);

		CameraController.FadeInCamera (6f);

		yield return new WaitForSeconds (7f);

		badNode.gameObject.SetActive (true);
		badNode.transitionScript.SetDontScale (false);

		yield return new WaitForSeconds (3f);

		GameGUI.Instance.ToggleZones (true, true, -1f);

		LevelState.Instance.StopCutscene ();

		yield return new WaitForSeconds (3f);
		
		LevelState.Instance.starsScore.ToggleMarkers (true, 3f);
	}
}
