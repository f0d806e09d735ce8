// Stand-in for UnityEngine.AudioClip and AudioSource: clips hold their samples; sources record what they "play"
// (lastPlayed, lastVolume and the static PlayLog) instead of making sound.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        float[] data = new float[0];
        public int samples { get; private set; }      // frames per channel
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (channels <= 0 || frequency <= 0 || lengthSamples < 0) throw new ArgumentException("AudioClip.Create: bad size");
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        // offsetSamples counts frames; data is interleaved
        public bool SetData(float[] src, int offsetSamples)
        {
            if (src == null || offsetSamples < 0) return false;
            int start = offsetSamples * channels, n = Math.Min(src.Length, data.Length - start);
            if (n <= 0) return false;
            Array.Copy(src, 0, data, start, n);
            return true;
        }
        public bool GetData(float[] dst, int offsetSamples)
        {
            if (dst == null || offsetSamples < 0) return false;
            int start = offsetSamples * channels, n = Math.Min(dst.Length, data.Length - start);
            if (n <= 0) return false;
            Array.Copy(data, start, dst, 0, n);
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        // every Play/PlayOneShot of every source: (clip name, effective volume)
        public static readonly List<(string clip, float volume)> PlayLog = new List<(string clip, float volume)>();

        public AudioClip clip;
        /// <summary>
        /// time is a plain field here and does not advance during playback, unlike Unity's
        /// AudioSource.time, which reports the play position.
        /// </summary>
        public float volume = 1f, pitch = 1f, spatialBlend, panStereo, time;
        public bool loop, playOnAwake = true, mute;
        public AudioClip lastPlayed;
        public float lastVolume;
        bool playing;
        float startedAt, playLength;

        public bool isPlaying => playing && (loop || Time.time - startedAt < playLength);

        void Record(AudioClip c, float vol)
        {
            lastPlayed = c; lastVolume = vol;
            PlayLog.Add((c != null ? c.name : null, vol));
        }

        public void Play()
        {
            if (clip == null) return;
            Record(clip, volume);
            playing = true; startedAt = Time.time;
            playLength = clip.length / Math.Max(0.01f, Math.Abs(pitch));
        }
        public void PlayOneShot(AudioClip c) => PlayOneShot(c, 1f);
        public void PlayOneShot(AudioClip c, float volumeScale) { if (c != null) Record(c, volume * volumeScale); }
        public void Stop() => playing = false;
    }
}
