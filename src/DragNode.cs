/*
 * Base class for a node that Draggable moves. Draggable calls StartDrag, OnDrag and StopDrag, and
 * this class gives the visual feedback by tinting the nubs and, on phones, fading a helper sprite
 * in and out. OnDrag and Reset do nothing here and are left for subclasses.
 */
using UnityEngine;

public class DragNode : LittleMissBehaviour {

    public SpriteRenderer[] nubs;
    public Color nubDragColor;
    public Color nubDisabledColor;

    public SpriteRenderer helperSprite;

    [HideInInspector]
    public bool isDragging;
    public bool isDraggable;
    [HideInInspector]
    public bool canDrag = true;

    [HideInInspector]
    public Player player;

    protected Vector2 startPos;

    protected float camSizeRatio = 1.0f;

    protected float defaultHelperAlpha = 1.0f;

    protected Color nubStartColor;

    protected virtual void Start() {
        // Only draggable nodes without a TreeNode, GrowthNode or SawBlade component are scaled by
        // the camera's vertical size ratio.
        if (isDraggable && GetComponent<TreeNode>() == null && GetComponent<GrowthNode>() == null && GetComponent<SawBlade>() == null) {
            camSizeRatio = CameraController.GetSizeRatio().y;
            transform.localScale *= camSizeRatio;
        }

        if (!isDraggable) {
            canDrag = false;
        }

        if (helperSprite != null) {
            defaultHelperAlpha = helperSprite.color.a;
        }
    }

    public virtual void StartDrag() {
        GameState.firstTimeDragged = true;

        isDragging = true;
        if (helperSprite != null && Util.IsPhone()) {
            helperSprite.enabled = true;
            // Any running helper fade is stopped first, so two lerps don't fight over its colour.
            StopColor();
            GameState.Instance.ColorTo(helperSprite.gameObject, Util.SetAlpha(helperSprite.color, defaultHelperAlpha), 0.15f);
        }

        // The first nub's colour is taken as the rest colour for all nubs and restored by
        // StopDrag, so nubs must not be empty.
        nubStartColor = nubs[0].color;
        for(int i=0; i<nubs.Length; i++) {
            nubs[i].color = nubDragColor;
        }
    }

    public virtual void OnDrag() {

    }

    public virtual void StopDrag() {
        isDragging = false;
        if (helperSprite != null && Util.IsPhone()) {
            StopColor();
            GameState.Instance.ColorTo(helperSprite.gameObject, Util.SetAlpha(helperSprite.color, 0f), 0.15f);
        }

        for(int i=0; i<nubs.Length; i++) {
            nubs[i].color = nubStartColor;
        }
    }

    public virtual void ToggleDrag(bool value) {
        canDrag = value;
        for(int i=0; i<nubs.Length; i++) {
            nubs[i].enabled = value;
        }
    }

    public virtual void Reset() {

    }

    private void StopColor() {
        GameState.Instance.StopColorLerp(helperSprite.gameObject);
    }
}
