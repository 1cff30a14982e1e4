/*
 * Plays the time-lapse while the camera starts at cameraStart and zooms over 30 seconds back to
 * the scene's own position and size. After 23.5 seconds it fades in the out-now and badge groups,
 * then fades them and the title out and shows a second screen.
 */
using UnityEngine;
using System.Collections;

public class Trailer_TimeLapse : LittleMissBehaviour {

	public TimeLapse timeLapse;
	public Transform cameraStart;

	public SpriteRenderer titleSprite;

	public CanvasGroup outNowGroup, badgeGroup, secondScreenGroup;

	Vector3 camFinalPos;
	float camFinalSize;

	// Use this for initialization
	IEnumerator Start () {

		timeLapse.Play();

		camFinalPos = Camera.main.transform.position;
		camFinalSize = Camera.main.orthographicSize;

		// The start size scales the default camera size by cameraStart's x scale divided by 16.
		// For example, an x scale of 8 gives half the default size.
		float startSize = (cameraStart.transform.localScale.x/16) * CameraController.GetDefaultSize();
		Vector3 pos = cameraStart.position;
		pos.z = -10;

		Camera.main.transform.position = pos;
		Camera.main.orthographicSize = startSize;

		LevelState.Instance.camController.ZoomCameraTowardsOverTime(camFinalPos, camFinalSize, 30.0f, false);

		yield return new WaitForEndOfFrame();

		GameState.Instance.TrailerMode();

		yield return new WaitForSeconds(23.5f);

		GameGUI.Instance.FadeGroupIn(outNowGroup,2.5f);
		yield return new WaitForSeconds(0.66f);
		GameGUI.Instance.FadeGroupIn(badgeGroup,2.5f);

		yield return new WaitForSeconds(5.5f);

		GameGUI.Instance.FadeGroupOut(outNowGroup);
		GameGUI.Instance.FadeGroupOut(badgeGroup);

		GameState.Instance.ColorTo(titleSprite.gameObject, new Color(1, 1, 1, 0), 1.0f);

		yield return new WaitForSeconds(1.0f);
		GameGUI.Instance.FadeGroupIn(secondScreenGroup);
	}
}
