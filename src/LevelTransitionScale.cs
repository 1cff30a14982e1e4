/*
 * Scales a sprite piece up to a larger transition size and back down to its resting size during
 * level transitions. While it transitions, the piece sits on the "Effects" sorting layer and its
 * collider is off. Start registers the piece in GameState's list, and OnDestroy removes it.
 * SetupTransitions records the rest size and sorting, then starts the piece scaled up unless this
 * is the first level or the intro is skipped. ScaleUp tweens with LeanTween and ScaleDown with
 * iTween; each stops the other's tween first. Setting dontScale turns off every path except
 * SnapToScaleDown.
 */
using UnityEngine;
using System.Collections;

public class LevelTransitionScale : LittleMissBehaviour {
	[SerializeField] private bool dontScale;
	public SpriteRenderer noiseSprite;
	private float scaleUpSize;
	private string defaultSortingLayerName;
	private int defaultSortingOrder;
	public float defaultSize { get; private set; }
	public bool isTransitioning { get; private set; }

	/// <summary>
	/// Marks the piece as transitioning as early as Awake, so it counts as transitioning before
	/// SetupTransitions runs in Start; a disabled component or dontScale leaves the flag false.
	/// </summary>
	void Awake() {
		if(enabled == false) {
			return;
		}
		if(dontScale == true) {
			return;
		}
		isTransitioning = true;
	}

	void Start() {
		GameState.Instance.levelTransitionScaleNodes.Add(this);
		SetupTransitions();
	}

	void OnDestroy() {
		Util.RemoveSwapLast<LevelTransitionScale>(GameState.Instance.levelTransitionScaleNodes, this);
	}

	private void SetupTransitions() {
		if(dontScale == true) {
			return;
		}
		defaultSize = transform.localScale.x;
		scaleUpSize = LevelState.Instance.GetTransitionScaleUpSize(transform.position, transform.localScale.x / spriteRenderer.bounds.extents.x);
		defaultSortingLayerName = spriteRenderer.sortingLayerName;
		defaultSortingOrder = spriteRenderer.sortingOrder;
		// The first level and skipped intros keep the piece at rest size, so it is not
		// transitioning.
		if(GameState.skipIntroTransition || GameState.Instance.IsFirstLevel() == true) {
			isTransitioning = false;
			return;
		}
		transform.localScale = Vector3.one * scaleUpSize;
		spriteRenderer.sortingLayerName = "Effects";
		spriteRenderer.sortingOrder = 1;

		if(collider2D != null) {
			collider2D.enabled = false;
		}
	}

	public void ScaleUp(float time) {
		if (dontScale == true) {
			return;
		}
		// A scale-down still waiting to restore sorting and collider is stopped first.
		StopAllCoroutines();
		StartCoroutine(ScaleUp_Internal(time));
	}

	private IEnumerator ScaleUp_Internal(float time) {
		isTransitioning = true;
		// Halts a scale-down still tweening, so it cannot fight the LeanTween scale-up.
		iTween.Stop(gameObject);
		spriteRenderer.sortingLayerName = "Effects";
		spriteRenderer.sortingOrder = 1;
		if(collider2D != null) {
			collider2D.enabled = false;
		}
		// Recomputed from the current scale, which may be partway through a cut-short scale-down.
		scaleUpSize = LevelState.Instance.GetTransitionScaleUpSize(transform.position, transform.localScale.x / spriteRenderer.bounds.extents.x);
		LeanTween.scale(gameObject, Vector3.one * scaleUpSize, time).setEase(LeanTweenType.easeInSine);
		yield break;
	}

	public void ScaleDown(float time) {
		if (dontScale == true) {
			return;
		}
		StartCoroutine(ScaleDown_Internal(time));
	}

	private IEnumerator ScaleDown_Internal(float time) {
		isTransitioning = true;
		spriteRenderer.sortingLayerName = "Effects";
		spriteRenderer.sortingOrder = 1;
		if(collider2D != null) {
			collider2D.enabled = false;
		}
		// Stops any running LeanTween scale-up so it cannot fight the iTween scale-down.
		LeanTween.cancel(gameObject);
		iTween.ScaleTo(gameObject, iTween.Hash("time", time, "easeType", iTween.EaseType.easeOutQuad,
		                                      "scale", Vector3.one * defaultSize));
		// Waits exactly the tween time before restoring sorting and collider; a ScaleUp in the
		// meantime cancels this wait through StopAllCoroutines.
		yield return new WaitForSeconds(time);
		spriteRenderer.sortingLayerName = defaultSortingLayerName;
		spriteRenderer.sortingOrder = defaultSortingOrder;
		if(collider2D != null) {
			collider2D.enabled = true;
		}
		if(noiseSprite != null) {
			// Fades the noise sprite in from alpha 0 to its current color over one second.
			iTween.ColorFrom(noiseSprite.gameObject, Util.SetAlpha(noiseSprite.color, 0.0f), 1.0f);
		}
		isTransitioning = false;
		yield break;
	}

	/// <summary>
	/// Restores rest scale, sorting and collider at once, with no tween and no dontScale check.
	/// </summary>
	public void SnapToScaleDown() {
		transform.localScale = defaultSize * Vector3.one;
		spriteRenderer.sortingLayerName = defaultSortingLayerName;
		spriteRenderer.sortingOrder = defaultSortingOrder;
		if(collider2D != null) {
			collider2D.enabled = true;
		}
	}

	public void SetDontScale(bool value) {
		dontScale = value;
	}
}
