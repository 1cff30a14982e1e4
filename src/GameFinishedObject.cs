/*
 * Active only after the game is finished, or only before it when unfinishedOnlyObject is set.
 */
using UnityEngine;

public class GameFinishedObject : LittleMissBehaviour {
	public bool unfinishedOnlyObject;

	public void Start() {
	    this.gameObject.SetActive(this.unfinishedOnlyObject ^ GameState.Instance.HasFinishedGame());
	}
}
