/*
 * Draws one score star that pulses, grows when the player's swipe passes near, fills once the
 * player's fruit or secret score passes its index, and shows a bar for fed petals. StarsScore
 * spawns it from a pool and calls Setup first, which fixes its size, its distance from the score
 * centre and, for secret stars, its colours and visibility. The Start coroutine then plays a
 * grow-in, and isIntroAnim keeps Update from setting the scale during it. Each frame Update
 * multiplies the fill pulse, idle pulse and swipe factors into the scale, and pushes the star
 * outward as the camera zooms out. StarMarker reads filled, fillPulseRatio, fillPulseScaleMult and
 * defaultSize to mirror the star.
 */
using System;
using System.Collections;
using UnityEngine;

public class Star : LittleMissBehaviour
{
	#region fields
	// Inspector
	const int   MAX_PETALS = 5;
	const float PULSE_TIME = 5f;

	public SpriteRenderer outlineSprite;
	public SpriteRenderer barSprite;

	public AnimationCurve fillInitialPulseScaleCurve;
	public Color defaultColor;
	public Color secretColor;
	public Color secretBarColor;

	// Scripting
	[HideInInspector] public float fillPulseRatio, fillPulseScaleMult = 1.0f, defaultSize, dist;
	[HideInInspector] public bool isIntroAnim, filled, secret, secretPreviouslyRevealed, secretRevealed;
	
	int numFedPetals;
	/// <summary>
	/// fillTime is -1 while unfilled, otherwise the Time.time at which filling was first seen.
	/// </summary>
	float barDefaultYScale, fillTime = -1f, playerSwipeMult = 1f;
	
	StarsScore starsScore;
	int index;
	#endregion
	
	#region monobehaviour
	void OnEnable ()
	{
		outlineSprite.color = spriteRenderer.color = defaultColor;
	}
	
	public void Setup (StarsScore _starsScore, int _index, bool _secret = false)
	{
		starsScore = _starsScore;
		index = _index;
		secret = _secret;
		transform.parent = starsScore.transform;
		
		// Stars come from a pool, so the fill time and swipe multiplier are reset on every Setup.
		fillTime = -1f;
		playerSwipeMult = 1f;
		
		float size = UnityEngine.Random.Range(starsScore.minSize, starsScore.maxSize);
		if (secret)
			size *= 1.25f;
		transform.localScale = Vector3.one * size;
		defaultSize = size;
		
		dist = Vector2.Distance(transform.position, starsScore.transform.position);
		
		if (secret)
		{
			outlineSprite.color = spriteRenderer.color = secretColor;
			barSprite.color = Util.SetAlpha(secretBarColor, barSprite.color.a);

			// Recorded once here, so Update keeps this secret star filled even while secretScore
			// is below its index.
			secretPreviouslyRevealed = GameState.Instance.HasFoundSecret(-1);
			if (GameState.Instance.HasFoundSecret(-1))
			{
				Reveal();
			}
			else
			{
				// A secret not yet found stays hidden, except that after the game is finished its
				// outline shows as an empty hint.
				if (GameState.Instance.HasFinishedGame())
				{
					spriteRenderer.enabled = false;
					outlineSprite.enabled = true;
				}
				else
				{
					spriteRenderer.enabled = outlineSprite.enabled = false;
				}
			}
		}
	}
	
	IEnumerator Start ()
	{
		// Read before the early exit so the petal bar in Update has its full-height scale even for
		// hidden secret stars.
		barDefaultYScale = barSprite.transform.localScale.y;

		if (secret && !secretRevealed)
			yield break;

		isIntroAnim = true;
		UnityEngine.Random.seed = Time.frameCount;
		transform.localScale = Vector3.one * UnityEngine.Random.Range(0.3f, 0.5f);
		
		outlineSprite.enabled = false;
		yield return new WaitForSeconds(UnityEngine.Random.Range(0.25f, 0.75f));
		outlineSprite.enabled = true;

		float time = UnityEngine.Random.Range(1.25f, 1.5f);
		iTween.ScaleTo(gameObject, iTween.Hash("time", time, "easeType", iTween.EaseType.easeOutQuad,
		                                       "scale", Vector3.one * defaultSize));

		iTween.ColorFrom(outlineSprite.gameObject, iTween.Hash("color", new Color(1f, 1f, 1f, 0f),
		                                                       "time", 2f, "easeType", iTween.EaseType.easeInSine));

		// iTween owns the scale until the grow-in ends.
		yield return new WaitForSeconds(time);
		isIntroAnim = false;
	}
	
