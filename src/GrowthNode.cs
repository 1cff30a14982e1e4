/*
 * A growth node feeds energy to tree branches that grow into its collider. The first time it is
 * touched, it plays a tone and showers nearby branches of that tree with bonus fruit. Its energy
 * starts from its size and drops as branches spend it through UseEnergyAndReturnLeftover; the
 * remaining energy drives the node's alpha and scale. Nodes share a round-robin of up to four
 * slots, so each one scans branches only on its turn. Star and secret nodes change the energy,
 * sound and effects, and Rewind restores the starting state.
 */
using System.Collections;
using UnityEngine;

public class GrowthNode : Moveable {
    // Controls frequency with which we update TreeBranches Round Robin style
    const int MAX_ROUND_ROBIN_SIZE = 4;
    
    // Range of energy held by growth node
    const float MIN_ENERGY = 1f;
    const float MAX_ENERGY = 5f;

    const int BONUS_FRUIT_COUNT = 10;
    public const int SECRET_FRUIT_COUNT = 3;
    
    static int roundRobinSize;
    
    public AnimationCurve energyReleaseCurve;
    
    public SpriteRenderer innerSprite;
    public SpriteRenderer glowSprite;
    
    public bool star;

    public bool secret;
    public ParticleSystem secretEffect;
    public ParticleSystem secretFoundEffect;
    public ParticleSystem secretFoundDeathEffect;

    int roundRobinID;

    int branchesRoundRobinIndex;

    /// <summary>
    /// Set by Touched and cleared after a second with no branch contact, so a later contact plays
    /// the tone again.
    /// </summary>
    bool touched;
    
    // Controls the amount of fruit a growth node releases
    float energyAmount;
    
    float startEnergy;

    /// <summary>
    /// Keeps the fruit bonus to one time until Rewind.
    /// </summary>
    bool hasGivenFlowerBonus;

    Vector3 defaultGlowScale;

    float radius;
    
    public int bonusFruitCounterOverride = -1;

    float defaultSecretEmmisionRate;

    float startAlpha, innerStartAlpha, glowStartAlpha;
	
	static int numInstances = 0;
	
	float lastBranchTouchTime = -1f;
	
	protected override void Start() {
        base.Start();

        startPos = transform.position;

        radius = transform.localScale.x * 5f;
        // Mathf.Lerp clamps its factor, so a scale of 0.1 gives radius 0.5 and energy 3, while any
        // radius of 1 or more gives the maximum of 5.
        startEnergy = energyAmount = Mathf.Lerp(MIN_ENERGY, MAX_ENERGY, radius / 1f);
        
        if (star) {
            startEnergy = energyAmount = 1.5f;
        }
        else if (secret) {
            defaultSecretEmmisionRate = secretEffect.emissionRate;
            startEnergy = energyAmount = 0.33f;

            if (GameState.Instance.HasFoundSecret(-1) || GameState.Instance.HasFinishedGame()) {
                secretFoundEffect.gameObject.SetActive(true);
                secretEffect.emissionRate = defaultSecretEmmisionRate = 50f;
            }
        }
		
		// The nth node to start takes slot (n - 1) modulo the shared size, so the fifth takes slot
		// 0. The size never drops below 1, which keeps the modulo in IsRoundRobinTurn defined.
		numInstances++;
		roundRobinSize = Mathf.Min(numInstances, MAX_ROUND_ROBIN_SIZE);
        roundRobinSize = Mathf.Max(roundRobinSize, 1);
		roundRobinID  = (numInstances - 1) % roundRobinSize;

        GameState.Instance.growthNodes.Add(this);

        startAlpha = sprite.color.a;
        if (innerSprite != null) {
            innerStartAlpha = innerSprite.color.a;
        }
        if (glowSprite != null) {
            glowStartAlpha = glowSprite.color.a;

            defaultGlowScale = glowSprite.transform.localScale;
        }
    }
	
	void OnDestroy() {
        GameState.Instance.growthNodes.RemoveSwapLast(this);
		numInstances--;
	}

