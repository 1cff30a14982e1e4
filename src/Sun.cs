/*
 * Registers this sun with the level state when it starts.
 */
using UnityEngine;

public class Sun : LittleMissBehaviour 
{
	void Start ()
	{
		LevelState.Instance.SetSun(this);
	}
}
