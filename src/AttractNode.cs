/*
 * A draggable node pulls nearby tree branches toward itself each frame and plays a looping hum
 * that is loud only while it is dragged. Start registers the node with GameState, sizes its
 * sprites from innerRadius and radius, and caches the values that later methods scale from. Update
 * scans every tree's branches, asks each one whether it may be attracted this frame, and passes a
 * pull ratio that grows as the branch gets closer. Reset sends the node back to its start only
 * after it has left the camera view, and the drag overrides shrink the glow and pick a new target
 * volume.
 */
using System.Collections;
using UnityEngine;

[SelectionBase]
public class AttractNode : DragNode {
    private const int BRANCH_LIST_COUNT = 100;

    [Range(0.1f, 10f)] public float innerRadius = 1f;
	/// <summary>
	/// Pull range. Start copies it into defaultRadius and radiusSqr, so any change after Start has
	/// to go through SetRadiusRatio.
	/// </summary>
	[Range(0.1f, 10f)] public float radius = 2.5f;
	[Range(0.01f, 10f)] public float strength = 1f;

	public SpriteRenderer radiusSprite = null;
	public SpriteRenderer glowSprite = null;
	public SpriteRenderer auraSprite = null;

	public bool highlight = true;
	public bool repel;

    public SpriteRenderer dragIcon;

	public bool dontScale;
	public bool isSawBlade;

	float radiusSqr;
	bool isActive = true;

	float defaultRadius;
	float defaultGlowScale;

	float defaultVolume;

	protected override void Start()
	{
		base.Start();

		if (isDraggable) {
			nubStartColor = nubs[0].color;
		}

		GameState.Instance.attractNodes.Add(this);

		if (!dontScale) {
		    // With innerRadius 1 the node's scale is 0.2. The radius sprite is divided by that
		    // scale so its world size follows radius alone: radius 2.5 gives 2.5 * 8 * 0.25 = 5
		    // local units.
		    transform.localScale = Vector3.one * innerRadius * 2f * 0.1f;
		    radiusSprite.transform.localScale = Vector3.one * radius * 8f * (0.05f / transform.localScale.x);
		}

        startPos = transform.position;
		player = GameState.Instance.player;

		defaultRadius = radius;
		radiusSqr = radius * radius;

		if (!isSawBlade) {
			defaultVolume = audio.volume;
			audio.volume = 0f;
			// Reseeding from the level override and the node's place in the list makes the pitch
			// jitter, a range of ±2.5%, repeat from run to run while differing between nodes.
			Random.seed = LevelState.Instance.randomSeedOverride + GameState.Instance.attractNodes.Count;
			audio.pitch = Random.Range(0.975f, 1.025f);
			audio.Play();
		}

		if (radiusSprite != null) {
			radiusSprite.enabled = false;
		}

		if (glowSprite != null) {
			defaultGlowScale = glowSprite.transform.localScale.x;
		}

        // On this level the node starts switched off, with its nubs hidden, dragging blocked and
        // its glow shrunk. Update switches it back on the first time a branch comes into range.
        if (PruneUtil.IsLevel("Attract00")) {
            Toggle(false);
        }
	}

	/// <summary>
	/// Returns early when the state is unchanged, so the per-frame call from Update does not
	/// restart the nub fade or the glow tween.
	/// </summary>
	void Toggle(bool value) {
		if (value == isActive) {
			return;
		}

		isActive = value;

		if (isActive) {
			isDraggable = canDrag = true;

			foreach (SpriteRenderer nub in nubs) {
				nub.gameObject.SetActive(true);
				GameState.Instance.ColorFrom(nub.gameObject, nub.color.SetAlpha(0f), 2f);
			}
            
			LeanTween.scale(glowSprite.gameObject, Vector3.one * defaultGlowScale, 2f);
		}
		else {
			isDraggable = canDrag = false;

			foreach (SpriteRenderer nub in nubs) {
				nub.gameObject.SetActive(false);
			}

		    glowSprite.transform.localScale = Vector3.one * defaultGlowScale * 0.85f;
		}
	}

	/// <summary>
	/// Scales from the radius captured in Start, so repeated calls don't compound: ratio 0.5 on a
	/// default of 2.5 always gives 1.25 and radiusSqr 1.5625.
	/// </summary>
	public void SetRadiusRatio(float ratio) {
		radius = defaultRadius * ratio;
		radiusSqr = radius * radius;
	}

	void Update() {
		float dragStrength = isDragging ? 1.33f : 1f;
		TreeBranch branch = null;
        float dist;
        foreach (Tree tree in GameState.Instance.trees) {
            for (int i = 0; i < tree.GetTreeBranches().Length; i++) {
                branch = tree.GetTreeBranches()[i];

                if (branch == null) {
                    // The branch array is treated as filled up to its first null entry, so the
                    // scan stops there.
                    break;
                }

                // if tree is decaying then no pull
                if (tree.isDecaying) {
                    continue;
                }

                if (!branch.IsRoundRobinTurn(-1, -1)) {
                    continue;
                }

                if (!branch.CanAttract()) {
                    continue;
                }

                // A result of -1 means the branch is out of range; any other value is a distance
                // that is compared against radius below.
                dist = PruneUtil.IsBetween(collider2D, branch, 0f, radiusSqr);

                if (dist != -1f) {
                    if (!isActive) {
						Toggle(true);
					}

                    // Closer branches pull harder: a distance of 1 with radius 2.5 gives ratio
                    // 0.6, and a branch at the edge gives 0.
                    float ratio = 1f - dist / radius;
					branch.Attract(transform.position, ratio, highlight, strength * dragStrength, isSawBlade, radius);
                }
            }
        }

		if (!isSawBlade) {
			// ramp volume up while dragging, down otherwise
		    float volumeVelocity = 0f;
			if (isDragging) {
		        audio.volume = Mathf.SmoothDamp(audio.volume, defaultVolume, ref volumeVelocity, 0.1f);
		    }
			else {
		        audio.volume = Mathf.SmoothDamp(audio.volume, 0f, ref volumeVelocity, 0.15f);
		    }
		}
	}

