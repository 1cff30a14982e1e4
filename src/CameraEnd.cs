/*
 * Marks the outro camera target; positive overrides replace computed transition and zoom times.
 */
using UnityEngine;

public class CameraEnd : LittleMissBehaviour {
    public float transitionTimeOverride = -1f;
    public float zoomTimeOverride = -1f;
}