    public bool IsRoundRobinTurn() {
        return Time.frameCount % roundRobinSize == roundRobinID;
    }

    void Update () {

        if (secret && !spriteRenderer.isVisible) {
            return;
        }

        if (GameState.Instance.ShouldSleep()) {
            return;
        }
        
        // Alpha follows the fraction of energy left: a node at 1.5 of 3 shows half its start
        // alpha.
        sprite.color = sprite.color.SetAlpha(startAlpha * energyAmount / startEnergy);
        if (innerSprite != null) {
            innerSprite.color = innerSprite.color.SetAlpha(innerStartAlpha * energyAmount / startEnergy);
        }
        if (glowSprite != null) {
            glowSprite.color = glowSprite.color.SetAlpha(glowStartAlpha * energyAmount / startEnergy);
        }

        if (star) {
        	// phase is drawn anew each frame, so the star's sprite scale varies within 10% and its
        	// glow within 2%.
        	float phase = Random.Range(0f, 3f);
            float scale = Mathf.Sin(2f * (Time.time + phase)) * 0.1f;
            spriteRenderer.transform.localScale = (1f + scale) * startScale;

            scale = Mathf.Sin(2f * (Time.time + phase)) * 0.02f;
            if (glowSprite != null) {
                glowSprite.transform.localScale = (1f + scale) * defaultGlowScale;
            }
        }

        if (!IsRoundRobinTurn()) {
            return;
        }

        // Do Branches
        for (int t = 0; t < GameState.Instance.trees.Count; t++) {
            Tree tree = GameState.Instance.trees[t];

            // Wait until the branches finish decaying until adding more fruit
            // or branches will never stop decaying
            if (tree.isDecaying) {
                continue;
            }
            
            if (!tree.IsInFullBounds(collider2D.bounds)) {
                continue;
            }
            
            for (int i = 0; i < tree.GetTreeBranches().Length; i++) {
                TreeBranch branch = tree.GetTreeBranches()[i];
                if (branch == null) {
                    break;
                }
                
                if (!branch.IsRoundRobinTurn(branchesRoundRobinIndex, -1)) {
                    continue;
                }

                if (!branch.CanBoost(this)) {
                    continue;
                }

                if (PruneUtil.IsInside(collider2D, branch)) {
                    branch.Boost(this);
					lastBranchTouchTime = Time.time;
					
					// The coroutine starts only on the first contact after touched is cleared.
					if (!touched) {
                		StartCoroutine(Touched(branch));
					}
                }
            }            
        }
        branchesRoundRobinIndex++;
		
		if (Time.time - lastBranchTouchTime > 1f) {
			touched = false;
		}
    }

