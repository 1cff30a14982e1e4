/*
 * Plays a time-lapse in which a 0-to-1 ratio moves objects, fades sprites, turns the sun pivot,
 * drives the star trails and rotator and tints the background. Play records the start time, plays
 * the audio and starts the terrain after 1.5 seconds, after which Update advances the ratio each
 * frame. UpdateTimeLapse can also be called directly with a ratio when duration is negative.
 */
using System.Collections;
using UnityEngine;

public class TimeLapse : LittleMissBehaviour 
{
	public Rotator starsRotator;
	public Transform sunPivot;
	public StarSpawner starSpawner;
	public TimeLapseTerrain timeLapseTerrain;
	public TimeLapseMover[] timeLapseMovers;
	public TimeLapseAlpha[] timeLapseAlphas;
	public AnimationCurve starsRotationSpeedCurve, sunRotationCurve, backgroundColorCurve;
	public float duration = 15f;
	public bool fadeBackgroundColor = true;
	public Color backgroundTimeLapseColor;
	public int chapterIndex;

	float lerpRatio, lastLerpRatio;
	SpriteRenderer bgSprite;
	bool isPlaying;
	float startTime;
	Color backgroundDefaultColor;

	void Start ()
	{
		bgSprite = LevelState.Instance.GetBackground();
		// Captured at start so every tint blends from the original background colour.
		backgroundDefaultColor = bgSprite.color;
	}

	public void Play (float durationOverride = -1f)
	{
		StartCoroutine(Play_Internal(durationOverride));
	}

	IEnumerator Play_Internal (float durationOverride=-1f)
	{
		if (durationOverride > 0f)
			duration = durationOverride;

		audio.Play ();
		isPlaying = true;
		startTime = Time.time;
		yield return new WaitForSeconds(1.5f);

		if (timeLapseTerrain != null)
		{
			timeLapseTerrain.Play();
		}
	}

	void Update ()
	{
		if(isPlaying)
			UpdateTimeLapse ();
	}

	public void UpdateTimeLapse (float _lerpRatio=-1f)
	{
		// With a negative duration the caller supplies the ratio; otherwise it follows time, for
		// example 7.5 s into 15 gives 0.5.
		if (duration < 0f)
		{
			lerpRatio = _lerpRatio;
		}
		else
		{
			lerpRatio = Mathf.Clamp01((Time.time-startTime) / duration);
		}

		UpdateMovers ();
		UpdateAlphas ();
		UpdateSun ();

		// update terrain mesh
		if (lerpRatio != lastLerpRatio)
		{
			if (timeLapseTerrain != null && duration < 0f)
				timeLapseTerrain.BuildTerrain (lerpRatio);

			if (Util.Approximately(lerpRatio, 0f, 0.01f) || Util.Approximately(lerpRatio, 1f, 0.01f))
			{
				starSpawner.ToggleStars(false);
				
				// Within 0.01 of either end the trails stop and the rotator slows to one turn per
				// 500 seconds; the sign follows whether the ratio is rising.
				float clockWise = (lerpRatio > lastLerpRatio)? -1f: 1f;
				starsRotator.revolutionTime = clockWise * 500f;
			}
			else
			{
				starSpawner.ToggleStars(true);
				starsRotator.enabled = true;
				
				float clockWise = (lerpRatio > lastLerpRatio)? -1f: 1f;
				float mult = (Time.captureFramerate > 0)? 0.66f: 1f;
				// Example: a curve value of 0.5 gives Lerp(35, 1.5, 0.5) = 18.25 seconds per turn,
				// times 0.66 when a capture frame rate is set.
				starsRotator.revolutionTime = mult * clockWise * Mathf.Lerp(35f, 1.5f, starsRotationSpeedCurve.Evaluate(lerpRatio));
			}

			if (fadeBackgroundColor)
			{
				bgSprite.color = Color.Lerp(backgroundDefaultColor, backgroundTimeLapseColor, backgroundColorCurve.Evaluate(lerpRatio));
			}
			
			lastLerpRatio = lerpRatio;
		}
	}

	void UpdateSun ()
	{
		if (sunPivot == null)
			return;

		Util.SetRotZ (sunPivot, -360f*sunRotationCurve.Evaluate(lerpRatio));
	}

	void UpdateMovers ()
	{
		for (int i = 0; i < timeLapseMovers.Length; i++)
		{
			timeLapseMovers[i].SetLerp(lerpRatio, chapterIndex);
		}
	}

	void UpdateAlphas ()
	{
		if (timeLapseAlphas != null)
		{
			for (int i = 0; i < timeLapseAlphas.Length; i++)
			{
				timeLapseAlphas[i].SetLerp(lerpRatio, chapterIndex);
			}
		}
	}
}
