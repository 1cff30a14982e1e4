// Stand-in for Unity's audio: plain holders. An AudioSource counts as playing until its clip's
// length has passed (forever when looping); AudioClips are blank placeholders of a given length.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        [NonSerialized] float playEnd = -1f;
        [NonSerialized] bool paused;

        public bool isPlaying
        {
            get { return !paused && clip != null && (loop ? playEnd >= 0f : Time.unscaledTime < playEnd); }
        }

        public void Play()
        {
            paused = false;
            if (clip == null) return;
            playEnd = Time.unscaledTime + clip.length / Math.Max(Math.Abs(pitch), 0.01f);
        }
        public void PlayOneShot(AudioClip c, float volumeScale) { }
        public void Stop() { playEnd = -1f; paused = false; }
        public void Pause() { paused = true; }

        public static void PlayClipAtPoint(AudioClip c, Vector3 position, float volume) { }
    }
}
