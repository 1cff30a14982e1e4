/*
 * Plays the attached clip at half volume after a delay, then fades it out and stops it, all within
 * one Start coroutine.
 */
using UnityEngine;
using System.Collections;

public class BadIntroSound : LittleMissBehaviour {
  
  public float  delayBeforeStart     = 1f;
  public float  delayBeforeFadeOut   = 3f;

  private IEnumerator Start() {
    yield return new WaitForSeconds(delayBeforeStart);
    audio.volume = 0.5f;
    audio.Play();
    yield return new WaitForSeconds(delayBeforeFadeOut);
    iTween.AudioTo(this.gameObject, iTween.Hash("volume", 0f, "easetype", iTween.EaseType.easeInQuad, "time", 5f));
    // Waits out the five-second fade before stopping.
    yield return new WaitForSeconds(5f);
    audio.Stop();
  }
}
