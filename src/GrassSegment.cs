/*
 * One segment of a grass chain. Each segment sits inside its own container transform. Setup
 * parents that container under the previous segment's container, or under the grass for the base,
 * and each frame moves it to a point along the parent segment. So turning one container bends
 * everything above it. Wind tilts the container toward a gust and then back.
 */
using UnityEngine;
using System.Collections;

public class GrassSegment : LittleMissBehaviour
{
	public Sprite topSprite;

    // Private
    Transform containerTransform;

    GrassSegment parentSegment;     // may be null
	Grass grass;

    float parentOffset;
	bool isTop;
	int depth;
    Vector3 defaultScale;
    Sprite defaultSprite;

    // ------------------------------------------
    void Awake()
    {
        // The parent is the container that gets reparented and rotated; the segment itself is only
        // scaled.
        containerTransform = transform.parent;
        defaultScale = transform.localScale;
        defaultSprite = spriteRenderer.sprite;
		
    }

	// ------------------------------------------
	public void Setup(Grass _grass, GrassSegment _parentSegment, float scale, int _depth, bool _isTop = false)
	{
		grass = _grass;
		parentSegment = _parentSegment;

		if (parentSegment != null)
		{
			// chain of parenting:
			containerTransform.parent = parentSegment.containerTransform;
			containerTransform.position = parentSegment.GetPos();
		}
		else
		{
			containerTransform.parent = grass.transform;
			containerTransform.position = grass.transform.position;
		}

		transform.localScale = defaultScale * scale;	// hacking the scaling
        parentOffset = grass.parms.trunkTopOffset.y;
		depth = _depth;
		isTop = _isTop;

		// A reused segment that was a top before gets its own sprite back.
		spriteRenderer.sprite = isTop ? topSprite : defaultSprite;
	}
	
	// ------------------------------------------
	void Update()
	{
        UpdateRelativeToParent(false);
    }
    

    // ------------------------------------------
    void UpdateRelativeToParent(bool forceUpdate = false)
    {
		if (parentSegment == null)
            return;

        // The default offset of 0.97 of the parent's height puts the joint just under its tip.
        Vector3 newPos = parentSegment.GetPos(parentOffset);
        containerTransform.position = newPos;
    }

    // ------------------------------------------
    public bool Wind(Vector2 amount, float time)
    {
		StartCoroutine(Wind_Internal(amount, time));

        return true;
    }

	// ------------------------------------------
	IEnumerator Wind_Internal(Vector2 amount, float time)
    {
		// amount in # pixels to move at top, go to angle
        float angle = -Vector2.Angle(Vector2.up, amount);
        float sign = Mathf.Sign(Vector2.Dot(amount, Vector2.right));

        angle = sign * angle;

        float oldAngle = containerTransform.eulerAngles.z;
        // Normalised to -180..180 so the lerp and the return tween work from a signed angle.
        oldAngle = Mathf.DeltaAngle(0, oldAngle);

		// Example: a gust of (25, 0) gives a target of -90 degrees. The ratio of 0.25 is
		// multiplied by 0.2 at the base, rising to 0.4 at the tip, so the base turns 5% and the
		// tip 10% of the way.
		float ratio = amount.magnitude / 100f;
		// Max(1, ...) avoids a division by zero for one-segment grass.
		ratio *= Mathf.Lerp(0.2f, 0.4f, (float)depth / Mathf.Max(1, grass.parms.numSegments - 1));
        angle = Mathf.LerpAngle(oldAngle, angle, ratio);

		// in
		LeanTween.rotateZ(containerTransform.gameObject, angle, 0.75f * time).setEase(LeanTweenType.easeInOutQuad);
		yield return new WaitForSeconds(0.75f * time);

		// back
		LeanTween.rotateZ(containerTransform.gameObject, oldAngle, 1.25f * time).setEase(LeanTweenType.easeInOutQuad);
    }

    // ------------------------------------------
    public Vector3 GetPos(float fraction = 1f)
    {
		// Point along the segment's up axis at the given fraction of its world height, measured
		// from the container.
		return containerTransform.position + transform.rotation * Vector3.up * (transform.lossyScale.y * fraction);
    }
}
