/*
 * A seed that spawns a tree from the player's tree prefab and either grows it at once or follows
 * the finger while the player drags it into place. Setup runs after OnEnable has reset the
 * instance; StopDrag then plants the tree or cancels it. The seed registers itself with an
 * optional zone or tree node, which DecayTree uses to decay neighbouring trees once no seeds
 * remain there. Finishing the seed either recycles it or only hides it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Seed : LittleMissBehaviour {
    const float YPOS = -2.7f;
    public SpriteRenderer sprite;
    public SpriteRenderer kernel;
    [HideInInspector]
    public Player player;
    Zone myZone;
    [HideInInspector]
    public Tree myTree;
    [HideInInspector]
    public bool isDragging = false;
    bool isPlanting = false;
    Color spriteStartColor;
    [HideInInspector]
    public Vector3 fingerPos;
    Vector3 defaultScale;
    TreeNode myTreeNode;
    bool autoGrow;
    /// <summary>
    /// The default scale is read after the first-level shrink, so OnEnable restores the smaller
    /// size each time this instance is reused.
    /// </summary>
    void Awake(){
  	    //If this is our very first seed
    	if(GameState.Instance.IsFirstLevel()){
            //Scale him down a bit
            transform.localScale *= 0.75f;
   	    }
        defaultScale = transform.localScale;
        player = GameState.Instance.player;
        spriteStartColor = sprite.color;
    }
    /// <summary>
    /// Each reuse starts hidden, full size, not planting and not auto-growing; Setup then chooses
    /// the mode.
    /// </summary>
    void OnEnable(){
        transform.localScale = defaultScale;
        sprite.color = spriteStartColor;
        isPlanting = false;
        ToggleVisible(false);
        autoGrow = false;
    }
    /// <summary>
    /// With _autoGrow the tree is placed at pos right away with the kernel hidden and no drag;
    /// otherwise dragging starts at pos.
    /// </summary>
    public void Setup(Vector3 pos, Zone zone = null, TreeNode treeNode = null, bool _autoGrow = false){
        myZone = zone;
        if(myZone != null){
            myZone.mySeed = this;
        }
        myTreeNode = treeNode;
        autoGrow = _autoGrow;
        if(autoGrow){
            fingerPos = pos;
            SetupTree();
            ToggleVisible(true);
            HideKernel();

        }else{
            StartDrag(pos);
        }
    }
    /// <summary>
    /// Runs before SetPos, which reads myTree.brokeThroughSurface.
    /// </summary>
    void SetupTree(){
        myTree = player.treePrefab.Spawn();
        myTree.Setup(this, null, autoGrow);
        if(myTreeNode != null){
            myTreeNode.AddTree(myTree);
        }
    }
    public Zone GetZone(){
        return myZone;
    }
    public TreeNode GetTreeNode(){
        return myTreeNode;
    }
    /// <summary>
    /// The zone check wins: if the zone has no seeds left, every non-red tree in that zone except
    /// this seed's own decays over 1.5 s, and the tree node is not consulted.
    /// </summary>
    public void DecayTree(){
         if(myZone != null && !myZone.AvailableSeeds()){
            foreach(Tree t in GameState.Instance.trees){
                if(t.parms.isRed){
                    continue;
                }
                if(t != myTree && t.GetZone() == myZone){
                    t.Decay(1.5f);
                }
            }
        }else if(myTreeNode != null && !myTreeNode.AvailableSeeds()){
            myTreeNode.DecayTrees(myTree);
        }
    }
    /// <summary>
    /// Once the tree has broken through the surface, the seed stays where it is while fingerPos
    /// keeps following the finger.
    /// </summary>
    public void SetPos(Vector3 pos){
        fingerPos = pos;
        if(!myTree.brokeThroughSurface){
            transform.position = pos;
        }
    }
    public void StartDrag(Vector3 pos){
        if(isDragging || isPlanting){
            return;
        }
        SetupTree();
        transform.localScale = Vector3.zero;
        LeanTween.scale(gameObject, defaultScale, 0.3f);
        SetPos(pos);
        transform.eulerAngles = Vector3.zero;

        isDragging = true;
        myTree.StartPlacement();
        ToggleVisible(true);
    }
    public void OnDrag(Vector3 pos){
        SetPos(pos);
    }
    /// <summary>
    /// Releasing a seed that has not broken through cancels placement and recycles the seed; either
    /// way the player no longer holds it.
    /// </summary>
    public void StopDrag(){
        isDragging = false;
        if(myTree.brokeThroughSurface){
            myTree.Planted();
            HideKernel();
            // Without roots parameters, the planted seed shrinks and is hidden but not recycled.
            if(myTree.parms.rootsParms == null){
                ShrinkSeed(0.4f, false);
            }
        }else{
            ShrinkSeed(0.3f, true);
            myTree.CancelPlacement();
        }
        player.seed = null;
    }
    public void ShowKernel(){
        kernel.enabled = true;
    }
    public void HideKernel(){
        kernel.enabled = false;
    }
    public void ShrinkSeed(float time = 0.3f, bool recycle = true){
        StartCoroutine(ShrinkSeed_Internal(time, recycle));
    }
    IEnumerator ShrinkSeed_Internal(float time = 0.3f, bool recycle = true){
        LeanTween.scale(gameObject, Vector3.zero, time);
        yield return new WaitForSeconds(time);
        if(recycle){
            RecycleMe();
        }else{
            ToggleVisible(false);
        }
    }
    /// <summary>
    /// Coroutines and the colour fade stop first, so no pending shrink or fade acts on the object
    /// once it is recycled.
    /// </summary>
    void RecycleMe(){
        StopAllCoroutines();
        GameState.Instance.StopColorLerp(sprite.gameObject);
        this.Recycle();
    }
    public void Decay(float time){
        StartCoroutine(Decay_Internal(time));
    }
    /// <summary>
    /// With time 3, the sprite fades to gray over 1 s, then shrinks over 0.75 s and is recycled.
    /// </summary>
    IEnumerator Decay_Internal(float time){
        GameState.Instance.ColorTo(sprite.gameObject, Color.gray, time / 3);
        yield return new WaitForSeconds(time / 3);
        ShrinkSeed(time / 4, true);
    }
    public void ToggleVisible(bool value){
        sprite.enabled = value;
        // The kernel is null-checked here, but the sprite is not.
        if(kernel != null){
            kernel.enabled = value;
        }
    }
    public void Infect(){
        Color red = new Color(0.8f, 0.0f, 0.0f);
        GameState.Instance.ColorTo(sprite.gameObject, red, 1.0f);
    }
}
