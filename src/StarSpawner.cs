/*
 * Scatters a ring of trail-drawn stars around this object and turns their emission on or off in
 * staggered batches, switching the background stars the opposite way. Start spawns and styles
 * every trail from a pool with emission off. ToggleStars then runs the staggered coroutines;
 * TimeLapse calls it as its ratio changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StarSpawner : LittleMissBehaviour 
{
	public PigeonCoopToolkit.Effects.Trails.SmoothTrail starPrefab;
	public float innerRadius, outerRadius;
	[Range(1, 1000)] public int numStars;
	public float minSize, maxSize;
	public Gradient[] colors;
	public bool startOn;

	public ChapterPlanetBackgroundStars backgroundStars;
	
	List<PigeonCoopToolkit.Effects.Trails.SmoothTrail> stars;
	bool toggledOn;

	void Start ()
	{
		stars = new List<PigeonCoopToolkit.Effects.Trails.SmoothTrail>(numStars);
		starPrefab.CreatePool(numStars, false);
		
		for (int i = 0; i < numStars; i++)
		{
			// Each trail sits at a random angle and a radius between innerRadius and outerRadius.
			Vector3 pos = transform.position + Util.AngleToUnitVector(UnityEngine.Random.Range(0f, 360f), true) * UnityEngine.Random.Range(innerRadius, outerRadius);
			PigeonCoopToolkit.Effects.Trails.SmoothTrail pigeonTrail = starPrefab.Spawn(pos, false);
			pigeonTrail.Emit = false;
			stars.Add(pigeonTrail);
			
			pigeonTrail.transform.parent = transform;
			
			Gradient grad = colors[UnityEngine.Random.Range(0, colors.Length)];
			float alpha = UnityEngine.Random.Range(0.5f, 1.5f);
			GradientColorKey[] colorKeys = grad.colorKeys;
			GradientAlphaKey[] alphaKeys = grad.alphaKeys;
			// The gradient needs at least two alpha keys; a random alpha from 0.5 to 1.5 replaces
			// the first two.
			alphaKeys[0].alpha = alphaKeys[1].alpha = alpha;
			grad.SetKeys(colorKeys, alphaKeys);
			pigeonTrail.TrailData.ColorOverLife = grad;
			
			float starSize = UnityEngine.Random.Range(minSize, maxSize);
			pigeonTrail.TrailData.UsingSimpleSize = true;
			pigeonTrail.TrailData.SimpleSizeOverLifeStart = starSize;
			// Each trail tapers to a third of its starting width.
			pigeonTrail.TrailData.SimpleSizeOverLifeEnd = starSize * 0.33f;
		}
		
		if (startOn)
		{
			ToggleStars(true);
		}
	}
	
	public void ToggleStars (bool value)
	{
		if (toggledOn == value)
			return;

		// Stopping running coroutines cancels a half-finished toggle of either kind, so the new
		// one starts from wherever the last one stopped.
		StopAllCoroutines();

		toggledOn = value;
		StartCoroutine(ToggleStars_Internal(value));

		if (backgroundStars != null && backgroundStars.gameObject.activeInHierarchy)
		{
			// Background stars are shown when the trails turn off and hidden when they turn on.
			StartCoroutine(ToggleBackgroundStars_Internal(!value));
		}
	}

	IEnumerator ToggleStars_Internal (bool value)
	{
		int i = 0;
		while (i < stars.Count)
		{
			stars[i].Emit = value;

			if (LevelState.Instance.isTrailer)
			{
				// In trailer mode turning on pauses 0.05 s every 10 stars and turning off every 5;
				// otherwise it pauses 0.01 s every second star, starting with star 0.
				if (value && i%10 == 0)
					yield return new WaitForSeconds(0.05f);
				else if (!value && i%5 == 0)
					yield return new WaitForSeconds(0.05f);
			}
			else
			{
				if (i%2 == 0)
					yield return new WaitForSeconds(0.01f);
			}

			i++;
		}
	}

	IEnumerator ToggleBackgroundStars_Internal (bool value)
	{
		int i = 0;
		while (i < backgroundStars.stars.Count)
		{
			backgroundStars.stars[i].gameObject.SetActive(value);
				
			if (i%25 == 0)
				yield return new WaitForSeconds(0.01f);
			
			i++;
		}
	}
}
