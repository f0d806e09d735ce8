/*
 * Turns embedded WAV resources into AudioClips and plays them as one-shot, non-spatial sounds.
 * Load serves clips from a cache, or else parses the resource and caches the outcome even when it
 * is null, so a missing or broken file is looked up and logged only once. Play gets the clip
 * through Load, spawns a temporary AudioSource under the shared effects root and destroys it after
 * the clip ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace EvtaLix.Core
{
    /// <summary>
    /// Loads embedded WAV files into AudioClips and plays them with a centralised volume setting.
    /// </summary>
    public static class ZenAudio
    {
        private static readonly Dictionary<string, AudioClip> cache = new Dictionary<string, AudioClip>();
        public const float Master = 0.6f;

        public static AudioClip Load(string fileName)
        {
            if (cache.TryGetValue(fileName, out var clip)) return clip;
            clip = null;
            try
            {
                // Checking the manifest first keeps an absent file from reaching ReadResource,
                // which would log an error.
                if (Assembly.GetExecutingAssembly().GetManifestResourceInfo(fileName) != null)
                    clip = Parse(fileName, ZenSprites.ReadResource(fileName));
            }
            catch (Exception e)
            {
                Debug.LogError("[EvtaLix] Bad sound file '" + fileName + "': " + e.Message);
            }
            cache[fileName] = clip;
            return clip;
        }

        public static void Play(string fileName, float volume = 1f, float pitch = 1f)
        {
            var vol = Plugin.SoundVolume != null ? Plugin.SoundVolume.Value : Master;
            if (vol <= 0f) return;
            var clip = Load(fileName);
            if (clip == null) return;

            var go = new GameObject("Zen_Sfx");
            go.transform.SetParent(ZenSprites.Root, false);
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            // Master is applied on top of the setting, and it also replaces the setting when that
            // is unbound: volume 1 with no setting gives 1 × 0.6 × 0.6 = 0.36.
            source.volume = Mathf.Clamp01(volume * vol * Master);
            source.pitch = pitch;
            source.spatialBlend = 0f;
            source.playOnAwake = false;
            source.Play();
            // Higher pitch plays faster, so a 1 s clip at pitch 2 is destroyed after 0.7 s; the
            // 0.1 floor bounds the wait for zero or negative pitch.
            UnityEngine.Object.Destroy(go, clip.length / Mathf.Max(0.1f, pitch) + 0.2f);
        }

        /// <summary>Minimal PCM16 WAV parser.</summary>
        private static AudioClip Parse(string name, byte[] b)
        {
            if (b == null || b.Length < 44) return null;
            int channels = 1, rate = 22050, bits = 16;
            int p = 12;
            while (p + 8 <= b.Length)
            {
                string id = Encoding.ASCII.GetString(b, p, 4);
                int size = BitConverter.ToInt32(b, p + 4);
                int d = p + 8;
                if (id == "fmt ")
                {
                    channels = BitConverter.ToInt16(b, d + 2);
                    rate = BitConverter.ToInt32(b, d + 4);
                    bits = BitConverter.ToInt16(b, d + 14);
                }
                else if (id == "data")
                {
                    if (bits != 16) throw new Exception("only 16-bit WAV is supported");
                    size = Math.Min(size, b.Length - d);
                    int count = size / 2;
                    float[] samples = new float[count];
                    for (int i = 0; i < count; i++)
                        samples[i] = BitConverter.ToInt16(b, d + i * 2) / 32768f;
                    var clip = AudioClip.Create(name, count / Math.Max(1, channels), channels, rate, false);
                    clip.SetData(samples, 0);
                    return clip;
                }
                // Odd-sized chunks carry a pad byte, so size 5 puts the next chunk at d + 6.
                p = d + size + (size & 1);
            }
            return null;
        }
    }
}
