using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace EvtaLix.Core
{
    /// <summary>
    /// Card artwork from PNG images embedded in the assembly, built once into a UI object that
    /// fills the card-art area, and cached by resource name.
    /// </summary>
    public static class CardArt
    {
        private static readonly Dictionary<string, GameObject> cache = new Dictionary<string, GameObject>();

        /// <summary>The artwork as a UI object; null if the embedded file is missing or unreadable.</summary>
        public static GameObject Load(string fileName)
        {
            GameObject cached;
            // Cached objects are shared: every caller gets the same instance, so parent a copy
            // rather than the cached object.
            if (cache.TryGetValue(fileName, out cached) && cached != null) { return cached; }

            byte[] bytes;
            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(fileName))
            {
                if (s == null) { Debug.LogError("[EvtaLix] Card art '" + fileName + "' not found. Is it in the Assets folder?"); return null; }
                bytes = new byte[s.Length];
                int read = 0;
                // Stream.Read may return fewer bytes than asked, so reading loops until the buffer
                // is full.
                while (read < bytes.Length) { read += s.Read(bytes, read, bytes.Length - read); }
            }

            // The 2x2 size is a placeholder; LoadImage resizes the texture to the image.
            Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            if (!tex.LoadImage(bytes))
            {
                Debug.LogError("[EvtaLix] Couldn't read '" + fileName + "' as a PNG.");
                return null;
            }
            tex.filterMode = FilterMode.Bilinear;
            Sprite sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));

            GameObject go = new GameObject("C_" + Path.GetFileNameWithoutExtension(fileName));
            // Survives scene loads so the cache never hands back a destroyed object in normal use.
            UnityEngine.Object.DontDestroyOnLoad(go);
            RectTransform rt = go.AddComponent<RectTransform>();
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;   // fill the card-art area
            rt.offsetMin = Vector2.zero; rt.offsetMax = Vector2.zero;
            Image img = go.AddComponent<Image>();
            img.sprite = sprite;
            img.preserveAspect = true;             // fit, no crop
            // Not a raycast target, so the art never blocks clicks on the card.
            img.raycastTarget = false;

            cache[fileName] = go;
            return go;
        }
    }
}
