/*
 * Moves the camera's default position here; iPhoneOnly applies it only on phones.
 */
using UnityEngine;

public class CameraOriginOverride : LittleMissBehaviour {

    public bool iPhoneOnly;
}
