/*
 * Fades a set of sprites by a time-lapse ratio, scaling each sprite's starting alpha by a curve,
 * and runs the ratio backwards on chapter planets other than its own.
 */
using UnityEngine;

public class TimeLapseAlpha : LittleMissBehaviour 
{
	public SpriteRenderer[] sprites;
	public AnimationCurve alphaCurve;
	public bool isOnChapterPlanet;
	public int nativeChapterIndex;

	float lerpRatio;
	float[] startAlphas;

	void Awake ()
	{
		startAlphas = new float[sprites.Length];
		for (int i = 0; i < sprites.Length; i++)
		{
			// Stored once so each SetLerp scales from the original alpha rather than compounding.
			startAlphas[i] = sprites[i].color.a;
		}
	}

	public void SetLerp (float _lerpRatio, int chapterIndex)
	{
		lerpRatio = Mathf.Clamp01(_lerpRatio);
		
		if (isOnChapterPlanet && chapterIndex != nativeChapterIndex)
		{
			lerpRatio = 1f - lerpRatio;
		}
		
		for (int i = 0; i < sprites.Length; i++)
		{
			sprites[i].color = Util.SetAlpha(sprites[i].color, Mathf.Lerp(0f, startAlphas[i], alphaCurve.Evaluate(lerpRatio)));
		}
	}
}
