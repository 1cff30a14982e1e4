/*
 * A trail that swings from its start point to the centre of the tree's camera bounds and back,
 * along a fresh random curve each second, while the tree is boosted. Setup binds the tree and
 * restarts the loop from the start point. Stop ends the movement and hides the trail two seconds
 * later, so it has time to fade.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class GrowthEnergyEffect : LittleMissBehaviour
{
    public TrailRenderer trailRenderer;

    bool isLooping = false;
    Tree tree;
    Vector3 defaultPos;
    
    // -------------------------------------------------
    void Awake()
    {
        defaultPos = transform.position;
    }
    
    // -------------------------------------------------
    public void Setup(Tree _tree)
    {
        tree = _tree;

        // Stops any loop that was running first, then the stop timer that leaves behind, so it
        // can't turn the trail off under the new loop.
        Stop();
        StopAllCoroutines();
        isLooping = true;
        trailRenderer.enabled = true;
        transform.position = defaultPos;
        StartCoroutine(Loop());
    }

    // -------------------------------------------------
    LTBezierPath CalculatePath(Vector3 start, Vector3 end)
    {
        // dir is 2D, so the sideways offsets stay in the XY plane.
        Vector2 dir = end - start;
        float dist = dir.magnitude;

        Vector2 perp = Util.PerpindicularUnitVector(dir, true);

        // Control points sit at 25 to 40% and 60 to 75% along the line, each pushed sideways by 10
        // to 25% of its length on a random side, so the curve bows one way or snakes.
        Vector3 control1 = start + (Vector3)(Random.Range(0.25f, 0.4f) * dir);
        control1 += (Vector3)(dist * Util.RandomSign() * Random.Range(0.1f, 0.25f) * perp);

        Vector3 control2 = start + (Vector3)(Random.Range(0.6f, 0.75f) * dir);
        control2 += (Vector3)(dist * Util.RandomSign() * Random.Range(0.1f, 0.25f) * perp);

        return new LTBezierPath(new Vector3[] { start, control1, control2, end });
    }

    // -------------------------------------------------
    public void Stop()
    {
        // The guard keeps repeated calls from starting more stop timers.
        if (!isLooping)
            return;

        StartCoroutine(Stop_Internal());
    }

    // -------------------------------------------------
    IEnumerator Stop_Internal()
    {
        isLooping = false;
        StopAllCoroutines();
        LeanTween.cancel(gameObject);

        yield return new WaitForSeconds(2);

        trailRenderer.enabled = false;
    }

    // -------------------------------------------------
    IEnumerator Loop()
    {
        float time = 0.5f;

        while (true)
        {
            LTBezierPath ltPath = CalculatePath(transform.position, tree.GetCamBounds().center);
            // The return leg retraces the same curve.
            Vector3[] reversePath = ltPath.pts.Reverse().ToArray();

            // start
            LeanTween.move(gameObject, ltPath.pts, time).setEase(LeanTweenType.easeInOutSine);
            yield return new WaitForSeconds(time);

            // reverse
            LeanTween.move(gameObject, reversePath, time).setEase(LeanTweenType.easeInOutSine);
            yield return new WaitForSeconds(time);

            if (!tree.IsBoosted())
            {
                Stop();
                yield break;
            }
        }
    }

    // -------------------------------------------------
    IEnumerator RecycleMe(float time)
    {
        // Waiting for the trail's lifetime as well lets the trail fade fully before the object is
        // reused.
        yield return new WaitForSeconds(time + trailRenderer.time);
        this.Recycle();
    }
}
