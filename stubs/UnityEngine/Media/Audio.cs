// Stands in for UnityEngine audio (AudioSource, AudioClip, AudioListener, AudioType): nothing is heard; a clip "plays" for its length on the real clock.
using System;

namespace UnityEngine
{
    public enum AudioType { UNKNOWN = 0, MPEG = 13, WAV = 20 }

    public class AudioClip : Object
    {
        float[] data = new float[0];

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };

        public bool GetData(float[] buffer, int offsetSamples)
        {
            Array.Copy(data, offsetSamples * channels, buffer, 0, Math.Min(buffer.Length, data.Length - offsetSamples * channels));
            return true;
        }

        public bool SetData(float[] buffer, int offsetSamples)
        {
            Array.Copy(buffer, 0, data, offsetSamples * channels, Math.Min(buffer.Length, data.Length - offsetSamples * channels));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        float end, left;
        bool playing, paused;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool isPlaying => playing && Time.realtimeSinceStartup < end;

        public void Play()
        {
            playing = clip != null;
            paused = false;
            end = Time.realtimeSinceStartup + (clip != null ? clip.length / Math.Max(Math.Abs(pitch), 0.01f) : 0f);
        }

        public void Stop() => playing = paused = false;

        public void Pause()
        {
            if (!isPlaying) return;
            left = end - Time.realtimeSinceStartup;
            playing = false;
            paused = true;
        }

        public void UnPause()
        {
            if (!paused) return;
            end = Time.realtimeSinceStartup + left;
            playing = true;
            paused = false;
        }

        /// <summary>
        /// This does nothing here, unlike Unity, which plays the clip once at volume scaled by
        /// volumeScale and leaves the source's own clip in place.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
    }

    public class AudioListener : Behaviour { }
}
