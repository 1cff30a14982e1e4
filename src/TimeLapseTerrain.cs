/*
 * Morphs the first terrain in cycleTerrain through each later terrain in turn, editing its key and
 * curve points in place and rebuilding its mesh. Setup snapshots the current key points, splits
 * them into moving and static against the current target, and records curve-point offsets. Play's
 * coroutine drives BuildTerrain from 0 to 1 per transition, then advances the cycle index and
 * reruns Setup, so each transition starts from the shape the last one left.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class TimeLapseTerrain : LittleMissBehaviour {
	public PolyMesh[] cycleTerrain;
	public float[] cycleTimes;

	public float timeStep = 0.1f;
	public bool isPlanetTerrain;
	public Vector3 planetOrigin;

	public float[] delayTimes;

	public float noiseTimeStep = -1f;

	public AnimationCurve transformCurve;
	public AnimationCurve noiseCurve;

	public float lerpRatioStep = 0.01f;
	public bool editorOverride;
	[Range(0, 1)]
	public float lerpRatioEditor;

	private PolyMesh sourceTerrain;
	private PolyMesh currTargetTerrain;

	private List<Vector3> sourceKeyPoints;
	private List<int> movingPoints;
	private List<int> staticPoints;

	private List<int> movingCurvePoints;
	private List<Vector2> movingCurveSourceOffsets;
	private List<Vector2> movingCurveTargetOffsets;

	private int currCycleIndex;

	private float lastLerpRatio = -1f;
	private float lastUpdateTime = -1f;
	private float lastNoiseUpdateTime = -1f;

	private Vector3[] noiseVecs;

	private void Awake() {
		this.Setup();
	}

	/// <summary>
	/// Must run before BuildTerrain; all lists are rebuilt from scratch on each call.
	/// </summary>
	private void Setup() {
		this.SetSourceAndTargetTerrains();

		this.sourceKeyPoints = new List<Vector3>(50);
		this.sourceKeyPoints.AddRange(this.sourceTerrain.keyPoints);

		this.movingPoints = new List<int>(50);
		this.staticPoints = new List<int>(50);
		this.movingCurvePoints = new List<int>(50);
		this.movingCurveSourceOffsets = new List<Vector2>(50);
		this.movingCurveTargetOffsets = new List<Vector2>(50);
		for (int ii = 0; ii < this.sourceTerrain.keyPoints.Count; ii++) {
			// Only points differing from the target are animated; static points are never touched
			// by BuildTerrain.
			if (this.sourceTerrain.keyPoints[ii] != this.currTargetTerrain.keyPoints[ii]) {
				this.movingPoints.Add(ii);
				// Curve point i spans key points i and i+1, so a moving key point affects its own
				// curve point and the previous one, wrapping to the last for index 0; Distinct
				// below removes duplicates from neighbouring moving points.
				int prevPtIndex = (ii - 1 < 0) ? this.sourceTerrain.curvePoints.Count - 1 : ii - 1;
				this.movingCurvePoints.Add(prevPtIndex);
				this.movingCurvePoints.Add(ii);
			}
			else {
				this.staticPoints.Add(ii);
			}
		}

		this.noiseVecs = new Vector3[this.movingPoints.Count];
		this.movingCurvePoints = this.movingCurvePoints.Distinct().ToList();

		this.SetupCurveOffsets();
	}

	/// <summary>
	/// Records, in movingCurvePoints order, each curve point's offset from its segment midpoint in
	/// the source and target shapes, so BuildTerrain can blend the offset and reapply it to the
	/// moving midpoint.
	/// </summary>
	private void SetupCurveOffsets() {
		for (int ii = 0; ii < this.movingCurvePoints.Count; ii++) {
			int prevPtIndex = this.movingCurvePoints[ii];
			int nextPtIndex = (prevPtIndex + 1) % this.sourceTerrain.curvePoints.Count;

			Vector2 midpoint = Vector2.Lerp(this.sourceTerrain.keyPoints[prevPtIndex], this.sourceTerrain.keyPoints[nextPtIndex], 0.5f);

			Vector2 offset = (Vector2)this.sourceTerrain.curvePoints[prevPtIndex] - midpoint;
			this.movingCurveSourceOffsets.Add(offset);

			midpoint = Vector2.Lerp(this.currTargetTerrain.keyPoints[prevPtIndex], this.currTargetTerrain.keyPoints[nextPtIndex], 0.5f);

			offset = (Vector2)this.currTargetTerrain.curvePoints[prevPtIndex] - midpoint;
			this.movingCurveTargetOffsets.Add(offset);
		}
	}

	private void SetSourceAndTargetTerrains() {
		// The first terrain is always the one deformed; the others only supply target shapes.
		this.sourceTerrain = this.cycleTerrain[0];
		this.currTargetTerrain = this.cycleTerrain[(this.currCycleIndex + 1) % this.cycleTerrain.Length];
	}

	public void Play() {
		this.StartCoroutine(this.RunTimeLapse());
	}

	private IEnumerator RunTimeLapse() {
		float startTime = Time.time;

		// Runs Length - 1 transitions: three terrains give two morphs, 0 to 1 then on to 2.
		// cycleTimes needs an entry per transition; delayTimes may be shorter.
		for (int cycleIndex = 0; cycleIndex < this.cycleTerrain.Length - 1; cycleIndex++) {
			float time = this.cycleTimes[cycleIndex];
			startTime = Time.time;

			while (Time.time <= startTime + time) {
				float lerpRatio = (Time.time - startTime) / time;
				this.BuildTerrain(lerpRatio);
				yield return new WaitForSeconds(this.timeStep);
			}

			// The loop can stop short of ratio 1, so this sets the exact end shape.
			this.BuildTerrain(1f);
			yield return new WaitForSeconds(this.timeStep);

			if (this.delayTimes.Length > cycleIndex && this.delayTimes[cycleIndex] > 0f) {
				yield return new WaitForSeconds(this.delayTimes[cycleIndex]);
			}

			this.currCycleIndex++;
			this.Setup();
		}
	}

	public void BuildTerrain(float lerpRatio) {
		// Quantizing lets the check below skip rebuilds when the ratio hasn't moved, yet a rebuild
		// still happens once timeStep has passed.
		lerpRatio = Util.RoundToNum(lerpRatio, this.lerpRatioStep);
		lerpRatio = Mathf.Clamp01(lerpRatio);
		if (lerpRatio == this.lastLerpRatio && Time.time - this.lastUpdateTime < this.timeStep) {
			return;
		}
		this.lastUpdateTime = Time.time;
		this.lastLerpRatio = lerpRatio;

		bool updateNoise = true;
		if (this.noiseTimeStep > 0f) {
			updateNoise = Time.time - this.lastNoiseUpdateTime >= this.noiseTimeStep;
		}

		for (int ii = 0; ii < this.movingPoints.Count; ii++) {
			int ptIndex = this.movingPoints[ii];

			if (updateNoise) {
				this.lastNoiseUpdateTime = Time.time;

				float noise = this.noiseCurve.Evaluate(lerpRatio);
				if (this.isPlanetTerrain) {
					// On planets noise pushes each point along its radial direction from the
					// planet origin, taken into the terrain's local space; otherwise it moves
					// points vertically.
					this.noiseVecs[ii] = ((Vector3)this.sourceKeyPoints[ptIndex] - this.sourceTerrain.transform.InverseTransformPoint(this.planetOrigin)).normalized * UnityEngine.Random.Range(-noise, noise);
				}
				else {
					this.noiseVecs[ii] = Vector3.up * UnityEngine.Random.Range(-noise, noise);
				}
			}
			
			// Without a noise step the point jumps to the blended position; with one it is eased
			// from where it is toward it by the fraction of the noise interval elapsed.
			if (this.noiseTimeStep <= 0f) {
				this.sourceTerrain.keyPoints[ptIndex] = Vector3.Lerp(this.sourceKeyPoints[ptIndex], this.currTargetTerrain.keyPoints[ptIndex] + this.noiseVecs[ii], this.transformCurve.Evaluate(lerpRatio));
			}
			else {
				Vector3 targetPos = Vector3.Lerp(this.sourceKeyPoints[ptIndex], this.currTargetTerrain.keyPoints[ptIndex], this.transformCurve.Evaluate(lerpRatio)) + this.noiseVecs[ii];
				this.sourceTerrain.keyPoints[ptIndex] = Vector3.Lerp(this.sourceTerrain.keyPoints[ptIndex], targetPos, (Time.time - this.lastNoiseUpdateTime) / this.noiseTimeStep);
			}

		}

		for (int ii = 0; ii < this.movingCurvePoints.Count; ii++) {
			int prevPtIndex = this.movingCurvePoints[ii];
			int nextPtIndex = (prevPtIndex + 1) % this.sourceTerrain.curvePoints.Count;

			// Offsets blend linearly with the ratio, not through transformCurve.
			Vector2 offset = Vector2.Lerp(this.movingCurveSourceOffsets[ii], this.movingCurveTargetOffsets[ii], lerpRatio);

			Vector2 midpoint = Vector2.Lerp(this.sourceTerrain.keyPoints[prevPtIndex], this.sourceTerrain.keyPoints[nextPtIndex], 0.5f);
			Vector4 lineSegment = new Vector4(this.sourceTerrain.keyPoints[prevPtIndex].x, this.sourceTerrain.keyPoints[prevPtIndex].y, this.sourceTerrain.keyPoints[nextPtIndex].x, this.sourceTerrain.keyPoints[nextPtIndex].y);
			// An offset that would leave the segment is dropped, so the curve point sits on the
			// midpoint.
			if (!Util.IsWithinLineSegment(midpoint + offset, lineSegment)) {
				offset = Vector2.zero;
			}

			this.sourceTerrain.curvePoints[prevPtIndex] = midpoint + offset;
		}

		// Clearing the mesh first makes BuildMesh produce a fresh one; the old one is destroyed.
		Destroy(this.sourceTerrain.GetComponent<MeshFilter>().sharedMesh);
		this.sourceTerrain.GetComponent<MeshFilter>().mesh = null;
		this.sourceTerrain.BuildMesh();
	}
}
