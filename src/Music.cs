/*
 * A persistent music player keeps one looping track per chapter, plus an ending track, and fades,
 * pauses or ducks it with iTween volume tweens. The first instance becomes Instance and survives
 * scene loads, while later instances remove their component. Each play call sets defaultVolume,
 * which every fade and duck treats as full volume.
 */
using UnityEngine;
using System.Collections;

public class Music : LittleMissBehaviour {
    public AudioClip[] chapterClips;
    public float[] chapterVolumes;

    public InfectStinger infectStinger;

    float defaultVolume;

    int currChapterIndex = -1;

    public AudioClip endingMusicClip;

    public static Music Instance {
        get;
        private set;
    }
    
    void Awake() {
        // Destroys only this component of a duplicate, not its game object.
        if (Instance != null && Instance != this)  {
            Destroy(this);
            return;
        }
        
        Instance = this;
        DontDestroyOnLoad(gameObject);
        
        Init();
    }

    void Init() {
        defaultVolume = audio.volume;
        PlayMusicForChapter(GameState.Instance.chapterIndex);
    }

    public void PlayMusicForChapter(int chapterIndex, bool restart = false) {
        audio.clip = chapterClips[chapterIndex];
        audio.loop = true;
        // chapterClips and chapterVolumes are indexed together, so both need an entry for every
        // chapter index.
        defaultVolume = chapterVolumes[chapterIndex];

        // Stopping first makes FadeIn's Play start the clip from the beginning.
        if (restart) {
            audio.Stop();
        }

        FadeIn();
    }

    public void PlayEndingMusic() {
        audio.clip = endingMusicClip;
        audio.loop = true;
        defaultVolume = 1f;

        FadeIn();
    }

    public void FadeIn(float time = 2f) {
        if (!audio.isPlaying) {
            audio.Play();
        }

        // Volume drops to 0, and running tweens and coroutines stop before it rises to
        // defaultVolume. Stopping the coroutines cancels a pause still pending from FadeOut.
        audio.volume = 0f;
        iTween.Stop(gameObject);
        StopAllCoroutines();
        iTween.AudioTo(gameObject, iTween.Hash("volume", defaultVolume, "easetype", iTween.EaseType.easeInQuad, "time", time));
    }

    public void FadeOut(float time = 3f) {
        iTween.Stop(gameObject);
        iTween.AudioTo(gameObject, iTween.Hash("volume", 0f, "easetype", iTween.EaseType.easeInQuad, "time", time));
        // Pauses, rather than stops, once the fade time has passed.
        StartCoroutine(Stop(time));
    }

    public void DriveVolumeInChapterPlanet(int chapterIndex, float ratio) {
        // The clip changes only when the chapter changes. Otherwise the volume tracks ratio
        // directly: ratio 0.5 with a chapter volume of 0.8 gives 0.4.
        if (chapterIndex != currChapterIndex) {
            currChapterIndex = chapterIndex;
            audio.Stop();
            audio.clip = chapterClips[chapterIndex];
            audio.loop = true;
            defaultVolume = chapterVolumes[chapterIndex];
            audio.Play();
        }

        audio.volume = defaultVolume * ratio;
    }

    IEnumerator Stop(float time = 1f) {
        yield return new WaitForSeconds(time);
        audio.Pause();
    }
    
    /// <summary>
    /// Ducks to a fraction of defaultVolume, 0.2 by default. The tween is skipped when the volume
    /// already equals that value exactly.
    /// </summary>
    public void DuckIn(float time = 1f, float volumeRatio = 0.2f) {
        float duckedVolume = defaultVolume * volumeRatio;
        if (audio.volume == duckedVolume) {
            return;
        }
        
        iTween.Stop(gameObject);
        iTween.AudioTo(gameObject, iTween.Hash("volume", duckedVolume, "easetype", iTween.EaseType.easeInQuad, "time", time));
    }
    
    /// <summary>
    /// Returns to defaultVolume on a linear ramp, skipping the tween if the volume is already
    /// there.
    /// </summary>
    public void DuckOut(float time = 1f) {
        if (audio.volume == defaultVolume) {
            return;
        }
        
        iTween.Stop(gameObject);
        iTween.AudioTo(gameObject, iTween.Hash("volume", defaultVolume, "easetype", iTween.EaseType.linear, "time", time));
    }

    public void ResetVolume() {
        audio.volume = defaultVolume;
    }
}
