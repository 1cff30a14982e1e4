/*
 * Drives repeating shakes. Start gathers the Shakers present at that moment and runs Loop, which
 * waits an initial delay and then, each round, picks a random duration, pause and magnitude. It
 * shakes every Shaker within radius of shakeOrigin, rolls the camera and plays sound. Stop ends
 * the loop and fades the audio to silence over 3 s.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ShakeManager : LittleMissBehaviour {

    public float durationMin = 0.5f;
    public float durationMax = 2.0f;
    public float delayMin = 1.1f;
    public float delayMax = 1.2f;
    public float magnitudeMin = 0.1f;
    public float magnitudeMax = 1f;

    public float radius = 20f;

    public Transform shakeOrigin;

    public bool continuousAudio;

    private List<Shaker> shakers = new List<Shaker>(100);

	private void Start () {
        shakers.AddRange(FindObjectsOfType<Shaker>());
        StartCoroutine(Loop());
    }

    public void Stop() {
        StopAllCoroutines();
        iTween.AudioTo(gameObject, iTween.Hash("volume", 0f, "easetype", iTween.EaseType.easeInQuad, "time", 3f));
    }

    private IEnumerator Loop() {
        // Continuous mode starts the sound once, ramps it up to magnitudeMin over 5 s and leaves
        // it playing.
        if (continuousAudio) {
            audio.Play();
            audio.volume = 0f;
            iTween.AudioTo(gameObject, iTween.Hash("volume", magnitudeMin, "easetype", iTween.EaseType.easeInQuad, "time", 5f));
        }

        yield return new WaitForSeconds(Random.Range(delayMin, delayMax));

        while (true) {
            float duration = Random.Range(durationMin, durationMax);
            float delay = Random.Range(delayMin, delayMax);
            float magnitude = Random.Range(magnitudeMin, magnitudeMax);

            for (int i=0; i<shakers.Count; i++) {
                Shaker shaker = shakers[i];
                float dist = Vector2.Distance(shaker.transform.position, shakeOrigin.position);
                if (dist > radius) {
                    continue;
                }

                float distRatio = dist/radius;
                // The delay grows with distance so the shake ripples outward: radius 20, distance
                // 10 and duration 1.5 give a delay of 0.75 s.
                float localDelay = distRatio*duration;

                shaker.Shake(magnitude, localDelay);
            }

            // The camera roll is 0.4 times the magnitude, about the z axis.
            Vector3 camShakeAmount = new Vector3(0f, 0f, 0.4f*magnitude);
            iTween.ShakeRotation(Camera.main.gameObject, iTween.Hash("amount", camShakeAmount, "time", duration));

            if (continuousAudio) {
                // The wait covers the shake plus the pause, so rounds follow one after another.
                yield return new WaitForSeconds(duration + delay);
            }
            else {
                // Per-shake sound fades in over 0.5 s, holds, then fades out over the last 1.5 s
                // of the shake, before the pause between shakes.
                audio.Play();
                audio.volume = 0f;
                iTween.AudioTo(gameObject, iTween.Hash("volume", magnitude, "easetype", iTween.EaseType.easeInQuad, "time", 0.5f));
                yield return new WaitForSeconds(duration - 1.5f);
                iTween.AudioTo(gameObject, iTween.Hash("volume", 0f, "easetype", iTween.EaseType.easeInQuad, "time", 1.5f));
                yield return new WaitForSeconds(1.5f + delay);
                audio.Stop();
            }
        }
    }
}
