/*
 * Keeps an edge marker for one star: while the star sits above the top of the view, the marker is
 * pinned just under the top edge at the star's x, coloured and scaled to show whether the star is
 * filled. StarsScore calls Setup right after spawning the star, and Toggle fades or switches the
 * marker on or off. Update reads the star's fields and the player's progress toward the fruit goal
 * each frame.
 */
using UnityEngine;

public class StarMarker : LittleMissBehaviour
{
	const float INTRO_DISPLAY_DURATION = 3f;

	public SpriteRenderer outlineSprite;

	StarsScore starsScore;
	Star star;
	Color markerColor;
	float scaleBase;
	/// <summary>
	/// toggleEndTime stays -1 until Toggle is first called, and while it is negative Update leaves
	/// targetAlphaValue as it is.
	/// </summary>
	float baseAlpha = 1f, targetAlphaValue = 1f, toggleStartTime=-1f, toggleEndTime=-1f;
	bool isOn = true;

	public void Setup (StarsScore _starsScore, Star _star)
	{
		starsScore = _starsScore;
		star = _star;
		
		scaleBase = Util.IsPhone()? 1.33f: 0.8f;
		transform.localScale = star.transform.localScale * scaleBase;
		transform.parent = starsScore.transform;

		markerColor = spriteRenderer.color;

		if (star.secret)
		{
			markerColor = spriteRenderer.color = outlineSprite.color = star.secretColor;
			if (GameState.Instance.HasFoundSecret(-1))
			{
				outlineSprite.enabled = spriteRenderer.enabled = true;
			}
			else
			{
				outlineSprite.enabled = spriteRenderer.enabled = false;
			}
		}
	}
	
	void Start ()
	{
	}
	
	public void Toggle (bool value, float time = -1f)
	{
		isOn = value;
		targetAlphaValue = (value)? 1f: 0f;
		
		// A negative time, the default, puts the fade window in the past, for example start = now
		// - 1 and end = now, so Update's InverseLerp already returns 1 and the change is
		// immediate.
		if (time < 0f)
		{
			toggleStartTime = Time.time + time;
			toggleEndTime = Time.time;
			spriteRenderer.enabled = value;
			outlineSprite.enabled = value;
		}
		else
		{
			toggleStartTime = Time.time;
			toggleEndTime = Time.time + time;
		}
	}
	
	void Update ()
	{
		Vector3 topRight = Camera.main.ViewportToWorldPoint(Vector3.one);
		Vector3 bottomLeft = Camera.main.ViewportToWorldPoint(Vector3.zero);
		float sizeRatioY = CameraController.GetSizeRatio().y;
		// Example: a goal of 8 and a fruit score of 3 give 3 / 6 = 0.5; the ratio reaches 1 at
		// three quarters of the goal.
		float canCollectPlanetRatio = Mathf.Clamp01(GameState.Instance.player.fruitScore / (0.75f * LevelState.Instance.goalFruitScore));
		
		if (toggleEndTime >= 0f)
		{
			if (isOn)
			{
				targetAlphaValue = Mathf.InverseLerp (toggleStartTime, toggleEndTime, Time.time);
			}
			else
			{
				targetAlphaValue = 1f - Mathf.InverseLerp (toggleStartTime, toggleEndTime, Time.time);
			}
		}
		
		// toggle marker visibility based on star
		bool starVisible = (star.transform.position.y > topRight.y);
		if (!starVisible)
		{
			spriteRenderer.enabled = false;
			outlineSprite.enabled = false;
		}
		else if (!star.secret || (star.secret && star.secretRevealed))
		{
			// stop showing marker if star is filled
			spriteRenderer.enabled = star.filled;
			outlineSprite.enabled = true;

			// calculate x movement of marker
			Vector3 starPos = star.transform.position;
			starPos.y = topRight.y - 0.1f * sizeRatioY;
			
			// xPosRatio ranges from 0 to 1, with 0.5 being center of star
			float xDiff = starPos.x - starsScore.transform.position.x;
			// Measured against the score centre, so a star off to one side keeps a wider margin
			// from that edge.
			float xPosRatio = Mathf.InverseLerp(-starsScore.outerRadius, starsScore.outerRadius, xDiff);
			float xRatioRight = xPosRatio;
			float xRatioLeft = 1f-xRatioRight;
			// Example: a star at +outerRadius gives xPosRatio 1, leftDist 1.5 and rightDist 0.4,
			// so it may come within 0.4 of the right edge but keeps 1.5 from the left; both
			// margins scale with sizeRatioY.
			float leftDist = Mathf.Lerp(0.4f, 1.5f, xRatioRight)* sizeRatioY;
			float rightDist = Mathf.Lerp(0.4f, 1.5f, xRatioLeft)* sizeRatioY;
			
			starPos.x = Mathf.Clamp(starPos.x, bottomLeft.x+leftDist, topRight.x-rightDist);
			transform.position = starPos;

			// set alpha of marker
			Color emptyColor = markerColor;
			// Unfilled outlines grow more opaque as the goal nears, while filled markers settle
			// toward 0.4 alpha and flash back to full during the fill pulse; targetAlphaValue then
			// applies the Toggle fade to both.
			emptyColor.a = Mathf.Lerp (markerColor.a, 1f, canCollectPlanetRatio);
			
			Color fillColor = markerColor;
			fillColor.a = Mathf.Lerp (markerColor.a, 0.4f, canCollectPlanetRatio);
			fillColor.a = Mathf.Lerp (fillColor.a, 1f, star.fillPulseRatio);
			fillColor.a *= targetAlphaValue;
			emptyColor.a *= targetAlphaValue;
			
			spriteRenderer.color = fillColor;
			outlineSprite.color = (star.filled)? fillColor: emptyColor;
			
			// scale marker
			float extraScaleMult = (star.filled) ? 1f : Mathf.Lerp (1f, 1.33f, canCollectPlanetRatio);
			spriteRenderer.transform.localScale = star.defaultSize * scaleBase * Vector3.one * sizeRatioY * star.fillPulseScaleMult * extraScaleMult;
		}
	}
}
