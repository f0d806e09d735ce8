using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnboundLib;
using UnityEngine;

namespace EvtaLix.Core
{
    public static class ZenAudio
    {
        // Clips built from the embedded .wav files, one per file name (null for a
        // file that is missing or could not be read).
        private static readonly Dictionary<string, AudioClip> cache = new Dictionary<string, AudioClip>();

        // The common level every sound this mod plays is multiplied by.
        public const float Master = 0.6f;

        // The clip for an embedded file, or null: the same file is asked
        // for again and again and built into a clip once.

        public static AudioClip Load(string fileName)
        {
            // Misses are cached as null too, so a bad or missing file is read once.
            if (cache.TryGetValue(fileName, out var cached)) return cached;

            AudioClip clip = null;
            try
            {
                var info = Assembly.GetExecutingAssembly().GetManifestResourceInfo(fileName);
                if (info != null) clip = Parse(fileName, ZenSprites.ReadResource(fileName));
            }
            catch (System.Exception e)
            {
                Debug.LogError($"[EvtaLix] Bad sound file '{fileName}': {e.Message}");
            }
            cache[fileName] = clip;
            return clip;
        }

        // Play one of the embedded .wav files as a 2D sound.
        // volume is relative to the sound's own recording; the sound volume
        // setting and Master sit on top of it.
        public static void Play(string fileName, float volume = 1f, float pitch = 1f)
        {
            // Without the setting, Master is used as the level and then applied again below. For
            // example, volume 1 gives 0.6 × 0.6 = 0.36, while a setting of 1 gives 0.6.
            float level = Plugin.SoundVolume != null ? Plugin.SoundVolume.Value : Master;
            // A zero or negative level skips creating any object.
            if (level <= 0f) return;

            AudioClip clip = Load(fileName);
            if (clip == null) return;

            // Its own object under the mod root, destroyed once the clip is done.
            var go = new GameObject("Zen_Sfx");
            go.transform.SetParent(ZenSprites.Root, false);
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = Mathf.Clamp01(volume * level * Master);
            source.pitch = pitch;
            source.spatialBlend = 0f;
            source.playOnAwake = false;
            source.Play();
            // A higher pitch plays faster, so the clip's length is divided by the pitch, with 0.2
            // s of margin. For example, a 2 s clip at pitch 2 is destroyed after 1.2 s. Pitches
            // below 0.1 are treated as 0.1.
            Object.Destroy(go, clip.length / Mathf.Max(0.1f, pitch) + 0.2f);
        }

        // A .wav is a little-endian container of chunks: "fmt " gives the sample
        // layout, "data" the samples themselves. Only what the sounds need is read,
        // and anything else in the file is skipped by its own declared size.

        private static AudioClip Parse(string name, byte[] b)
        {
            // 44 bytes is the smallest canonical header. Anything shorter yields no clip.
            if (b == null || b.Length < 44) return null;

            int channels = 1, rate = 22050, bits = 16;
            // Skips the 12-byte RIFF header ("RIFF", size, "WAVE"). A data chunk met before "fmt "
            // is read as mono, 22050 Hz, 16-bit.
            int offset = 12;
            while (offset + 8 <= b.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(b, offset, 4);
                int size = System.BitConverter.ToInt32(b, offset + 4);
                int body = offset + 8;

                if (id == "fmt ")
                {
                    // Within "fmt ", channels sit at +2, sample rate at +4 and bits per sample at
                    // +14.
                    channels = System.BitConverter.ToInt16(b, body + 2);
                    rate = System.BitConverter.ToInt32(b, body + 4);
                    bits = System.BitConverter.ToInt16(b, body + 14);
                }
                else if (id == "data")
                {
                    if (bits != 16) throw new System.Exception("only 16-bit WAV is supported");
                    // Clamped to the bytes actually present, so a declared size past the end of
                    // the file does not read out of range.
                    size = System.Math.Min(size, b.Length - body);
                    int samples = size / 2;
                    float[] data = new float[samples];
                    for (int i = 0; i < samples; i++)
                        data[i] = System.BitConverter.ToInt16(b, body + i * 2) / 32768f;
                    // The samples are interleaved, so the length in frames is the total divided by
                    // the channel count. For example, 1000 stereo samples make 500 frames.
                    var clip = AudioClip.Create(name, samples / System.Math.Max(1, channels), channels, rate, false);
                    clip.SetData(data, 0);
                    return clip;
                }
                // Chunks are padded to an even size. For example, a 7-byte chunk is followed by
                // the next header at body + 8.
                offset = body + size + (size & 1);
            }
            return null;
        }
    }
}