	void Update ()
	{
		float velocity = 0f;
		if (secret && !secretRevealed) return;

		#region fill
		fillPulseRatio = 0f;
		// fillTime is -1 when unfilled, and then the pulse stays off.
		if (fillTime >= 0f && Time.time - fillTime < PULSE_TIME)
		{
			// Example: 2.5 seconds after filling the ratio is 1 - 2.5/5 = 0.5; the curve turns it
			// into the scale multiplier, and the ratio stays 0 once the pulse is over.
			fillPulseRatio = Mathf.Clamp01(1f - (Time.time - fillTime) / PULSE_TIME);
		}
		fillPulseScaleMult = fillInitialPulseScaleCurve.Evaluate(fillPulseRatio);
		#endregion

		#region pulse
		// The index gives each star the same time offset every frame, spread by the golden ratio, so
		// its sine phase stays stable and the shared Random is left alone.
		float pulseMag = 0.25f;

		// Example: index 2 gives 1.236068, wrapped to 0.236068, times 3 is about 0.71 seconds of
		// offset.
		float timeVariance = Mathf.Repeat(index * 0.618034f, 1f) * 3f;
		float pulseAmount = Mathf.Sin(2.5f* (Time.time+timeVariance));
		pulseAmount *= pulseMag;

		// stop pulsing during fill pulse
		pulseAmount *= (1f-fillPulseRatio);
		#endregion
		
		#region swipe
		if (GameState.Instance.player.swipes[0].IsToggledOn())
		{
			float sq = (GameState.Instance.player.swipes[0].GetLastPos() - (Vector2)transform.position).sqrMagnitude;
			sq /= 2.25f;  // max of 1.5 radius
			// Dividing by 2.25 makes a distance of 1.5 units equal 1; at 0.75 units sq is 0.25 and
			// the target is Lerp(1, 2.5, 0.75) = 2.125, and beyond 1.5 units Lerp clamps the
			// target to 1.
			float desiredMult = Mathf.Lerp(1f, 2.5f, 1f-sq);
			playerSwipeMult = Mathf.SmoothDamp(playerSwipeMult, desiredMult, ref velocity, 0.05f);
		}
		else if (playerSwipeMult > 1.01f)
		{
			playerSwipeMult = Mathf.SmoothDamp(playerSwipeMult, 1f, ref velocity, 1f);
		}
		else
		{
			playerSwipeMult = 1f;
		}
		#endregion
		
		#region scale
		if (!isIntroAnim)
		{
			transform.localScale = (1f + pulseAmount) * defaultSize * Vector3.one * fillPulseScaleMult * playerSwipeMult;
		}
		#endregion
		
		#region position
		Vector3 dir = (transform.position - starsScore.transform.position).normalized;
		// Example: an orthographic size twice the default gives 2, softened to 1.66, so the star
		// sits 1.66 times its spawn distance out; the Max keeps zooming in from pulling it nearer
		// than dist.
		float zoomFactor = Mathf.Max(1f, Camera.main.orthographicSize / CameraController.GetDefaultSize());
		zoomFactor = 1f + ((zoomFactor-1f) * 0.66f);
		transform.position = starsScore.transform.position + dir*dist*zoomFactor;
		#endregion
		
		#region fill
		// Unfilling also resets petals and fillTime, so the next fill pulses again.
		if (secret)
		{
			if (GameState.Instance.player.secretScore > index
			    || secretPreviouslyRevealed || GameState.Instance.HasFoundSecret(-1))
			{
				spriteRenderer.enabled = true;
				filled = true;
				if (fillTime < 0) fillTime = Time.time;
			}
			else
			{
				filled = false;
				ResetPetals();
				spriteRenderer.enabled = false;
				fillTime = -1f;
			}
		}
		else
		{
			if (GameState.Instance.player.fruitScore > index)
			{
				spriteRenderer.enabled = true;
				filled = true;
				if (fillTime < 0) fillTime = Time.time;
			}
			else
			{
				filled = false;
				ResetPetals();
				spriteRenderer.enabled = false;
				fillTime = -1f;
			}
		}
		#endregion
		
		#region petals
		if(barSprite.gameObject.activeInHierarchy)
		{
			// Example: 3 fed petals give 3/5 = 0.6 of the default bar height and a target alpha of
			// 30/255, about 0.12; the cap of 5 gives 50/255.
			float scale = (float)numFedPetals/(float)MAX_PETALS * barDefaultYScale;
			float barScale = Mathf.SmoothDamp(barSprite.transform.localScale.y, scale, ref velocity, 0.2f);
			Util.SetScaleY(barSprite.transform, barScale);
			
			float alpha = 10f * numFedPetals / 255f;
			// velocity was used for the scale, so it is zeroed before reuse
			// for alpha.
			velocity = 0f;
			float barAlpha = Mathf.SmoothDamp (barSprite.color.a, alpha, ref velocity, 0.1f);
			barSprite.color = Util.SetAlpha(barSprite.color, barAlpha);
		}
		#endregion
	}
	#endregion
	
	#region api
	public void FeedPetal ()
	{
		// The first petal shows the bar at local y 0 and fully transparent, so Update fades it in.
		if(!barSprite.gameObject.activeInHierarchy)
		{
			barSprite.gameObject.SetActive(true);
			Util.SetLocalPosY(barSprite.transform, 0f);
			barSprite.color = Util.SetAlpha(barSprite.color, 0f);
		}
		numFedPetals = Mathf.Min(numFedPetals+1, MAX_PETALS);
	}
	
	public void ResetPetals ()
	{
		numFedPetals = 0;
	}
	
	/// <summary>
	/// Sets secretRevealed so Start and Update stop skipping this star; Setup calls this when the
	/// secret was already found.
	/// </summary>
	public void Reveal ()
	{
		spriteRenderer.enabled = outlineSprite.enabled = true;
		secretRevealed = true;
		GameState.Instance.GooglePlay_UnlockAchievement_BlueStar();
	}
	#endregion
}
