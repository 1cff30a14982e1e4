/*
 * Marks the intro camera's starting view, held there for holdTime seconds.
 */
using UnityEngine;

public class CameraStart : LittleMissBehaviour {
    public float holdTime = 1f;
    public float transitionTimeOverride = -1f;
    public float zoomTimeOverride = -1f;
}

/// <summary>
/// Chosen over plain starts once the game is finished.
/// </summary>
public class CameraStart_GameFinished : CameraStart {

}