	/// <summary>
	/// With all margins at zero the test is the plain viewport square from 0 to 1 on each axis, so
	/// a node still on screen stays where it is.
	/// </summary>
	public override void Reset() {
		
		bool outOfBounds = false;
		
		Vector3 viewportPt = Camera.main.WorldToViewportPoint(transform.position);

		const float LEFT_MARGIN   = 0f;
		const float RIGHT_MARGIN  = 0f;
		const float BOTTOM_MARGIN = 0f;
		const float TOP_MARGIN    = 0f;

		if (viewportPt.x < LEFT_MARGIN     || viewportPt.x > 1f - RIGHT_MARGIN ||
		    viewportPt.y < BOTTOM_MARGIN || viewportPt.y > 1f - TOP_MARGIN) {
			outOfBounds = true;
		}

		if (outOfBounds) {
			StartCoroutine(Reset_Internal());
		}
	}

	IEnumerator Reset_Internal() {
		
		// Alphas are read before any fade so the fade-in below can restore them; every nub returns
		// to the first nub's alpha.
		float defaultSpriteAlpha = spriteRenderer.color.a;
		float defaultGlowAlpha = glowSprite.color.a;
		float defaultAuraAlpha = auraSprite.color.a;
		float defaultNubAlpha = nubs[0].color.a;
		float helperAlpha = helperSprite != null ? helperSprite.color.a : 0f;

		// A visible node fades out over a second before it jumps back to startPos; an off-screen
		// one is made transparent at once.
		if (glowSprite.isVisible) {
			float fadeOutTime = 1f;
			GameState.Instance.ColorTo(gameObject, spriteRenderer.color.SetAlpha(0f), fadeOutTime);
			GameState.Instance.ColorTo(glowSprite.gameObject, glowSprite.color.SetAlpha(0f), fadeOutTime);
			GameState.Instance.ColorTo(auraSprite.gameObject, auraSprite.color.SetAlpha(0f), fadeOutTime);
			if (helperSprite != null) {
				GameState.Instance.ColorTo(helperSprite.gameObject, helperSprite.color.SetAlpha(0f), fadeOutTime);
			}
			foreach (SpriteRenderer nub in nubs) {
				GameState.Instance.ColorTo(nub.gameObject, nub.color.SetAlpha(0f), fadeOutTime);
			}
			yield return new WaitForSeconds(fadeOutTime);
		}
		else {
			// Immediately disappear if off screen
			spriteRenderer.color = spriteRenderer.color.SetAlpha(0f);
			glowSprite.color = glowSprite.color.SetAlpha(0f);
			auraSprite.color = auraSprite.color.SetAlpha(0f);
			if (helperSprite != null) {
				helperSprite.color = helperSprite.color.SetAlpha(0f);
			}
			foreach (SpriteRenderer nub in nubs) {
				nub.color = nub.color.SetAlpha(0f);
			}
		}

		transform.position = startPos;

		float fadeInTime = 1.5f;
		GameState.Instance.ColorTo(gameObject, spriteRenderer.color.SetAlpha(defaultSpriteAlpha), fadeInTime);
		GameState.Instance.ColorTo(glowSprite.gameObject, glowSprite.color.SetAlpha(defaultGlowAlpha), fadeInTime);
		GameState.Instance.ColorTo(auraSprite.gameObject, auraSprite.color.SetAlpha(defaultAuraAlpha), fadeInTime);
		if (helperSprite != null) {
			GameState.Instance.ColorTo(helperSprite.gameObject, helperSprite.color.SetAlpha(helperAlpha), fadeInTime);
		}
		foreach (SpriteRenderer nub in nubs) {
			GameState.Instance.ColorTo(nub.gameObject, nub.color.SetAlpha(defaultNubAlpha), fadeInTime);
		}
	}

	public override void StartDrag() {

		base.StartDrag();

		LeanTween.scale(glowSprite.gameObject, Vector3.one * 0.875f * defaultGlowScale, 0.15f);

		// The new value becomes the target that Update damps toward while dragging. It is also
		// applied at once, so the hum starts without a ramp.
		audio.volume = defaultVolume = Random.Range(0.2f, 0.4f);
	}

	/// <summary>
	/// Restores the glow that StartDrag shrank to 87.5%, over 0.3 seconds; the volume falls through
	/// Update.
	/// </summary>
	public override void StopDrag() {

		base.StopDrag();

		LeanTween.scale(glowSprite.gameObject, Vector3.one * defaultGlowScale, 0.3f);
	}
}
