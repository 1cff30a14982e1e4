/*
 * A pollen sprite attached to a branch. Setup parents it to the branch container and, after a
 * delay that grows with the tree's pollen count, pops it in by scaling up from zero. Release flies
 * it along a randomized cubic Bézier to a target while tinting it. After the flight it shrinks and
 * fades over 0.4s and recycles itself. RecycleMe stops pending coroutines first, so calling it
 * early cancels the delayed shrink.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PollenEffect : LittleMissBehaviour
{
    public Color releaseColor;

    TreeBranch myBranch;
    [HideInInspector]
    public Zone myZone;

    private Color defaultColor;

    public void Setup(TreeBranch branch, Zone zone)
    {
        myBranch = branch;
        this.transform.parent = myBranch.containerTransform;
        myZone = zone;
        // Hidden until the staggered delay ends; alpha is randomized per sprite between 0.66 and
        // 1.
        spriteRenderer.enabled = false;
        defaultColor = spriteRenderer.color;
        spriteRenderer.color = Util.SetAlpha(defaultColor, UnityEngine.Random.Range(0.66f, 1f));
        StartCoroutine(Setup_Internal());
    }
    IEnumerator Setup_Internal()
    {
        // Staggers appearance: with pollenCount 10 the delay is 0.5s plus up to 0.25s.
        yield return new WaitForSeconds(myBranch.tree.pollenCount*0.05f + UnityEngine.Random.Range(0f, 0.25f));
        spriteRenderer.enabled = true;
        transform.localScale = Vector3.zero;
        Vector3 scale = UnityEngine.Random.Range(0.01f, 0.02f) * Vector3.one;
        LeanTween.scale(gameObject, scale, 0.4f).setEase(LeanTweenType.easeOutCubic);
    }

    public void Release(Vector3 targetPos, float time)
    {
        Vector2 dir = targetPos - this.transform.position;
        float dist = dir.magnitude;
        Vector2 perp = Util.PerpindicularUnitVector(dir);

        // Control points sit at 25–40% and 60–75% of the way to the target. Each is pushed to a
        // random side by 10–25% of the distance, so every sprite curves differently.
        Vector3 control1 = this.transform.position + (Vector3)(UnityEngine.Random.Range(0.25f, 0.4f) * dir);
        control1 += (Vector3)(dist * Util.RandomSign() * UnityEngine.Random.Range(0.1f, 0.25f) * perp);
        Vector3 control2 = this.transform.position + (Vector3)(UnityEngine.Random.Range(0.6f, 0.75f) * dir);
        control2 += (Vector3)(dist * Util.RandomSign() * UnityEngine.Random.Range(0.1f, 0.25f) * perp);

        LTBezierPath path = new LTBezierPath(new Vector3[] { this.transform.position, control1, control2, targetPos });
        LeanTween.move(this.gameObject, path.pts, time).setEase(LeanTweenType.easeOutCubic);
        // Keeps the sprite's current alpha while shifting its color to releaseColor over half the
        // flight.
        GameState.Instance.ColorTo(this.gameObject, Util.SetAlpha(releaseColor, spriteRenderer.color.a), time/2.0f);
        StartCoroutine(RecycleMeDelay(time));
    }

    public void RecycleMe()
    {
        StopAllCoroutines();
        this.Recycle();
    }

    IEnumerator RecycleMeDelay(float time)
    {
        yield return new WaitForSeconds(time);
        LeanTween.scale(this.gameObject, Vector3.zero, 0.4f).setEase(LeanTweenType.easeOutCubic);
        GameState.Instance.ColorTo(this.gameObject, Util.SetAlpha(releaseColor,0f), 0.4f);
        yield return new WaitForSeconds(0.4f);
        RecycleMe();
    }
}
