/*
 * Each bad node infects the tree branches that lie inside its collider and spreads the work across
 * frames. Bad nodes share a round-robin of up to four slots, and within a node's turn each branch
 * is also asked whether this pass is its turn. The red child sprite pulses gently while the
 * collider stays fixed.
 */
using UnityEngine;

/*
 * Corrupts and freezes the branches that intersect it
 */
public class BadNode : Moveable {
    const int MAX_ROUND_ROBIN_SIZE = 4;
    
    public LevelTransitionScale transitionScript;
    
    static int roundRobinSize;
    
    int id;
    int roundRobinID;    

    int branchesRoundRobinIndex;

    public bool shouldPulse = true;

    Vector3 redStartScale;

    float pulseScale;
    
    protected override void Awake() {
        base.Awake();

        if (spriteOverride != null) {
            redStartScale = spriteOverride.transform.localScale;
        }

        Vector3 tmp = transform.position;
        tmp.z = 0f;
        transform.position = tmp;
    }

	protected override void Start()
	{
		base.Start();

        // id is the count before this node is added, so nodes take ids 0, 1, 2 and on in Start
        // order. With six nodes the slots are 0, 1, 2, 3, 0, 1, and the static size of 4 is shared
        // by all of them.
        id = GameState.Instance.badNodes.Count;
        roundRobinID = id % MAX_ROUND_ROBIN_SIZE;

        GameState.Instance.badNodes.Add(this);

        roundRobinSize = Mathf.Min(GameState.Instance.badNodes.Count, MAX_ROUND_ROBIN_SIZE);
    }
    
    // Corrupt branches that intersect, making it red
    void Update() {

        if (spriteRenderer != null && !spriteRenderer.isVisible) {
            return;
        }

        // The pulse runs every frame, before the turn check, so the animation stays smooth while
        // infection runs only on this node's frames.
        if (shouldPulse) {
            UpdatePulse();
        }
            
        if (!IsRoundRobinTurn()) {
            return;
        }
        
        if (GameState.Instance.ShouldSleep()) {
            return;
        }

        for (int t = 0; t < GameState.Instance.trees.Count; t++) {

            Tree tree = GameState.Instance.trees[t];

            if (tree.isDecaying) {
                continue;
            }

            // Red trees are skipped, as are trees whose full bounds don't take in this collider.
            if (tree.parms.isRed) {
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

                if (!branch.CanInfect()) {
                    continue;
                }

                if (!branch.IsRoundRobinTurn(branchesRoundRobinIndex, -1)) {
                    continue;
                }
                
                if (PruneUtil.IsInside(collider2D, branch)) {
                    branch.Infect(true, false, 0f, false);
                }
            }
        }

        // Advanced once per turn, so each pass offers the branches a different round-robin index.
        branchesRoundRobinIndex++;
    }
    
    void UpdatePulse() {
        if (transitionScript != null && transitionScript.isTransitioning) {
            // Zeroing during a transition lets the pulse ease back in afterward. At full
            // pulseScale the sprite swings by up to 2% either way, reaching 1.02 times its start
            // scale at the sine's peak.
            pulseScale = 0f;
            return;
        }
        
        float velocity = 0f;
        pulseScale = Mathf.SmoothDamp(pulseScale, 1f, ref velocity, 0.25f);
        
        float changeInScale = Mathf.Sin(0.75f * Time.time * LevelState.Instance.badNodePulseRate) * 0.02f * pulseScale;

        // only pulse child sprite, not the root. We want the collider always the same
        spriteOverride.transform.localScale = (1f + changeInScale) * redStartScale;
    }

    /// <summary>
    /// With roundRobinSize 4 and roundRobinID 1, the node acts on frames 1, 5, 9 and so on.
    /// </summary>
    public bool IsRoundRobinTurn() {
        return Time.frameCount % roundRobinSize == roundRobinID;
    }
    
    void OnDestroy() {
        GameState.Instance.badNodes.RemoveSwapLast(this);
    }
}
