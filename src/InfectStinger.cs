/*
 * Plays a randomly pitched sound while trees are infected, fading it in and ducking the music,
 * then fades it out and releases the duck once infection ends or ten seconds pass.
 * isPlayingInfectLoop blocks restarts until that fade finishes, and FadeOutCivEnd disables further
 * playback. Each fade method stops running iTween tweens on the object first.
 */
using UnityEngine;
using System.Collections;

public class InfectStinger : LittleMissBehaviour {
  
  [HideInInspector]
  public bool isPlayingInfectLoop = false;
  
  private float    defaultVolume;
  private bool     disabled;
  
  const float      DUCK_VOLUME = 0.3f;

  public void InfectLoopSound() {
    if (isPlayingInfectLoop || disabled) return;
    
    this.isPlayingInfectLoop = true;
    
    // Stores 0.8 as the level DuckOut returns to.
    this.audio.volume = defaultVolume = 0.8f;
    this.audio.pitch = Random.Range(.75f, 1.25f);
    this.audio.Play();
    // Starts silent so the iTween fade-in rises from zero to defaultVolume over one second.
    this.audio.volume = 0f;
    iTween.AudioTo(this.gameObject, iTween.Hash("name", "LevelState_audioTo",  "volume", defaultVolume, "easetype", iTween.EaseType.easeInQuad, "time", 1f));
    
    StartCoroutine(StopInfectLoopSound());
    
    if (Music.Instance != null && GameState.Instance.saveData.sfxToggle) {
      Music.Instance.DuckIn(1f, 0.2f);
    }
    
  }

  private IEnumerator StopInfectLoopSound() {
    yield return new WaitForSeconds(.1f);
    float startTime = Time.time;
    // Rechecks every 0.2 s until no trees are infected or 10 s have passed.
    while (GameState.Instance.TreesInfected() && Time.time - startTime < 10f) {
      yield return new WaitForSeconds(0.2f);
    }
    
    // Stops the fade-in tween so it cannot fight the fade-out.
    iTween.Stop(this.gameObject);
    iTween.AudioTo(this.gameObject, iTween.Hash("name", "LevelState_audioTo", "volume", 0f, "easetype", iTween.EaseType.easeInQuad, "time", 3f));

    if (Music.Instance != null && GameState.Instance.saveData.sfxToggle) {
      Music.Instance.DuckOut(3f);
    }
    
    yield return new WaitForSeconds(3f);
    this.audio.Stop();
    // Cleared only after the fade, so a new InfectLoopSound can then start again.
    this.isPlayingInfectLoop = false;
  }
  
  public void WinLevel() {
    if (isPlayingInfectLoop) {
      DuckIn();
    }
  }

  private void DuckIn(float time = 1f, float volume = DUCK_VOLUME) {
    iTween.Stop(this.gameObject);
    iTween.AudioTo(this.gameObject, iTween.Hash("volume", volume, "easetype", iTween.EaseType.easeInQuad, "time", time));
  }

  private void DuckOut(float time = 1f) {
    iTween.Stop(this.gameObject);
    iTween.AudioTo(this.gameObject, iTween.Hash("volume", defaultVolume, "easetype", iTween.EaseType.easeInQuad, "time", time));
  }
  
  public void FadeOut(float time = 1f) {
    iTween.Stop(this.gameObject);
    iTween.AudioTo(this.gameObject, iTween.Hash("volume", 0f, "easetype", iTween.EaseType.easeInQuad, "time", time));
  }
  
  public void FadeOutCivEnd(float time = 1f) {
    // Also ends StopInfectLoopSound, so isPlayingInfectLoop is left as it was.
    StopAllCoroutines();
    disabled = true;
    iTween.Stop(this.gameObject);
    iTween.AudioTo(this.gameObject, iTween.Hash("volume", 0f, "easetype", iTween.EaseType.easeInQuad, "time", time));
  }
}
