/*
 * Ends the level once it starts finishing. After the player leaves the preview it waits 0.75 s,
 * fades the camera over 5 s and loads the next level after 6 s, giving the fade an extra second.
 */
using UnityEngine;
using System.Collections;

public class Cutscene_PreEnd : LittleMissBehaviour
{
	IEnumerator Start ()
	{
		while (!LevelState.Instance.IsFinishingLevel ())
		{
			yield return null;
		}

		// Wait for user to tap to preview the level
		while (LevelState.Instance.camController.IsInPreview ())
		{
			yield return null;
		}

		yield return new WaitForSeconds (0.75f);
		
		CameraController.FadeOutCamera (5f);
		
		yield return new WaitForSeconds (6f);

		GameState.Instance.NextLevel (false, false, true);
	}
}
