/*
 * A god ray tests tree branches against its collider and tells each branch when it enters or
 * leaves the ray. It also brightens briefly when Highlight is called. Rays share a round-robin of
 * up to five slots counted from a static instance counter, so each ray scans branches only on its
 * own frames. An intro ray stays hidden, with its collider off, until FadeIn shows it and fades in
 * both sprites and its particles. Highlighting is ignored until that fade ends.
 */
using UnityEngine;
using System.Collections;

public class GodRay : Moveable {
    const int MAX_ROUND_ROBIN_SIZE = 5;

    public SpriteRenderer innerSprite;
    public ParticleSystem fx;

    public bool intro;
    public float introDelay = 4.25f;

    static int roundRobinSize;

    int id;
    int roundRobinID;

    int branchesRoundRobinIndex;

    float highlightRatio = 0f;

    Color innerDefaultColor, highlightColor, innerHighlightColor;

    bool fadingIn;

	static int numGodRays = 0;

    protected override void Awake() {
        base.Awake();

        // id comes from the live count of rays, which OnDestroy lowers again.
        id = numGodRays;
        numGodRays++;
        
        roundRobinID = id % MAX_ROUND_ROBIN_SIZE;
        roundRobinSize = Mathf.Min(numGodRays, MAX_ROUND_ROBIN_SIZE);
        
        // When introDelay is zero or less, FadeIn is not started here, so the ray stays hidden
        // until FadeIn is called.
        if (intro) {
            fadingIn = true;
            spriteRenderer.enabled = innerSprite.enabled = false;
            fx.gameObject.SetActive(false);
            collider2D.enabled = false;

            if (introDelay > 0f) {
                StartCoroutine(FadeIn());
            }
        }

        highlightColor = defaultColor = spriteRenderer.color;
        // The highlighted colors raise the outer sprite's alpha by a factor of 1.55 and double the
        // inner sprite's. UpdateHighlight blends toward them.
        highlightColor.a *= 1.55f;

        innerHighlightColor = innerDefaultColor = innerSprite.color;
        innerHighlightColor.a *= 2f;
    }

    public IEnumerator FadeIn() {
        if (introDelay > 0f) {
            yield return new WaitForSeconds(introDelay);
        }

        collider2D.enabled = true;
        audio.Play();

        spriteRenderer.enabled = innerSprite.enabled = true;
        fx.gameObject.SetActive(true);
        
        float time = 1.5f;
        GameState.Instance.ColorFrom(gameObject, spriteRenderer.color.SetAlpha(0f), time);
        GameState.Instance.ColorFrom(innerSprite.gameObject, innerSprite.color.SetAlpha(0f), time);
        
        StartCoroutine(FadeInEffect(time));
        
        yield return new WaitForSeconds(time);
        
        fadingIn = false;
    }
    
    IEnumerator FadeInEffect(float time) {
    
        // Only the particles alive when this coroutine starts, up to 1000, are recolored, with
        // their alpha climbing from 0 to 1 over the given time.
        ParticleSystem.Particle[] particles = new ParticleSystem.Particle[1000];
        int cnt = fx.GetParticles(particles);

        float t = 0f;
        while (t < time) {
            
            for (int i = 0; i < cnt; i++) {
                particles[i].color = (Color32)new Color(1f, 1f, 1f, t / time);
            }
            
            fx.SetParticles(particles, cnt);
            
            yield return null;
            
            t += Time.deltaTime;
        }
    }
    
    void OnDestroy() {
        numGodRays--;
    }

    public bool IsRoundRobinTurn() {
        return Time.frameCount % roundRobinSize == roundRobinID;
    }

    void Update() {

        // highlight ratio is set from the pod that is closest to godRay

        if (spriteRenderer.enabled && !spriteRenderer.isVisible) {
            return;
        }
        
        if (GameState.Instance.ShouldSleep()) {
            return;
        }

        // Highlight decay runs every frame; the branch scan below runs only on this ray's turn.
        if (!fadingIn) {
            UpdateHighlight();
        }

        if (!IsRoundRobinTurn()) {
            return;
        }


        UpdateBranchesInGodRay();
        branchesRoundRobinIndex++;
    }
    
    void UpdateHighlight() {
        const float HIGHLIGHT_TIME = 0.4f;
        
        if (highlightRatio <= 0f) {
            return;
        }

        // Decays from 1 to 0 in 0.4 seconds: at 60 frames per second each frame removes about
        // 0.042.
        highlightRatio = Mathf.Max(highlightRatio - Time.deltaTime / HIGHLIGHT_TIME, 0f);

        spriteRenderer.color = Color.Lerp(defaultColor, highlightColor, highlightRatio);
        innerSprite.color = Color.Lerp(innerDefaultColor, innerHighlightColor, highlightRatio);
    }
	
	void UpdateBranchesInGodRay() {
		
		for (int t = 0; t < GameState.Instance.trees.Count; t++) {
			Tree tree = GameState.Instance.trees[t];
			
			if (!tree.IsInFullBounds(collider2D.bounds)) {
				continue;
			}
			
			for (int i = 0; i < tree.GetTreeBranches().Length; i++) {
				
                TreeBranch branch = tree.GetTreeBranches()[i];
                if (branch == null) {
                    break;
                }
                
                if (tree.isDecaying) {
                    continue;
                }
                
                if (!branch.IsRoundRobinTurn(branchesRoundRobinIndex, -1)) {
                    continue;
                }
				
				// Branches already in a ray are only checked for leaving. Others are tested for
				// entry only when they report that they should be checked.
				if (branch.IsInGodRay()) {
					if (!PruneUtil.IsInside(collider2D, branch)) {
						branch.OutOfGodRay();
					}
				}
				else {
        			if (!branch.ShouldCheckInGodRay()) {
        				continue;
        			}

					if (PruneUtil.IsInside(collider2D, branch)) {
						branch.InGodRay(this);
					}
				}
			}
		}
	}
    
    /// <summary>
    /// Restarts the highlight at full strength, and UpdateHighlight then fades it out.
    /// </summary>
    public void Highlight() {
        if (fadingIn) {
            return;
        }

        highlightRatio = 1f;
    }
}
