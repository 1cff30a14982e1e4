/*
 * Waits until the player has 3 fruit, shows the camera focus point, and 3 s later fades in the god
 * ray. The FadeIn signal can do it sooner, and hasFadedIn makes the fade run only once.
 */
using UnityEngine;
using System.Collections;

public class GodrayIntro : LittleMissBehaviour {
    public GodRay godRay;
    public CameraFocusPoint focusPoint;
    private bool hasFadedIn;

    private IEnumerator Start() {
        while (GameState.Instance.player.fruitScore < 3)
            yield return null;

        focusPoint.gameObject.SetActive(true);
        yield return new WaitForSeconds(3f);

        if (!hasFadedIn) {
            hasFadedIn = true;
            StartCoroutine(godRay.FadeIn());
        }
    }

    [Signal]
    private void FadeIn()
    {
        if (!hasFadedIn) {
            hasFadedIn = true;
            StartCoroutine(godRay.FadeIn());
        }
    }
}
