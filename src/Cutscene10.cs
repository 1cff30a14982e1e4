/*
 * Plays a three-shot opening cutscene and then hands control back to the player. Play_Internal
 * enables each shot in turn, resets the camera controller for it and zooms. In the third shot it
 * swaps to that shot's clip and moves the camera along three paths while the sun and shadows tween
 * into place. Demo mode jumps straight to the third shot. Update polls the GUI's skip request;
 * Skip stops every coroutine and tween, sets the end camera, sun and shadow values directly, and
 * runs the same ResumeFromCutscene as the normal ending.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Cutscene10 : LittleMissBehaviour
{
	public GameObject[] shots;
	public AudioClip shotThreeClip;
	public ParticleSystem windEffect;
	public ParticleSystem geyserSmokeEffect;
	public ParticleSystem geyserResidualSmokeEffect;
	public Transform finalCamPos;
	public Transform finalSun;
	public Transform finalShadow;
	public Transform finalShadow2;
	public GameObject finishedGameObjects;

	public Vector3[] shotThreePath1;
	public Vector3[] shotThreePath2;
	public Vector3[] shotThreePath3;

	private Dictionary<string, List<Vector3>> paths;

	void Start ()
	{
		if (GameState.DEMO_MODE)
		{
			// In demo mode the cutscene cannot be skipped, and the intro splash is shown first.
			LevelState.Instance.isCutsceneSkippable = false;
			DemoGUI.Instance.Demo_ShowIntroSplash ();
		}

		Play ();
	}

	void Update ()
	{
		if (GameGUI.Instance.ShouldSkipCutscene ())
		{
			// The request is cleared first so the skip runs once.
			GameGUI.Instance.ClearSkipCutscene ();

			Skip ();
		}
	}
	
	void Skip ()
	{
		// This stops Play_Internal and any running ResumeFromCutscene, then each tween they may
		// have started, before the end values are set.
		StopAllCoroutines ();

		iTween.Stop (finalSun.gameObject);
		iTween.Stop (finalShadow.gameObject);
		iTween.Stop (finalShadow2.gameObject);
		iTween.Stop (LevelState.Instance.camController.gameObject);

		shots[0].SetActive (false);
		shots[1].SetActive (false);
		shots[2].SetActive (true);

		LevelState.Instance.SetupCamController ();

		// The camera goes to the second point of the third path, with the same orthographic size
		// that Play_Internal sets.
		Vector3 camEndPos = shotThreePath3[1];
		Camera.main.transform.position = camEndPos;
		Camera.main.orthographicSize = 9f;

		finalSun.localPosition = new Vector3 (65f, 8.1f, 0f);
		Util.SetRotZ (finalShadow, 298f);
		Util.SetRotZ (finalShadow2, 298f);

		StartCoroutine (ResumeFromCutscene ());
	}

	[Signal]
	void Play ()
	{
		StartCoroutine (Play_Internal ());
	}

	IEnumerator Play_Internal ()
	{
		// Seconds for shots 1 and 2. Each zoom runs 2 s past its shot, so it is still moving at
		// the cut.
		float[] shotTimes = { 6f, 5f, -1f };

		CameraController.FadeInCamera (2f);

		if (GameState.DEMO_MODE)
		{
			shots[0].SetActive (false);
			shots[2].SetActive (true);

			LevelState.Instance.SetupCamController ();

			audio.Stop ();
			audio.clip = shotThreeClip;
			audio.Play ();
			audio.volume = 0f;
			iTween.AudioTo (gameObject, iTween.Hash ("volume", 0.44f, "easetype", iTween.EaseType.easeInQuad, "time", 3f));
		}
		else
		{
			// Shot 1
			GameObject shot = shots[0];
			shot.SetActive (true);
			
			LevelState.Instance.SetupCamController ();
			
			LevelState.Instance.camController.ZoomCameraOverTime (3.2f, shotTimes[0] + 2f);
			
			yield return new WaitForSeconds (shotTimes[0]);
			
			// Shot 2
			shot.SetActive (false);
			
			shot = shots[1];
			
			shot.SetActive (true);
			
			LevelState.Instance.SetupCamController ();

			GameGUI.Instance.SetSkipCutsceneDark ();
			
			audio.volume = 0.6f;
			
			LevelState.Instance.camController.ZoomCameraOverTime (3f, shotTimes[1] + 2f);
			
			yield return new WaitForSeconds (shotTimes[1]);
			
			// Shot 3
			shot.SetActive (false);
			
			shot = shots[2];
			
			shot.SetActive (true);
			
			LevelState.Instance.SetupCamController ();

			if (GameState.Instance.HasFinishedGame ())
			{
				finishedGameObjects.SetActive (true);
			}

			GameGUI.Instance.SetSkipCutsceneLight ();
			
			audio.Stop ();
			audio.clip = shotThreeClip;
			audio.Play ();
			audio.volume = 0f;
			iTween.AudioTo (gameObject, iTween.Hash ("volume", 0.44f, "easetype", iTween.EaseType.easeInQuad, "time", 3f));
			
			iTween.MoveTo (LevelState.Instance.camController.gameObject,
			               iTween.Hash ("path", shotThreePath1, "time", 6f, "easetype", iTween.EaseType.easeInSine, "movetopath", false));
			
			// The wait is 5.9 s of the 6 s path, so the next path starts just before this one
			// would end.
			yield return new WaitForSeconds (5.9f);
		}
				
		iTween.MoveTo (LevelState.Instance.camController.gameObject,
		               iTween.Hash ("path", shotThreePath2, "time", 5f, "easetype", iTween.EaseType.linear, "movetopath", false));
		
		yield return new WaitForSeconds (2f);
		
		// Only when the game is finished: geyser smoke starts 2 s into the second path, and the
		// residual smoke stops 3 s later.
		if (GameState.Instance.HasFinishedGame ())
		{
			geyserSmokeEffect.Play ();
		}
		
		yield return new WaitForSeconds (3f);
		
		if (GameState.Instance.HasFinishedGame ())
		{
			geyserResidualSmokeEffect.Stop ();
		}
		
		iTween.MoveTo (finalSun.gameObject, iTween.Hash ("position", new Vector3 (65f, 8.1f, 0f), "islocal", true, "time", 12f, "easetype", iTween.EaseType.easeInOutSine));
		
		// RotateFrom starts the shadows at 331 and eases them back to their current local rotation
		// over 10 s.
		iTween.RotateFrom (finalShadow.gameObject, iTween.Hash ("z", 331f, "islocal", true, "time", 10f, "easetype", iTween.EaseType.easeOutQuad));
		iTween.RotateFrom (finalShadow2.gameObject, iTween.Hash ("z", 331f, "islocal", true, "time", 10f, "easetype", iTween.EaseType.easeOutQuad));
		
		iTween.MoveTo (LevelState.Instance.camController.gameObject,
		               iTween.Hash ("path", shotThreePath3, "time", 5f, "easetype", iTween.EaseType.easeOutSine, "movetopath", false));
		
		yield return new WaitForEndOfFrame ();
		
		// The orthographic size is set one frame after the third path's tween begins.
		Camera.main.orthographicSize = 9f;
		
		yield return new WaitForSeconds (3f);

		StartCoroutine (ResumeFromCutscene ());
	}

	IEnumerator ResumeFromCutscene ()
	{
		// Control returns to the player here. The cutscene and the camera path are stopped, a
		// frame passes, then finalCamPos at size 2.5 becomes the camera's default and the camera
		// zooms there over 4 s.
		LevelState.Instance.StopCutscene ();

		iTween.Stop (LevelState.Instance.camController.gameObject);

		yield return new WaitForEndOfFrame ();

		LevelState.Instance.camController.SetDefaults (2.5f, finalCamPos.position);
		LevelState.Instance.camController.ZoomCameraTowardsOverTime (finalCamPos.position, 2.5f, 4f, true);

		GameGUI.Instance.Tutorials ();

		// Music fades over 8 s while wind emission eases from 4 to 0 through TweenEmissionRate.
		// The wind system itself is stopped after 5 s.
		iTween.AudioTo (gameObject, iTween.Hash ("volume", 0f, "easetype", iTween.EaseType.easeInQuad, "time", 8f));

		iTween.ValueTo (windEffect.gameObject, iTween.Hash ("from", 4f, "to", 0f, "time", 8f, "easetype", iTween.EaseType.easeInQuad,
		                                                    "onupdate", "TweenEmissionRate", "onupdatetarget", gameObject));

		yield return new WaitForSeconds (5f);

		windEffect.Stop ();
	}

	/// <summary>
	/// Callback named in the ValueTo onupdate field; it sets the wind's emission rate at each step.
	/// </summary>
	void TweenEmissionRate (float val)
	{
		windEffect.emissionRate = val;
	}
}
