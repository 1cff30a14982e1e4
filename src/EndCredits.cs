/*
 * Plays the end credits from Start. The logo fades in over 2 s, holds until 7 s and fades out;
 * then each group in turn fades in, holds until 6 s and fades out over 2 s; finally the camera and
 * music fade and level select loads. Update can replace all of this with a short skip sequence.
 */
using UnityEngine;
using System.Collections;

public class EndCredits : LittleMissBehaviour {

    public CanvasGroup canvasGroup;

    public CanvasGroup logoGroup;
    public CanvasGroup[] groups;

	private IEnumerator Start() {
        LevelState.Instance.isCutsceneSkippable = true;

        logoGroup.gameObject.SetActive(true);
        // Each fade runs as its own coroutine while the sequence waits, so the 2 s fade-in
        // overlaps the hold.
        FadeGroupIn(logoGroup, 2f);
        yield return new WaitForSeconds(7f);
        FadeGroupOut(logoGroup, 2f);

        yield return new WaitForSeconds(2f);

        for(int i=0; i<groups.Length; i++) {
            CanvasGroup group = groups[i];
            group.gameObject.SetActive(true);
            FadeGroupIn(group, 2f);
            yield return new WaitForSeconds(6f);
            FadeGroupOut(group, 2f);
            yield return new WaitForSeconds(2f);
        }

        CameraController.FadeOutCamera(4f);
        yield return new WaitForSeconds(4f);
        Music.Instance.FadeOut(4f);

        yield return new WaitForSeconds(4f);
        GameState.Instance.LoadLevelSelect(false);
	}

    private void Update() {
        if (GameGUI.Instance.ShouldSkipCutscene()) {
            GameGUI.Instance.ClearSkipCutscene();
            // The skip flag is cleared at once so a single request starts only one Skip coroutine,
            // and the main sequence and any earlier skip stop, so only this one loads the menu.
            StopAllCoroutines();
            StartCoroutine(Skip());
        }
    }

    private IEnumerator Skip() {
        // StopAllCoroutines has halted any running fade, so the inner groups stay at their current
        // alpha while the whole canvasGroup fades out.
        FadeGroupOut(canvasGroup, 2f);
        CameraController.FadeOutCamera(3f);
        Music.Instance.FadeOut(3f);
        yield return new WaitForSeconds(3f);
        GameState.Instance.LoadLevelSelect(false);
    }

    private void FadeGroupIn(CanvasGroup group, float time = 1f) {
        StartCoroutine(FadeGroupIn_Internal(group, time));
    }

    private IEnumerator FadeGroupIn_Internal(CanvasGroup group, float time = 1f) {
        group.alpha = 0f;
        while (group.alpha < 1f) {
            // Alpha rises by deltaTime/time each frame: time 2 at 60 fps adds about 0.0083,
            // reaching 1 in about 120 frames.
            group.alpha = Mathf.Clamp01(group.alpha + Time.deltaTime/time);
            yield return null;
        }
    }

    private void FadeGroupOut(CanvasGroup group, float time = 1f) {
        // Returns at once when the group is already invisible, so no coroutine starts.
        if (group.alpha == 0f) {
            return;
        }
        StartCoroutine(FadeGroupOut_Internal(group, time));
    }

    private IEnumerator FadeGroupOut_Internal(CanvasGroup group, float time = 1f) {
        while (group.alpha > 0f) {
            group.alpha = Mathf.Clamp01(group.alpha - Time.deltaTime/time);
            yield return null;
        }
    }
}
