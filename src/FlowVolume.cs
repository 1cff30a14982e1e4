/*
 * A trigger that makes itself the flowVolume of each TreeBranch inside it and clears that on exit,
 * before the base Trigger handling runs.
 */
using UnityEngine;

public class FlowVolume : Trigger {
    [Range(0f,360f)]
    public float angle;

    private float defaultVolume;

	private void Start() {
        Setup();
    }

    private void Setup() {
    
    }

    protected override void TriggerEnter(TreeBranch treeBranch) {
        treeBranch.flowVolume = this;
        base.TriggerEnter(treeBranch);
    }

    protected override void TriggerExit(TreeBranch treeBranch) {
        treeBranch.flowVolume = null;
        base.TriggerExit(treeBranch);
    }

    protected override void TriggerExit(int index) {
        // An out-of-range index does nothing, the base call included.
        if (index < branchesInTrigger.Count) {
            branchesInTrigger[index].flowVolume = null;
            base.TriggerExit(index);
        }
    }

    protected override void Update () {
        base.Update();
    }
}
