/*
 * Slides this object from its starting local position along movementVector by a curve of the
 * time-lapse ratio, reversed on chapter planets other than its own.
 */
using UnityEngine;

public class TimeLapseMover : LittleMissBehaviour 
{
	public Vector2 movementVector;
	public AnimationCurve movementCurve;
	public bool isOnChapterPlanet;
	public int nativeChapterIndex;

	float lerpRatio;
	Vector3 startLocalPos;

	void Awake ()
	{
		startLocalPos = transform.localPosition;
	}

	public void SetLerp (float _lerpRatio, int chapterIndex)
	{
		lerpRatio = Mathf.Clamp01(_lerpRatio);
		
		if (isOnChapterPlanet && chapterIndex != nativeChapterIndex)
		{
			lerpRatio = 1f - lerpRatio;
		}

		// Example: a curve value of 0.5 puts it halfway along movementVector.
		transform.localPosition = Vector3.Lerp (startLocalPos, startLocalPos + (Vector3)movementVector, movementCurve.Evaluate(lerpRatio));
	}
}
