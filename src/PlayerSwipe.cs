/*
 * Turns one finger's touch into a pruning swipe. Reserve hands the swipe to a finger and starts
 * its trail. Each frame, the segment from the previous position to the current one is tested
 * against every branch of every non-decaying tree and the white tree. Hits are queued rather than
 * pruned at once, and ProcessPrunes applies at most ten real prunes at the top of each Update.
 * Dragging pauses cutting and the trail, and Release counts one cut on the player if anything was
 * hit during the swipe.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using PigeonCoopToolkit.Effects.Trails;

public class PlayerSwipe : LittleMissBehaviour
{
    /// <summary>
    /// Minimum seconds between prune sounds; calls that come sooner are dropped.
    /// </summary>
    const float PRUNE_SOUND_DEBOUNCE = 0.2f;
    /// <summary>
    /// Screen-space radius for IsStationary, compared squared, so 50 becomes 2500.
    /// </summary>
    const float STATIONARY_TOLERANCE = 50f;

    public SmoothTrail trail;
    public AudioClip[] pruneClips;
    public AudioClip swipeBlowClip;
    public ParticleSystem swipeEffectPrefab;
    public AnimationCurve phoneTrailCurve;
    public AnimationCurve phoneTrailOverTimeCurve;
    public AnimationCurve trailerTrailCurve;
    public AnimationCurve trailerTrailOverTimeCurve;
    public ParticleSystem swipeRockEffectPrefab;
    public AudioClip swipeRockClip;

    [HideInInspector]
    public Player player;
    float lastPruneSoundTime;
    [HideInInspector]
    public bool isOverGUI;
    [HideInInspector]
    public bool isDragging;
    /// <summary>
    /// Position at the end of the previous cutting frame; null after Reserve, Release and StopDrag,
    /// so the first frame of a segment cuts nothing.
    /// </summary>
    Vector2? prevPos;
    Vector3 startPos;
    bool canPrune;
    /// <summary>
    /// Set when any hit was queued during this swipe; Release reads it to decide whether to count a
    /// cut.
    /// </summary>
    bool prunedOnSwipe;
    [HideInInspector]
    public int fingerIndex = -1;

    /// <summary>
    /// Holds hits found by HandlePruning until ProcessPrunes applies them; 40 is only the starting
    /// capacity.
    /// </summary>
    Queue<PendingPrune> pendingPrunes = new Queue<PendingPrune>(40);
    struct PendingPrune
    {
        public TreeBranch branch;
        public Vector3 prunePosition;
        public Vector2 pruneVector;
    }

    void Start()
    {
        isOverGUI = false;
        prevPos = null;
        Setup();
    }

    /// <summary>
    /// Cutscene mode sets the trail lifetime first. Phones then get their own size curves, and
    /// otherwise trailer mode sets a 1.5s lifetime and its curves, overriding the cutscene value
    /// when both hold.
    /// </summary>
    public void Setup()
    {
        if (LevelState.Instance.isCutscene) {
            trail.TrailData.Lifetime = 1.25f;
        }

        if (Util.IsPhone()) {
            trail.TrailData.SizeOverLife = phoneTrailCurve;
            trail.TrailData.SizeOverTime = phoneTrailOverTimeCurve;
        }
        else if (LevelState.Instance.isTrailer) {
            trail.TrailData.Lifetime = 1.5f;
            trail.TrailData.SizeOverLife = trailerTrailCurve;
            trail.TrailData.SizeOverTime = trailerTrailOverTimeCurve;
        }
    }

    #region Getters/Setters
    public bool IsFree()
    {
        return fingerIndex == -1;
    }
    #endregion

    public bool IsActive(int _fingerIndex)
    {
        return _fingerIndex == fingerIndex;
    }
    public void Reserve(int _fingerIndex, Vector3 _startPos)
    {
        if (LevelState.Instance.isTrailer) {
            // In trailer mode, the previous swipe's trail is wiped so swipes don't overlap on
            // screen.
            trail.ClearSystem(true);
        }

        fingerIndex = _fingerIndex;
        prevPos = null;
        startPos = _startPos;
        canPrune = true;
        prunedOnSwipe = false;
        Toggle(true);
        LevelState.Instance.camController.AddToSmartCamRestartTimer(0.5f);
    }

    public void Release()
    {
        // Counts at most one cut per swipe, however many branches were hit.
        if (prunedOnSwipe) player.IncrementCuts();

        fingerIndex = -1;
        prevPos = null;
        canPrune = true;
        prunedOnSwipe = false;
        Toggle(false);
    }

    void Update()
    {
        // Queued prunes are drained before any early return, so hits keep being applied after the
        // finger lifts or while dragging.
        ProcessPrunes();

        if (!IsToggledOn()) return;
        if (isDragging) return;
        if (!player.CanPrune()) return;
        if (CanPrune()) HandlePruning();
        // Skipped by the early returns above, so prevPos keeps its older value while they hold;
        // the first frame after Reserve only records this position.
        prevPos = transform.position;
    }

    bool IsStationary()
    {
        Vector3 screenPos = Camera.main.WorldToScreenPoint(transform.position);
        Vector3 screenStartPos = Camera.main.WorldToScreenPoint(startPos);
        return (screenPos - screenStartPos).sqrMagnitude < (STATIONARY_TOLERANCE * STATIONARY_TOLERANCE);
    }

    bool CanPrune()
    {
        if (isDragging) return false;
        // No previous position means no segment exists yet.
        if (!prevPos.HasValue) return false;
        if (!canPrune) return false;
        if (GameState.Instance.ShouldSleep()) return false;
        return true;
    }

    void HandlePruning()
    {
        // Assigning to Vector2 drops z, so hit tests run in the x/y plane.
        Vector2 myPos = transform.position;
        if (GameState.debugCollision && GameState.DEBUG_MODE)
        {
            Util.DrawLine(new Vector3(prevPos.Value.x, prevPos.Value.y, -5), new Vector3(myPos.x, myPos.y, -5), Color.red);
        }

		Vector2 closestPoint = new Vector2();
		Vector2 pruneVector = new Vector2();

		// Iterate over all trees, and all branches
		for (int i = 0; i < GameState.Instance.trees.Count; i++)
		{
			Tree tree = GameState.Instance.trees [i];
			if (tree.isDecaying) continue;
			for (int j = 0; j < tree.GetTreeBranches().Length; j++)
			{
				// Have the branch check for collision
				TreeBranch branch = tree.GetTreeBranches() [j];
				// A null entry ends the scan of this tree, so later branches are not tested.
				if (branch == null) break;
				if (branch.prunedOff) continue;
				// The branch fills closestPoint, which is stored as the prune position.
				bool intersects = branch.IntersectsLine (prevPos.Value, myPos, ref closestPoint);
				if (intersects && branch.CanPrune ())
				{
                    // Swipe direction and length for this frame; moving from (0,0) to (3,4) gives
                    // (3,4).
                    pruneVector = myPos - prevPos.Value;
                    pendingPrunes.Enqueue(new PendingPrune() {
                        branch=branch, 
                        prunePosition=closestPoint, 
                        pruneVector=pruneVector
                    });
					prunedOnSwipe = true;
				}
			}
		}

        // The white tree sits outside the trees list and is scanned the same way, but with no
        // decaying check.
        if (GameState.Instance.whiteTree != null)
        {
            Tree whiteTree = GameState.Instance.whiteTree;
            for (int j = 0; j < whiteTree.GetTreeBranches().Length; j++)
            {
                // Have the branch check for collision
                TreeBranch branch = whiteTree.GetTreeBranches() [j];
                if (branch == null) break;
                if (branch.prunedOff) continue;
                bool intersects = branch.IntersectsLine(prevPos.Value, myPos, ref closestPoint);
                if (intersects && branch.CanPrune())
                {
                    pruneVector = myPos - prevPos.Value;
                    pendingPrunes.Enqueue(new PendingPrune()
                    {
                        branch=branch, 
                        prunePosition=closestPoint, 
                        pruneVector=pruneVector
                    });
                    prunedOnSwipe = true;
                }
            }
        }
    }

    // This queue keeps the simulation from getting lagged when there are
    // many prunes per update
    void ProcessPrunes()
    {
        int processedCount = 0;
        int maxPerFrame = 10;
        // Only real prunes count toward the cap, so stale entries are discarded freely. This means
        // one frame can dequeue more than ten, and 25 hits take three frames: 10, 10, 5.
        while (processedCount < maxPerFrame && pendingPrunes.Count > 0) {
            PendingPrune pp = pendingPrunes.Dequeue();
            // An entry queued before earlier ones were applied may point at a branch that is
            // already gone or pruned off.
            if (pp.branch != null && !pp.branch.prunedOff) {
                pp.branch.Prune(this, pp.prunePosition, pp.pruneVector);
                processedCount++;
            }
        }
    }

    public void PlayPruneSound()
    {
        // Calls at 1.0s and 1.1s play once, since 0.1 < 0.2.
        if (Time.time - lastPruneSoundTime < PRUNE_SOUND_DEBOUNCE) return;
        lastPruneSoundTime = Time.time;
        // The integer Random.Range excludes its upper bound, so every clip index is valid.
        player.PlaySound(pruneClips[UnityEngine.Random.Range(0, pruneClips.Length)], UnityEngine.Random.Range(0.6f, 0.9f), 1f);
    }

    void Toggle(bool value)
    {
        trail.Emit = value;
    }

    /// <summary>
    /// Trail emission doubles as the active flag that Update checks.
    /// </summary>
    public bool IsToggledOn()
    {
        return trail.Emit;
    }

    /// <summary>
    /// Suspends cutting and hides the trail until StopDrag; Update returns early while isDragging
    /// is set.
    /// </summary>
    public void StartDrag()
    {
        isDragging = true;
        Toggle(false);
    }

    public void StopDrag()
    {
        isDragging = false;
        // The finger moved on during the drag, so the next segment starts where it is now.
        prevPos = null;
        Toggle(true);
    }

    public Vector2 GetLastPos()
    {
        // With no previous position, the zero vector is returned.
        if (prevPos.HasValue)
            return prevPos.Value;
        return Vector2.zero;
    }
}
