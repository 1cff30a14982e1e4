/*
 * Serializable record of saved progress, level states, play time and audio toggles.
 */
using UnityEngine;
using System;

[System.Serializable]
public class GameSaveData {
	public bool finishedGame;

	public string gameVersion;

	public LEVEL_STATE[] levelStates;
	public int[] levelSecretStates;

	public long totalPlayTimeMS;

	/// <summary>
	/// Both audio toggles start enabled when an instance is newly constructed.
	/// </summary>
	public bool musicToggle = true;
	public bool sfxToggle = true;
}
