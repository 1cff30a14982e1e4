/*
 * Holds the underground-start cutscene for eleven seconds, then ends it and shows the zones, and
 * destroys the falling petal 1.5 seconds later.
 */
using UnityEngine;
using System.Collections;

public class Cutscene_UndergroundStart : LittleMissBehaviour {

	public GameObject fallingPetal;

	// Use this for initialization
	IEnumerator Start () {
		LevelState.Instance.StartCutscene();
		yield return new WaitForSeconds(11);
		LevelState.Instance.StopCutscene();
		GameGUI.Instance.ToggleZones(true);
        yield return new WaitForSeconds(1.5f);
		Destroy(fallingPetal.gameObject);
	}
}
