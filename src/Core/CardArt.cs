/*
 * Turns a manifest resource name into a reusable UI object. A cache hit returns the stored object.
 * Otherwise the resource bytes are read, decoded into a texture, made into a sprite pivoted at its
 * centre, and placed on an Image whose rect fills its parent. Any failure logs an error and
 * returns null without storing anything, so a later call tries again.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace EvtaLix.Core
{
    // Loads a card's art from a PNG embedded in the assembly and wraps it in a cached,
    // stretched Image object that survives scene loads.
    public static class CardArt
    {
        static readonly Dictionary<string, GameObject> cache = new Dictionary<string, GameObject>();

        public static GameObject Load(string fileName)
        {
            // A cached object that Unity has destroyed compares equal to null, so it is rebuilt
            // rather than returned.
            if (cache.TryGetValue(fileName, out var cached) && cached != null) return cached;

            byte[] bytes;
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(fileName))
            {
                if (stream == null)
                {
                    Debug.LogError("[EvtaLix] Card art '" + fileName + "' not found. Is it in the Assets folder?");
                    return null;
                }
                // The stream's length sets the array size, and the loop keeps reading because one
                // Read call may return fewer bytes than asked.
                bytes = new byte[stream.Length];
                int r = 0;
                while (r < bytes.Length) r += stream.Read(bytes, r, bytes.Length - r);
            }
            var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false); // size comes from the PNG
            if (!ImageConversion.LoadImage(tex, bytes)) { Debug.LogError("[EvtaLix] Couldn't read '" + fileName + "' as a PNG."); return null; }
            tex.filterMode = FilterMode.Bilinear;
            var sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));

            var go = new GameObject("C_" + Path.GetFileNameWithoutExtension(fileName));
            Object.DontDestroyOnLoad(go);
            var rt = go.AddComponent<RectTransform>();
            // Corner anchors with zero offsets stretch the rect over whatever parent it is placed
            // under. preserveAspect then fits the sprite inside without distortion.
            rt.anchorMin = rt.offsetMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.offsetMax = Vector2.zero;
            var img = go.AddComponent<Image>();
            img.sprite = sprite;
            img.preserveAspect = true;
            // With no raycast target, the art never catches clicks meant for what lies beneath it.
            img.raycastTarget = false;
            cache[fileName] = go;
            return go;
        }
    }
}
