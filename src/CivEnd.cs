/*
 * Runs the civilisation-ending sequence of a level. Start waits until the player's fruit score
 * reaches 2 and then calls TheEnd, which a signal can also fire. TheEnd_Internal plays a long
 * explosion, locks the camera and level loss, swaps to the explosion clip, flashes the screen,
 * grows the red scaler, fades the camera and moves to the next level. StartMusic separately fades
 * the level music out and cross-fades this object's audio into a loop. Update ties the bad node's
 * pulse rate to the height of the trees.
 */
using UnityEngine;
using System.Collections;

public class CivEnd : LittleMissBehaviour
{
	public BadNode badNode;
	public Transform redScaler;
	public AudioClip explosionClip;
	public AudioClip civEndLoop;
	public ShakeManager shakeManager;
	public GameObject redFaucet1;
	public GameObject redFaucet2;
	public AudioSource civEndLoopAudio;
	public AudioSource civEndExplosionLong;
	public CanvasGroup screenFlashGroup;

	private bool startedMusic;

	IEnumerator Start ()
	{
		while (GameState.Instance.player.fruitScore < 2)
		{
			yield return null;
		}

		TheEnd ();
	}

	[Signal]
	void StartMusic ()
	{
		// This guard makes repeated signals start the music sequence only once.
		if (startedMusic) return;

		startedMusic = true;

		StartCoroutine (Music_Internal ());
	}

	/// <summary>
	/// After a 5 s delay, the main music fades over 3 s while this object's audio rises from 0 to 1
	/// over 35 s. The loop then fades in over 5 s, after which this object's audio fades out over 5
	/// s.
	/// </summary>
	IEnumerator Music_Internal ()
	{
		yield return new WaitForSeconds (5f);

		Music.Instance.FadeOut (3f);
		
		audio.Play ();
		audio.volume = 0f;
		iTween.AudioTo (gameObject, iTween.Hash ("volume", 1f, "easetype", iTween.EaseType.easeInOutQuad, "time", 35f));

		yield return new WaitForSeconds (35f);

		civEndLoopAudio.volume = 0f;
		civEndLoopAudio.Play ();
		iTween.AudioTo (civEndLoopAudio.gameObject, iTween.Hash ("volume", 1f, "easetype", iTween.EaseType.linear, "time", 5f));

		yield return new WaitForSeconds (5f);
		
		iTween.AudioTo (gameObject, iTween.Hash ("volume", 0f, "easetype", iTween.EaseType.linear, "time", 5f));		
	}

	[Signal]
	void TheEnd ()
	{
		StartCoroutine (TheEnd_Internal ());
	}

	IEnumerator TheEnd_Internal ()
	{
		civEndExplosionLong.Play ();

		yield return new WaitForSeconds (4.8f);
	
		// Camera lock and zoom begin 4.8 s into the long explosion. 0.66 s later the explosion
		// clip replaces whatever this object's audio was playing.
		LevelState.Instance.allowManualPanZoom = false;

		LevelState.Instance.camController.ZoomCameraTowardsOverTime (Vector3.up * 20f, 20f, 12f, false);

		LevelState.Instance.canLoseLevel = false;

		yield return new WaitForSeconds (0.66f);

		audio.Stop ();
		audio.clip = explosionClip;
		audio.volume = 1f;
		audio.Play ();
		
		GameGUI.Instance.FadeOut (0f, -1f);
		shakeManager.Stop ();
		
		Music.Instance.infectStinger.FadeOutCivEnd (1f);

		iTween.AudioTo (civEndLoopAudio.gameObject, iTween.Hash ("volume", 0f, "easetype", iTween.EaseType.linear, "time", 3f));

		screenFlashGroup.gameObject.SetActive (true);

		iTween.Stop (badNode.gameObject);
		LeanTween.cancel (redScaler.gameObject);
		iTween.ScaleTo (redScaler.gameObject, iTween.Hash ("scale", Vector3.one * 7f, "time", 4f, "easetype", iTween.EaseType.easeInOutQuint));

		yield return new WaitForSeconds (1f);

		GameGUI.Instance.FadeGroupOut (screenFlashGroup, 3f);

		yield return new WaitForSeconds (2f);
		
		CameraController.FadeOutCamera (6f);

		// This 12 s wait covers the 6 s camera fade plus a further pause; after it, level state is
		// recorded and the next level loads.
		yield return new WaitForSeconds (6f);

		yield return new WaitForSeconds (6f);

		GameState.Instance.UpdateLevelState (false);

		GameState.Instance.NextLevel (false, false, false);
	}

	void Update ()
	{
		Bounds totalBounds = GameState.Instance.GetCachedTotalTreeBounds ();
		
		// Pulse rate follows the top of the trees: a max.y of -5 gives 1, 20 gives 50, and 7.5
		// gives 25.5. Lerp clamps values outside that range.
		LevelState.Instance.badNodePulseRate = Mathf.Lerp (1f, 50f, (totalBounds.max.y + 5f) / 25f);
	}

	[Signal]
	void RedFaucets ()
	{
		StartCoroutine (RedFaucets_Internal ());
	}

	IEnumerator RedFaucets_Internal ()
	{
		redFaucet1.gameObject.SetActive (true);

		yield return new WaitForSeconds (3f);

		redFaucet2.gameObject.SetActive (true);
	}
}
