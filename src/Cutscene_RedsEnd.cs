/*
 * Ending for a level. When the level starts finishing, it drops a petal from a random fruit and
 * enters cutscene mode. After the player leaves the preview, it zooms to one of two end framings,
 * fades out and loads the next level. The InUpper and OutUpper signals decide which framing is
 * used.
 */
using UnityEngine;
using System.Collections;

public class Cutscene_RedsEnd : LittleMissBehaviour
{
	public GameObject fallingPetal;
	public GameObject petal;
	public Transform camEndPos2;
	public Transform camEndPos2Upper;

	private bool inUpper;

	IEnumerator Start ()
	{
		while (!LevelState.Instance.IsFinishingLevel ())
		{
			yield return null;
		}

		Vector3 petalPos = fallingPetal.transform.position;

		// Offset the petal by 1 root's pos relative to the root
		Vector3 offset = (petal.transform.position - fallingPetal.transform.position);

		// With no fruit, the petal falls from where it was placed. Random.Range with int bounds
		// excludes the upper bound, so each fruit can be picked.
		if (GameState.Instance.fruit.Count > 0)
		{
			// Subtracting the offset places the point that sat at petal's position relative to
			// fallingPetal onto the chosen fruit.
			petalPos = GameState.Instance.fruit[Random.Range (0, GameState.Instance.fruit.Count)].transform.position - offset;
		}
		
		fallingPetal.transform.position = petalPos;
		
		fallingPetal.gameObject.SetActive (true);
		
		iTween.ScaleFrom (petal.gameObject, Vector3.zero, 0.25f);
		
		LevelState.Instance.StartCutscene ();

		// Wait for user to tap to preview the level
		while (LevelState.Instance.camController.IsInPreview ())
		{
			yield return null;
		}
		
		// The camera size for each framing comes from its marker's y scale.
		if (inUpper)
		{
			LevelState.Instance.camController.ZoomCameraTowardsOverTime (camEndPos2Upper.position, camEndPos2Upper.localScale.y, 12f, false);
		}
		else
		{
			LevelState.Instance.camController.ZoomCameraTowardsOverTime (camEndPos2.position, camEndPos2.localScale.y, 12f, false);
		}
		
		yield return new WaitForSeconds (7f);
		
		CameraController.FadeOutCamera (6f);
		
		yield return new WaitForSeconds (7f);

		GameState.Instance.NextLevel (false, false, true);
	}

	[Signal]
	void InUpper ()
	{
		inUpper = true;
	}

	[Signal]
	void OutUpper ()
	{
		inUpper = false;
	}
}
