/*
 * Builds the level's score stars around this object: one per fruit in the goal plus three per
 * secret growth node, each with a StarMarker. Awake seeds Random, spawns everything from pools,
 * and calls Setup on each star before its marker, since the marker copies the star's scale. Other
 * code fetches stars by id and toggles all markers together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StarsScore : LittleMissBehaviour 
{
	public Star starPrefab;
	public StarMarker markerPrefab;
	public int randomSeedOverride = -1;
	public float innerRadius, outerRadius, innerRadiusSecret, outerRadiusSecret;
	public float minSize, maxSize;
	public float gradientStartYOffset = -6f;
	[HideInInspector] public List<Star> stars, secretStars;

	List<StarMarker> markers;
	List<StarMarker> secretMarkers;
	int numSecretStars;

	void Awake()
	{
		int numTrueStars = LevelState.Instance.goalFruitScore;
		// With no fruit goal there is nothing to score, so the object removes itself before any
		// pool is made.
		if (numTrueStars <= 0)
		{
			Destroy (gameObject);
			return;
		}

		// Seeding before the placement loops makes the same seed give the same star layout and
		// sizes.
		if(randomSeedOverride >= 0) UnityEngine.Random.seed = randomSeedOverride;
		else UnityEngine.Random.seed = LevelState.Instance.randomSeedOverride;
		GrowthNode[] nodes = FindObjectsOfType<GrowthNode>();
		int numSecrets = 0;
		foreach (GrowthNode node in nodes)
		{
			if (node.secret)
				numSecrets += 1;
		}
		numSecretStars = numSecrets * 3;

		stars = new List<Star>(numTrueStars);
		markers = new List<StarMarker>(numTrueStars);
		starPrefab.CreatePool(numTrueStars+numSecretStars, false);
		markerPrefab.CreatePool(numTrueStars+numSecretStars, false);

		// secretStars and secretMarkers stay null when the level has no secret nodes, which
		// ToggleMarkers checks for.
		if (numSecretStars > 0)
		{
			secretStars = new List<Star>(numSecretStars);
			secretMarkers = new List<StarMarker>(numSecretStars);
		}

		for (int i = 0; i < numTrueStars; i++)
		{
			Vector3 pos = transform.position + Util.AngleToUnitVector(UnityEngine.Random.Range(0f, 360f), true) * UnityEngine.Random.Range(innerRadius, outerRadius);
			Star star = starPrefab.Spawn(pos, false);
			star.Setup(this, i, false);
			stars.Add(star);
			
			StarMarker marker = markerPrefab.Spawn(false);
			marker.Setup(this, star);
			markers.Add(marker);
		}

		for (int i = 0; i < numSecretStars; i++)
		{
			Vector3 pos = transform.position + Util.AngleToUnitVector(UnityEngine.Random.Range(0f, 360f), true) * UnityEngine.Random.Range(innerRadiusSecret, outerRadiusSecret);
			Star star = starPrefab.Spawn(pos, false);
			star.Setup(this, i, true);
			secretStars.Add(star);
			
			StarMarker marker = markerPrefab.Spawn(false);
			marker.Setup(this, star);
			secretMarkers.Add(marker);
		}
	}

	public Star GetStar (int id, bool secret)
	{
		if (secret)
		{
			// Ids wrap around; for example id 9 with 7 stars returns star 2.
			int idSecret = id % secretStars.Count;
			return secretStars[idSecret];
		}

		int idTrue = id % stars.Count;
		return stars[idTrue];
	}


	public void ToggleMarkers (bool value, float time = -1)
	{
		foreach (StarMarker marker in markers)
		{
			marker.Toggle(value, time);
		}

		if (secretMarkers != null)
		{
			foreach (StarMarker marker in secretMarkers)
			{
				marker.Toggle(value, time);
			}
		}
	}

	public float GetHorizonRatio ()
	{
		float horizonPos = transform.position.y + gradientStartYOffset;
		float cameraY = Camera.main.transform.position.y;
		// Example: with this object at y 10 and the default offset, the ratio is 0 at camera y 4
		// or below, 0.5 at 6.5 and 1 at 9 or above.
		return Mathf.InverseLerp(horizonPos, transform.position.y-1f, cameraY);
	}
}
