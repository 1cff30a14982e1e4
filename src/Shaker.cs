/*
 * Shakes this object's rotation about z for 1 s at the given magnitude times a random 2 to 3, so
 * 0.5 gives 1 to 1.5. Nothing happens if the renderer isn't visible when Shake is called, and a
 * positive delay defers the shake through a coroutine.
 */
using UnityEngine;
using System.Collections;

public class Shaker : LittleMissBehaviour {

    private const float MIN_DEFAULT_MAGNITUDE = 2f;
    private const float MAX_DEFAULT_MAGNITUDE = 3f;

    public void Shake(float magnitude = 1f, float delay = 0f) {
        if (!renderer.isVisible) {
            return;
        }

        Vector3 shakeAmount = magnitude*Vector3.forward*Random.Range(MIN_DEFAULT_MAGNITUDE, MAX_DEFAULT_MAGNITUDE);

        if (delay > 0f) {
            StartCoroutine(Shake_Internal(shakeAmount, delay));
        }
        else {
            iTween.ShakeRotation(gameObject, iTween.Hash("amount", shakeAmount, "time", 1f));
        }
    }

    private IEnumerator Shake_Internal(Vector3 shakeAmount, float delay) {
        yield return new WaitForSeconds(delay);
        iTween.ShakeRotation(gameObject, iTween.Hash("amount", shakeAmount, "time", 1f));
    }
}