    IEnumerator Touched(TreeBranch touchedBranch) {

        touched = true;

        // Height above ground, in steps of 2 units, wraps into 0 to 5 for positions above ground.
        // Each step raises the pitch by three semitones, so step 4 gives 2^(12/12) = 2, one octave
        // up.
        int height = (int)((transform.position.y - LevelState.Instance.groundPosY) / 2f);
        height %= 6;
        
        audio.pitch = Mathf.Pow(2f, 3f * height / 12f);

        if (star) {
            audio.volume = 0.25f;
        }

        // Secret nodes play at base pitch and wait 1.25 seconds before their effects and fruit.
        if (secret) {
            audio.pitch = 1f;
            audio.Play();
            yield return new WaitForSeconds(1.25f);
        }
        else {
            audio.Play();
        }

        if (star) {
            LevelState.Instance.postCivTouchedFirstStar = true;
            touchedBranch.tree.AdjustHeliotropism(0.2f);
        }

        if (secret) {
            
            secretEffect.emissionRate = 50f;
            
            secretFoundEffect.gameObject.SetActive(true);
            
            secretEffect.Stop();
            secretFoundEffect.Stop();
            
            secretFoundDeathEffect.Play();
        }
        
        if (!star && !hasGivenFlowerBonus) {

            hasGivenFlowerBonus = true;

            int bonusFruitCount = 0;

            float spawnRadius = secret ? 0.9f : 1f;

            // Fruit goes on live branches of the touched tree that lie within spawnRadius of a
            // point half a unit above the touched branch's end. Branches are taken in array order
            // until the cap is reached.
            Vector3 touchPos = touchedBranch.GetEndPos(false) + Vector3.up * 0.5f;
            
            float distToTouch = 0f;

            int maxFruitCount = secret ? SECRET_FRUIT_COUNT : BONUS_FRUIT_COUNT;
            // The override applies only to non-secret nodes and only when it is positive.
            // Otherwise the cap is 10, or 3 for a secret node.
            if (!secret && bonusFruitCounterOverride > 0) {
                maxFruitCount = bonusFruitCounterOverride;
            }

            for (int i = 0; i < touchedBranch.tree.GetTreeBranches().Length; i++) {

                TreeBranch treeBranch = touchedBranch.tree.GetTreeBranches()[i];
                if (treeBranch == null) {
                    break;
                }
                
                if (treeBranch.IsDead()) {
                    continue;
                }

                distToTouch = treeBranch.GetDist(touchPos);
                if (distToTouch <= spawnRadius) {
                    treeBranch.SpawnFruit(false, false, 0f, !secret, secret);
                    bonusFruitCount++;
                    
                    if (bonusFruitCount >= maxFruitCount) {
                        break;
                    }

                    // Reseeding from the frame count before each draw ties the delay to the frame.
                    // Non-secret fruit appear 0.2 to 0.4 seconds apart.
                    Random.seed = Time.frameCount;
                    float delay = secret ? Random.Range(0.3f, 0.6f) : Random.Range(0.2f, 0.4f);
                    yield return new WaitForSeconds(delay);
                }
            }
        }

        if (star) {
            yield break;
        }

        yield return new WaitForSeconds(3f);
    }
    
    // Let growth node know that it has consumed certain amount of energy,
    // so that future fruits will have less growth node energy in their spawn
    public float UseEnergyAndReturnLeftover(float amt) {
        // In chapter 0, consumption is doubled and the leftover is halved back. Asking for 1 with
        // 1.5 left spends 2, empties the node and returns 0.25.
        if (GameState.Instance.chapterIndex == 0) {
            amt *= 2f;
        }

        // Leftover is the part of amt beyond the remaining energy, given back in the caller's
        // units. For example, amt 3 with 2 left returns 1 and empties the node.
        float leftover = (amt > energyAmount) ? amt - energyAmount : 0f;
        energyAmount = Mathf.Max(energyAmount - amt, 0f);
        
        // Re-size growth nodes! So there is visual feedback
        if (!secret) {
            // Secret nodes keep their size; others shrink in proportion to the energy left.
            transform.localScale = startScale * energyAmount / startEnergy;
        }

        return GameState.Instance.chapterIndex == 0 ? leftover / 2f : leftover;
    }

    // Returns amount of energy currently accessible for expending, according to energyReleaseCurve
    public float GetAvailableEnergy() {
        // The curve is sampled at the fraction already spent. With startEnergy 4 and 1 left, it
        // reads at 0.75 and scales the 1 that remains.
        return energyAmount * energyReleaseCurve.Evaluate(1f - energyAmount / startEnergy);
    }

    public bool HasAvailableEnergy() {
        return GetAvailableEnergy() > 0f;
    }

    [Signal]
    void RewindSignal() {
        GetComponent<Moveable>().Rewind();
        Rewind();
    }

    public void Rewind() {
        // Stopping coroutines halts any bonus fruit still being spawned before the flags and
        // energy are reset.
        StopAllCoroutines();
        
        touched = false;
        hasGivenFlowerBonus = false;

        energyAmount = startEnergy;

        if (secret) {
            secretEffect.emissionRate = defaultSecretEmmisionRate;
            
            secretEffect.Play();
            
            secretFoundEffect.Play();
            secretFoundDeathEffect.Stop();
        }
    }
}
