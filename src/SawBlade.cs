/*
 * Runs a spinning blade that cuts tree branches it overlaps, and pauses it while dragged. Update
 * scans only trees whose bounds hold the blade. For each branch that is prunable, on its
 * round-robin turn and inside the collider, it finds a cut point just outside the blade, prunes
 * there, plays a debounced cut sound and slows the blade's Moveable. Awake either pauses the blade
 * or fades its audio in over two seconds. Pause and Unpause toggle the collider, rotator, audio
 * and attract radius together.
 */
using UnityEngine;

public class SawBlade : DragNode {
	private const float CUT_SOUND_DEBOUNCE = 0.25f;
	public bool startOn = true;
	public Rotator rotator;
	public SpriteRenderer blade;
	public AttractNode attractScript;
	public Color slowColor;
	public ParticleSystem pullEffect;
	public AudioClip[] cutClips;
	 
	private bool paused;
	private float lastCutSoundTime;
	private float defaultVolume;
	private int cutSoundIndex;

	void Awake() {
		defaultVolume = GetComponent<AudioSource>().volume;
		if(startOn == false) {
			Pause();
		}
		else {
			GetComponent<AudioSource>().volume = 0.0f;
			GetComponent<AudioSource>().Play();
			iTween.AudioTo(gameObject, iTween.Hash("volume", defaultVolume, "easetype", iTween.EaseType.easeInQuad, "time", 2.0f));
		}
	}

	protected override void Start() {
		base.Start();
		player = GameState.Instance.player;
		startPos = transform.position;
		if(isDraggable == false) {
			foreach(SpriteRenderer nub in nubs) {
				nub.gameObject.SetActive(false);
			}
			canDrag = false;
		}
	}
	
	void Update() {
		if(blade.isVisible == false) {
			return;
		}
		if(GameState.Instance.ShouldSleep() == true) {
			return;
		}
		if(paused == true) {
			return;
		}
		for(int i = 0; i < GameState.Instance.trees.Count; i++) {
			Tree tree = GameState.Instance.trees[i];
			if(tree.IsInFullBounds(collider2D.bounds) == false) {
				continue;
			}
			for(int j = 0; j < tree.GetTreeBranches().Length; j++) {
				TreeBranch branch = tree.GetTreeBranches()[j];
				if(branch == null) {
					// The first null entry ends the branch array for this tree.
					break;
				}
				if(tree.isDecaying == true) {
					continue;
				}
				if(branch.CanPrune() == false) {
					continue;
				}
				if(branch.IsRoundRobinTurn() == false) {
					continue;
				}
				if(PruneUtil.IsInside(collider2D, branch, -1.0f) == false) {
					continue;
				}
				Vector2 hitPos = branch.containerTransform.position;
				float distToSawBlade = 0.0f;
				float bladeExtents = collider2D.bounds.extents.x;
				// Samples the branch from pos 1.0 down in steps of 0.1 for the first point farther
				// from the center than the blade's half-width, then cuts 0.05 further down; if pos
				// 0.6 is the first outside, the cut is at 0.55. If no sample is outside, hitPos
				// keeps the last sample.
				for(float pos = 1.0f; pos >= 0.0f; pos-=0.1f) {
					hitPos = branch.GetPos(pos);
					distToSawBlade = Vector2.Distance(transform.position, hitPos);
					if(distToSawBlade > bladeExtents) {
						hitPos = branch.GetPos(pos - 0.05f);
						break;
					}
				}

				// The cut direction is perpendicular to the line from the blade's center to the
				// cut point.
				Vector2 dir = Util.PerpindicularUnitVector(hitPos - (Vector2)transform.position);
				branch.Prune(null, hitPos, dir, true);
				PlayCutSound(branch.width);
				GetComponent<Moveable>().Slow(0.1f);
			}
		}
	}

	public void PlayCutSound(float branchWidth) {
		// Sounds closer than 0.25 s apart are dropped.
		if(Time.time - lastCutSoundTime < CUT_SOUND_DEBOUNCE) {
			return;
		}
		lastCutSoundTime = Time.time;
		// Steps to the next clip on each cut sound, so the clips take turns.
		int clipIndex = cutSoundIndex = (cutSoundIndex + 1) % cutClips.Length;
		// Volume scales with branch width: 0.06 at width 0 up to 0.20 at width 0.30 or more, so
		// width 0.15 gives 0.13. Dividing by defaultVolume offsets PlayOneShot's volume scale
		// multiplying the source's own volume.
		float vol = Mathf.Lerp(0.06f, 0.20f, branchWidth / 0.30f);
		audio.PlayOneShot(cutClips[clipIndex], vol / defaultVolume);
	}

	public override void StartDrag() {
		base.StartDrag();
		Pause();
	}

	public override void StopDrag() {
		base.StopDrag();
		Unpause();
	}

	public override void Reset() {
		transform.position = startPos;
	}

	[Signal]
	private void Pause() {
		paused = true;
		collider2D.enabled = false;
		rotator.Pause();
		audio.Pause();
		attractScript.SetRadiusRatio(0.0f);
	}

	[Signal]
	private void Unpause() {
		paused = false;
		collider2D.enabled = true;
		rotator.Unpause();
		audio.Play();
		attractScript.SetRadiusRatio(1.0f);
	}
}
