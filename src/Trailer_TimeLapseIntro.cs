using UnityEngine;
using System.Collections;

public class Trailer_TimeLapseIntro : LittleMissBehaviour {

	public TimeLapse timeLapse;
	public Transform cameraEnd;

	Vector3 camFinalPos;
	float camFinalSize;

	// Use this for initialization
	IEnumerator Start () {

		// It's simpler to just reverse the timelapse
		float endSize = 3.0f;
		Vector3 endPos = cameraEnd.position;
		endPos.z = -10;

		LevelState.Instance.camController.ZoomCameraTowardsOverTime(endPos, endSize, 20.0f, false);


		yield return new WaitForSeconds(4);

		// Start TimeLapse
		timeLapse.Play();
	}
}
