// Stand-in for the EasyTouch plugin: the static On_TouchStart / On_TouchDown / On_TouchUp events,
// raised each frame before Update from the fingers the host puts down, moves and lifts (a touch
// screen is a device: this is its stand-in). A gesture's pickObject is the object of the collider
// under the finger where the touch began.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

public class Gesture
{
    public int fingerIndex;
    public int touchCount;
    public Vector2 position;
    public Vector2 deltaPosition;
    public GameObject pickObject;

    public Vector3 GetTouchToWordlPoint(float z, bool worldZ = false)
    {
        Camera cam = Camera.main;
        float depth = worldZ ? z - cam.transform.position.z : z;
        return cam.ScreenToWorldPoint(new Vector3(position.x, position.y, depth));
    }
}

public static class EasyTouch
{
    public delegate void TouchStartHandler(Gesture gesture);
    public delegate void TouchDownHandler(Gesture gesture);
    public delegate void TouchUpHandler(Gesture gesture);

    public static event TouchStartHandler On_TouchStart;
    public static event TouchDownHandler On_TouchDown;
    public static event TouchUpHandler On_TouchUp;

    class Finger
    {
        public Vector2 position, lastPosition;
        public GameObject pick;
        public bool started, lifted, restart;
    }

    static readonly SortedDictionary<int, Finger> fingers = new SortedDictionary<int, Finger>();

    static EasyTouch()
    {
        Runtime.BeforeUpdate += Dispatch;
        Runtime.Resetting += () => { fingers.Clear(); On_TouchStart = null; On_TouchDown = null; On_TouchUp = null; };
    }

    /// <summary>Host: the finger is down at this screen position this frame.</summary>
    public static void SetFinger(int index, Vector2 screenPosition)
    {
        Finger f;
        if (!fingers.TryGetValue(index, out f)) fingers[index] = f = new Finger { lastPosition = screenPosition };
        f.position = screenPosition;
    }

    /// <summary>Host: the finger leaves the screen this frame.</summary>
    public static void LiftFinger(int index)
    {
        Finger f;
        if (fingers.TryGetValue(index, out f)) f.lifted = true;
    }

    /// <summary>The touch starts again on the next frame, as if the finger had just come down.</summary>
    public static void ResetTouch(int fingerIndex)
    {
        Finger f;
        if (fingers.TryGetValue(fingerIndex, out f)) f.restart = true;
    }

    static GameObject PickAt(Vector2 screen)
    {
        Camera cam = Camera.main;
        if (cam == null) return null;
        Vector2 world = cam.ScreenToWorldPoint(new Vector3(screen.x, screen.y, 0));
        Collider2D best = null;
        float bestArea = float.MaxValue, bestZ = float.MaxValue;
        foreach (Collider2D c in UnityEngine.Object.FindObjectsOfType<Collider2D>())
        {
            if (!c.enabled || !c.OverlapPoint(world)) continue;
            Bounds b = c.bounds;
            float z = c.transform.position.z, area = b.size.x * b.size.y;
            if (z < bestZ - 1e-4f || (Math.Abs(z - bestZ) <= 1e-4f && area < bestArea)) { best = c; bestZ = z; bestArea = area; }
        }
        return best != null ? best.gameObject : null;
    }

    static void Dispatch()
    {
        if (fingers.Count == 0) return;
        int count = fingers.Count;
        foreach (KeyValuePair<int, Finger> p in new List<KeyValuePair<int, Finger>>(fingers))
        {
            Finger f = p.Value;
            Gesture g = new Gesture { fingerIndex = p.Key, touchCount = count, position = f.position, deltaPosition = f.position - f.lastPosition };
            if (!f.started || f.restart)
            {
                f.started = true;
                f.restart = false;
                f.pick = PickAt(f.position);
                g.deltaPosition = Vector2.zero;
                g.pickObject = f.pick;
                if (On_TouchStart != null) On_TouchStart(g);
            }
            else
            {
                g.pickObject = f.pick;
                if (f.lifted) { if (On_TouchUp != null) On_TouchUp(g); }
                else if (On_TouchDown != null) On_TouchDown(g);
            }
            f.lastPosition = f.position;
            if (f.lifted) fingers.Remove(p.Key);
        }
    }
}
