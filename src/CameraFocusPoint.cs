/*
 * Registers with the level's camera controller at start; while active, eases focusRatio toward 1
 * each frame.
 */
using UnityEngine;

public class CameraFocusPoint : LittleMissBehaviour {

	[HideInInspector]
	public float focusRatio;

	public bool isActive = true;

	private void Start(){
		LevelState.Instance.camController.cameraFocusPoints.Add (this);
	}

	[Signal]
	private void TurnOn(){
		isActive = true;
	}

	[Signal]
	private void TurnOff(){
		isActive = false;
	}

	private void Update () {
		float velocity = 0;
		if (isActive) {
			// Turning off freezes focusRatio where it is; nothing here lowers it.
			focusRatio = Mathf.SmoothDamp (focusRatio, 1, ref velocity, 0.37f);
		}
	}
}
