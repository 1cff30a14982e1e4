/*
 * Rotates a shadow sprite to point away from the sun and marks tree branches as in or out of it.
 * Awake gives each shadow a slot in a round robin of up to five. Each visible frame, Update
 * re-aims the shadow unless it is fixed, but it tests branches only on its own turn. Each test
 * then advances branchesRoundRobinIndex, so branches are checked in rotating subsets. An optional
 * pivot is placed above the shadow so rotation turns the pivot instead.
 */
using UnityEngine;
using System.Collections;

public class Shadow : Moveable {
	private const int MAX_ROUND_ROBIN_SIZE = 5;
	private static int roundRobinSize;
	public bool fixedShadow;
	private int id;
	private int roundRobinID;
	protected int branchesRoundRobinIndex;
	public static int numShadows = 0;
	public Sun sunOverride;
	public Transform pivot;
	private Vector3 lastSunPos;
	protected bool isSmog;
	public float upAngle = -1;
	public float maxAngleRelativeToUp = -1;
	private Vector3 refPos;
	
	protected override void Awake () {
		if(GameState.Instance.chapterIndex == 2) {
			spriteRenderer.color = Util.SetAlpha(spriteRenderer.color, 125.0f / 255.0f);
		}
		base.Awake();
		// numShadows only counts live shadows, so a new shadow can reuse a live one's slot and
		// roundRobinSize can shrink below the slots of older shadows.
		id = numShadows;
		numShadows++;
		roundRobinID = id % MAX_ROUND_ROBIN_SIZE;
		roundRobinSize = Mathf.Min(numShadows, MAX_ROUND_ROBIN_SIZE);
		if(pivot != null) {
			// Inserts the pivot between the shadow and its old parent, so rotating the pivot
			// swings the shadow around it.
			pivot.transform.parent = transform.parent;
			transform.parent = pivot.transform;
		}
		Vector3 pos = transform.position;
		// Flattens the shadow onto z = 0.
		pos.z = 0.0f;
		transform.position = pos;
	}
	
	private IEnumerator FadeIn() {
		// Starts from fully transparent and fades to defaultColor over two seconds.
		spriteRenderer.color = Util.SetAlpha(defaultColor, 0.0f);
		float fadeTime = 2.0f;
		GameState.Instance.ColorTo(gameObject, defaultColor, fadeTime);
		yield break;
	}
	
	void OnDestroy() {
		numShadows--;
		if(numShadows < 0) {
			numShadows = 0;
		}
	}
	
	public bool IsRoundRobinTurn() {
		// With slots 0..4 and size 5, shadow id 7 runs on frames where frameCount % 5 == 2. A slot
		// past a size that shrank wraps into it.
		return Time.frameCount % roundRobinSize == roundRobinID % roundRobinSize;
	}
	
	protected virtual void Update () {
		if(spriteRenderer.enabled == true && spriteRenderer.isVisible == false) {
			return;
		}
		if(GameState.Instance.ShouldSleep() == true) {
			return;
		}
		if(fixedShadow == false) {
			UpdateShadowPos(sunOverride);
		}
		if(IsRoundRobinTurn() == false) {
			return;
		}
		UpdateBranchesInShadow();
		branchesRoundRobinIndex++;
	}
	
	private void UpdateShadowPos(Sun sunOverride = null) {
		Sun sun = sunOverride != null ? sunOverride : LevelState.Instance.sun;
		if(sun != null) {
			spriteRenderer.enabled = true;
			refPos = Vector3.zero;
			Vector3 pos = sun.transform.position - refPos;
			// Gives a signed angle of the sun from up, then adds 180 to point away: a sun straight
			// right yields 90, straight left 270, straight up 180.
			float angle = -Vector3.Angle(Vector3.up, pos);
			float sign = Mathf.Sign(Vector3.Dot(pos, Vector3.right));
			angle = sign * angle;
			float newAngle = angle + 180.0f;
			// Only while playing, the angle is clamped to upAngle plus or minus
			// maxAngleRelativeToUp, and alpha fades linearly to zero at the limit; with upAngle 0
			// and limit 40, an angle of 20 gives half the default alpha.
			if(Application.isPlaying == true && maxAngleRelativeToUp >= 0.0f) {
				newAngle = Util.ClampAngle(newAngle, upAngle - maxAngleRelativeToUp, upAngle + maxAngleRelativeToUp);
				float newAlpha = Mathf.Lerp(defaultColor.a, 0.0f, Mathf.Abs(Mathf.DeltaAngle(upAngle, newAngle)) / maxAngleRelativeToUp);
				spriteRenderer.color = Util.SetAlpha(spriteRenderer.color, newAlpha);
			}
			if(pivot != null) {
				Util.SetRotZ(pivot.transform, newAngle);
			}
			else {
				Util.SetRotZ(transform, newAngle);
			}

			lastSunPos = sun.transform.position;
		}
		else {
			// With no sun the shadow is hidden; Update goes on, so it shows again when a sun appears.
			spriteRenderer.enabled = false;
		}
	}

	private void UpdateBranchesInShadow(bool smog = false) {
		for(int i = 0; i < GameState.Instance.trees.Count; i++) {
			Tree tree = GameState.Instance.trees[i];
			if(tree.isDecaying == true) {
				continue;
			}
			if(tree.IsInFullBounds(collider2D.bounds) == false) {
				continue;
			}
			for(int j = 0; j < tree.GetTreeBranches().Length; j++) {
				TreeBranch branch = tree.GetTreeBranches()[j];
				if(branch == null) {
					break;
				}
				if(branch.IsRoundRobinTurn(branchesRoundRobinIndex) == false) {
					continue;
				}
				// A branch already in this shadow is released once it leaves the collider; others
				// are tested only when ShouldCheckInShadow allows, and marked once inside.
				if(branch.IsInThisShadow(this) == true) {
					if(PruneUtil.IsInside(collider2D, branch, -1.0f) == false) {
						branch.OutOfShadow(this);
					}
				}
				else {
					if(branch.ShouldCheckInShadow() == false) {
						continue;
					}
					if(PruneUtil.IsInside(collider2D, branch, -1.0f) == true) {
						branch.InShadow(this);
					}
				}
			}
		}
	}
}
