/*
 * Lets one finger drag this object through EasyTouch events, which are subscribed while the object
 * is enabled. A single-finger touch start that picks this object, or that comes after a swipe
 * captured it, claims the object for that finger. It also counts the object in the player's
 * numActiveDragging, releases any PlayerSwipe on the same finger and calls the node's StartDrag.
 * Touch-down events move the object to the finger minus a grab offset, and the same finger's
 * touch-up releases it and calls StopDrag.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(CircleCollider2D))]
public class Draggable : LittleMissBehaviour {

    public DragNode nodeScript;

    [HideInInspector]
    public bool isDragging;

    /// <summary>
    /// A value of -1 means no finger owns the drag; otherwise only that finger's down and up events
    /// are handled.
    /// </summary>
    private int fingerIndex = -1;

    /// <summary>
    /// The object captured here, forced back in as the gesture's pick while the finger moves, even
    /// if the finger slides off the collider.
    /// </summary>
    private GameObject activeObject;

    private Vector2 touchOffset;

    public bool clampToScreen = true;

    private Vector2 prevPos;
    private Vector2 currPos;

    private float radius;

    void OnEnable() {
        EasyTouch.On_TouchStart += new EasyTouch.TouchStartHandler (On_TouchStart);
        EasyTouch.On_TouchDown += new EasyTouch.TouchDownHandler (On_TouchDown);
        EasyTouch.On_TouchUp += new EasyTouch.TouchUpHandler (On_TouchUp);
    }

    void OnDisable() {
        // Turned off mid-drag, the node never sees its touch-up, so it lets go here.
        if (isDragging) {
            GameState.Instance.player.numActiveDragging--;
            isDragging = false;
            fingerIndex = -1;
        }
        Unsubscribe();
    }

    void OnDestroy() {
        Unsubscribe();
    }

    private void Unsubscribe() {
        EasyTouch.On_TouchStart -= On_TouchStart;
        EasyTouch.On_TouchDown -= On_TouchDown;
        EasyTouch.On_TouchUp -= On_TouchUp;
    }

    private void On_TouchStart (Gesture gesture){
        if (!nodeScript.canDrag || isDragging) {
            return;
        }

        if (gesture.touchCount > 1) {
            return;
        }

        // prevPos and currPos feed the swept-segment check in On_TouchDown.
        prevPos = currPos = gesture.GetTouchToWordlPoint(0);

        if (!isDragging) {
            if (gesture.pickObject == gameObject || activeObject == gameObject) {
                // Every increment here is matched by the decrement in On_TouchUp, or in OnDisable,
                // while isDragging is set.
                GameState.Instance.player.numActiveDragging++;
                gesture.pickObject = activeObject = gameObject;
                isDragging = true;
                fingerIndex = gesture.fingerIndex;
                touchOffset = currPos - (Vector2)transform.position;

                // The grab offset is capped at 95% of the radius: with radius 1 and a touch 1.5
                // units out, the object jumps so that the finger sits 0.95 units from its centre.
                if (touchOffset.sqrMagnitude > radius*radius) {
                    touchOffset = touchOffset.normalized*radius*0.95f;
                }

                for (int i=0; i<nodeScript.player.swipes.Length; i++) {
                    PlayerSwipe swipe = nodeScript.player.swipes[i];
                    if (swipe.fingerIndex == gesture.fingerIndex) {
                        swipe.Release();
                        break;
                    }
                }

                if (nodeScript != null) {
                    nodeScript.StartDrag();
                }
            }
        }
    }

    private void On_TouchDown (Gesture gesture){
        if (!nodeScript.canDrag) {
            return;
        }

        // Extra fingers are ignored unless this object is already being dragged.
        if (!isDragging && gesture.touchCount > 1) {
            return;
        }

        if (fingerIndex != -1 && gesture.fingerIndex != fingerIndex) {
            return;
        }

        if (activeObject != null) {
            gesture.pickObject = activeObject;
        }

        currPos = gesture.GetTouchToWordlPoint(0);

        if (gesture.pickObject == gameObject) {
            transform.position = currPos - touchOffset;
            nodeScript.OnDrag();
        }
        else if (gesture.pickObject == null) {
            // With nothing picked, a fast finger that crossed the circle between two samples still
            // captures the object; the activeObject check in On_TouchStart then lets a touch start
            // claim it.
            if (Util.LineIntersectsCircle(prevPos, currPos, transform.position, radius)) {
                gesture.pickObject = activeObject = gameObject;
                EasyTouch.ResetTouch(gesture.fingerIndex);
            }
        }

        prevPos = currPos;
    }
    
    private void On_TouchUp (Gesture gesture) {
        // Only the finger that started the drag ends it.
        if (fingerIndex != -1 && gesture.fingerIndex != fingerIndex) {
            return;
        }

        if (isDragging) {
            GameState.Instance.player.numActiveDragging--;
            isDragging = false;
            fingerIndex = -1;
        }

        // StopDrag runs whenever an object was captured, even when isDragging was already clear.
        if (activeObject != null && nodeScript != null) {
            nodeScript.StopDrag();
        }

        activeObject = null;
    }

    private void Awake() {
        // Without a CircleCollider2D the pick radius falls back to 0.2; otherwise it is the
        // collider radius times the x scale, so a radius of 0.5 at scale 2 gives 1.
        if (!(collider2D as CircleCollider2D)) {
            radius = 0.2f;
        }
        else {
            radius = (collider2D as CircleCollider2D).radius*transform.localScale.x;
        }
    }

    protected virtual void LateUpdate() {
    }

    private Vector3 ScreenClamp(Vector3 pos) {
        Vector3 vp = Camera.main.ViewportToWorldPoint(Vector3.one);
        float padding = 0f;
        vp.x -= padding;
        vp.y -= padding;
        Vector3 camPos = Camera.main.transform.position;
        camPos.z = 0f;
        Vector3 camDiff = vp - camPos;
        Vector3 camBotLeft = camPos - camDiff;
        if (pos.x > vp.x) {
            pos.x = vp.x;
        }
        else if (pos.x < camBotLeft.x) {
            pos.x = camBotLeft.x;
        }
        if (pos.y > vp.y) {
            pos.y = vp.y;
        }
        else if (pos.y < camBotLeft.y) {
            pos.y = camBotLeft.y;
        }
        return pos;
    }
}
