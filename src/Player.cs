using UnityEngine;
using System;

public class Player : LittleMissBehaviour
{
	[HideInInspector] public bool disablePruningBranches, plantedTree, replantedTree;
	[HideInInspector] public int fruitScore, numActiveDragging, secretScore;
	[HideInInspector] public float scrollPos;
	[HideInInspector] public Seed seed;
	public Seed seedPrefab;
	public PlayerSwipe[] swipes;
	public Tree treePrefab;
	public bool AvailableSeeds() { throw new NotImplementedException("issue 4"); }
	public bool CanPrune() { throw new NotImplementedException("issue 4"); }
	public void ClearCuts() { throw new NotImplementedException("issue 4"); }
	public int GetNumCuts() { throw new NotImplementedException("issue 4"); }
	public void IncrementCuts() { throw new NotImplementedException("issue 4"); }
	public void MagicRestart() { throw new NotImplementedException("issue 4"); }
	public void PlayOneShot(AudioClip clip, float volume) { throw new NotImplementedException("issue 4"); }
	public void PlaySound(AudioClip clip, float volume, float pitch) { throw new NotImplementedException("issue 4"); }
	public void UpdateFruitScore(int amount) { throw new NotImplementedException("issue 4"); }
	public void UpdateSecretScore(int amount) { throw new NotImplementedException("issue 4"); }
}
