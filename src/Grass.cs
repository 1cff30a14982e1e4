/*
 * A blade of grass built from a chain of segment prefabs that shrink toward the tip and sway in
 * random gusts. Setup registers it in GameState's grass list and starts both the build and the
 * wind loop. Single grass sets itself up on enable. Calling Wind makes the next gust also carry
 * the level's wind.
 */
using UnityEngine;
using System.Collections;

public class Grass : LittleMissBehaviour
{
    public GrassParms parms;
    public bool single = false;     // will only create itself if not spawned by vase (used for Level03)

	[HideInInspector]	public GrassSegment[] segments;

    // ------------------------------------------
    void Awake()
    {
    }
        
    // ------------------------------------------
    void OnEnable()
    {
		windImpulse = false;

        if (single)
            Setup();
    }

	// ------------------------------------------
	public void Setup(GrassParms parmsOverride = null)
	{
		if (parmsOverride != null)
			parms = parmsOverride;

        segments = new GrassSegment[parms.numSegments];

        GameState.Instance.grass.Add(this);
        // MakeGrass runs to its end before its only yield, so segments is fully filled before
        // RunWind starts reading it.
        StartCoroutine(MakeGrass());
		StartCoroutine(RunWind());
	}

    // ------------------------------------------
    public void Pool()
    {

    }

	// ------------------------------------------
	IEnumerator MakeGrass()
	{
		// create!
		GrassSegment parent = null;
		// The first scale lies within scaleRandom of startScale, and each later segment is
		// multiplied by 1 minus (scaleChange plus or minus scaleRandom). With defaults the first
		// is 0.9 to 1.1 and each step multiplies by 0.7 to 0.9.
		float scale = parms.startScale - parms.scaleRandom + Random.Range(0f, 2f * parms.scaleRandom);

		for (int i = 0; i < parms.numSegments; i++)
		{
			Quaternion rot = Quaternion.Euler(0, 0, transform.eulerAngles.z + Random.Range(-10f, 10f));
			GameObject obj = parms.segmentPrefab.Spawn(Vector3.zero, rot).gameObject;

            GrassSegment segment = obj.GetComponentInChildren<GrassSegment>();
            segments[i] = segment;
            // Each segment chains to the one before; only the last is marked as the top.
            segment.Setup(this, parent, scale, i, i == (parms.numSegments - 1));
			parent = segment;

			// next scale
			float scaleChange = parms.scaleChange - parms.scaleRandom + Random.Range(0f, 2f * parms.scaleRandom);
			scale *= 1f - scaleChange;
		}

		yield break;
	}

	// --------------------------------------------------
	bool windImpulse = false;

	public void Wind()
	{
		windImpulse = true;
	}

	// --------------------------------------------------
	public IEnumerator RunWind()
	{
		float time = 0f;

		while (true)
		{
			Vector2 wind = new Vector2(Random.Range(-25f, 25f), 0f);

			if (windImpulse)
				wind += LevelState.Instance.wind;

			time = Random.Range(0.3f, 0.5f);
			// Only one gust takes the level wind per Wind call.
			windImpulse = false;

			for (int i = 0; i < segments.Length; i++)
                segments[i].Wind(wind, time);

			// The wait covers a segment's 0.75 * time lean plus its 1.25 * time return, plus a
			// short gap, so gusts don't overlap.
			yield return new WaitForSeconds(2 * time + Random.Range(0.05f, 0.1f));
		}
	}

    // ------------------------------------------
    void RecycleMe()
    {
        this.Recycle();
        Util.RemoveSwapLast(GameState.Instance.grass, this);
		StopAllCoroutines();
    }
}
