/*
 * Deactivates its object on Awake; once enabled, waits for the end of a frame and then switches
 * the game into trailer mode.
 */
using UnityEngine;
using System.Collections;

public class ScreenCaptureRig : LittleMissBehaviour {

    void Awake()
    {
        gameObject.SetActive(false);
    }
	// Use this for initialization
	IEnumerator Start () {
        yield return new WaitForEndOfFrame();
        GameState.Instance.TrailerMode();
	}
}
