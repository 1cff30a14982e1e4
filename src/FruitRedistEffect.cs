/*
 * Flies this object to a target along a randomized cubic Bezier curve over the given time, then
 * recycles it. Each Setup call starts one flight and its own recycle coroutine.
 */
using System.Collections;
using UnityEngine;

public class FruitRedistEffect : LittleMissBehaviour {
	public TrailRenderer trailRenderer;

	public void Setup(Fruit targetFruit, float time) {
		this.Setup(targetFruit.transform.position, time);
	}

	public void Setup(Vector3 targetPos, float time) {
		Vector2 dir = targetPos - this.transform.position;
		float dist = dir.magnitude;

		Vector2 perpUnit = Util.PerpindicularUnitVector(dir, true);

		// Control points sit 25–40% and 60–75% of the way along, each pushed to a random side by
		// 10–25% of the distance.
		Vector3 control1 = this.transform.position + (Vector3)(UnityEngine.Random.Range(0.25f, 0.4f) * dir);
		control1 += (Vector3)(dist * Util.RandomSign() * UnityEngine.Random.Range(0.1f, 0.25f) * perpUnit);

		Vector3 control2 = this.transform.position + (Vector3)(UnityEngine.Random.Range(0.6f, 0.75f) * dir);
		control2 += (Vector3)(dist * Util.RandomSign() * UnityEngine.Random.Range(0.1f, 0.25f) * perpUnit);

		Vector3[] pts = new Vector3[] { this.transform.position, control1, control2, targetPos };
		LTBezierPath path = new LTBezierPath(pts);

		LeanTween.move(this.gameObject, path.pts, time).setEase(LeanTweenType.easeInOutSine);

		this.StartCoroutine(this.RecycleMe(time));
	}

	private IEnumerator RecycleMe(float time) {
		// Adding the trail's lifetime lets the trail fade out before recycling.
		yield return new WaitForSeconds(time + this.trailRenderer.time);

		this.Recycle();
	}
}
