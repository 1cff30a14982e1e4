/*
 * Tracks which tree branches lie inside this object's 2D collider, or cross the segment of its
 * edge collider. It fires onTriggerEnter when the first branch enters and onTriggerExit when the
 * last one leaves or dies. Work is spread over frames: each trigger runs only on frames where its
 * slot comes up, and within a run only branches whose round-robin turn matches the current index
 * are tested. Each trigger adds itself to GameState's trigger list in Awake and removes itself on
 * destroy.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Trigger : LittleMissBehaviour {

    public bool triggerOnce = false;

    public Signal onTriggerEnter;
    public Signal onTriggerExit;

    [HideInInspector]
    public int id;
    public static int numTriggers = 0;
    private int roundRobinID;
    private const int MAX_ROUND_ROBIN_SIZE = 5;
    /// <summary>
    /// Static, so all triggers share one size, recomputed in every Awake as min(numTriggers, 5):
    /// three triggers give 3, seven give 5.
    /// </summary>
    private static int roundRobinSize;
    private int branchesRoundRobinIndex = 0;

    private bool hasEverTriggered = false;
    private bool currentlyTriggered = false;

    [HideInInspector]
    public List<TreeBranch> branchesInTrigger;

	protected virtual void Awake () {
        id = numTriggers;
        numTriggers++;
        // For example, id 7 gets slot 2.
        roundRobinID = id % MAX_ROUND_ROBIN_SIZE;

        roundRobinSize = Mathf.Min(numTriggers, MAX_ROUND_ROBIN_SIZE);

        branchesInTrigger = new List<TreeBranch>(500);
        GameState.Instance.triggers.Add(this);

        // When an edge collider is present, detection switches from the area test to a
        // line-intersection test.
        edgeCol = GetComponent<EdgeCollider2D>();
	}

    void OnEnable()
    {
        // Re-enabling clears both flags, so a triggerOnce trigger can fire again.
        hasEverTriggered = currentlyTriggered = false;
    }
	
    protected virtual void OnDestroy()
    {
        Util.RemoveSwapLast(GameState.Instance.triggers, this);
        numTriggers--;
        if(numTriggers < 0)
            numTriggers = 0;
    }
	
    public bool IsRoundRobinTurn()
    {
        // With size 5 and slot 2, this trigger runs on frames 2, 7, 12 and so on.
        return Time.frameCount % roundRobinSize == roundRobinID;
    }
	protected virtual void Update () {
        if(triggerOnce && hasEverTriggered) return;

        if (!IsRoundRobinTurn()) return;

        for (int t = 0; t < GameState.Instance.trees.Count; t++)
        {
            Tree tree = GameState.Instance.trees[t];
            if (tree.isDecaying || tree.parms.isRed) continue;

            // Culls whole trees whose bounds don't contain this collider's bounds before any
            // branch is tested.
            if (!tree.IsInFullBounds(collider2D.bounds)) continue;

            for (int b = 0; b < tree.GetTreeBranches().Length; b++)
            {
                TreeBranch branch = tree.GetTreeBranches()[b];
                // A null entry ends the scan, so branches after it are not checked.
                if (branch == null) break;

                // branchesRoundRobinIndex advances once per completed run, so successive runs test
                // different branches.
                if (!branch.IsRoundRobinTurn(branchesRoundRobinIndex)) continue;

                bool isInside;
                if (edgeCol != null)
                {                    
                    // Tests the branch against the segment between the edge collider's first two
                    // points in world space.
                    isInside = branch.IntersectsLine(GetLeftEdge(), GetRightEdge(), ref intersection);
                }
                else
                    isInside = PruneUtil.IsInside(collider2D, branch);

                bool wasInside = branchesInTrigger.Contains(branch);


                // Only transitions act; a branch that stays inside or stays outside causes
                // nothing.
                if (isInside && !wasInside)
                {
                    TriggerEnter(branch);
                    // Returning here skips the dead-branch pass and the index advance for this
                    // run.
                    if (triggerOnce)
                        return;
                }
                else if(!isInside && wasInside)
                {
                    TriggerExit(branch);
                }
            }
        }

        // Dead branches are removed even when they were not tested this run. i is stepped back so
        // the entry now at index i is examined after the removal.
        for (int i = 0; i < branchesInTrigger.Count; i++)
        {
            if(branchesInTrigger[i].IsDead())
            {
                TriggerExit(i);
                i--;
            }
        }

        branchesRoundRobinIndex++;
	}

    protected virtual void TriggerEnter(TreeBranch treeBranch)
    {
        branchesInTrigger.Add(treeBranch);
        // The enter signal fires only for the first branch; later entries just join the list.
        if(!currentlyTriggered)
            onTriggerEnter.Invoke();
        hasEverTriggered = currentlyTriggered = true;
    }
    protected virtual void TriggerExit(TreeBranch treeBranch)
    {
        Util.RemoveSwapLast(branchesInTrigger, treeBranch);
        TriggerExit_Internal();
    }
    
    protected virtual void TriggerExit(int index)
    {
        Util.RemoveSwapLastAt(branchesInTrigger, index);
        TriggerExit_Internal();
    }
    
    private void TriggerExit_Internal()
    {
        // The exit signal fires only once the list is empty.
        if(branchesInTrigger.Count == 0)
        {
            currentlyTriggered = false;
            onTriggerExit.Invoke();
        }
    }

    public void Reset()
    {
        // Only the flags are cleared; branches already listed stay, so they raise no new enter
        // signal while they remain inside.
        hasEverTriggered = currentlyTriggered = false;
    }
    private EdgeCollider2D edgeCol;
    private Vector2 intersection;

    private Vector2 GetLeftEdge()
    {
        // Only the first two points are used, converted from local to world space.
        return transform.TransformPoint(edgeCol.points[0]);
    }
    private Vector2 GetRightEdge()
    {
        return transform.TransformPoint(edgeCol.points[1]);
    }
}
