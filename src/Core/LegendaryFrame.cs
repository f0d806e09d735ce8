using System.Collections.Generic;
using HarmonyLib;
using TMPro;
using UnboundLib;
using UnityEngine;
using UnityEngine.UI;

namespace EvtaLix.Core
{

    // Dresses a Legendary card in its own look: a background, star points that
    // twinkle while the card is hovered or selected, a darker art panel, lavender
    // frame lines and, where the mod ships one, a title sprite for the card's
    // class. Everything is added on top of the card and nothing of the card's
    // own is destroyed, so each piece can follow its own visual toggle and the
    // card's own look comes back when that toggle is off.
    public class LegendaryFrame : MonoBehaviour


    {
        /// <summary>
        /// Every piece's own toggle is checked in Enforce. This switch only decides whether the
        /// frame gets built at all.
        /// </summary>
        private static bool StyleOn => Plugin.VisualsOn;
        internal static readonly Color Lavender = new Color(0.8f, 0.81f, 0.98f, 1f);
        internal static readonly Color ExoticBlue = new Color(0.156863f, 0.305882f, 0.941176f, 1f);

        private const float ShineEvery = 4.5f;
        private const float ShineTime = 1.1f;

        private const float GlowMin = 0.35f, GlowMax = 0.80f;
        private const float GlowSpeed = 1.6f;

        private static readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

        // isSelected is a private CardVisuals field. A cached field reference reads
        // it without the per-frame reflection cost.
        private static readonly AccessTools.FieldRef<CardVisuals, bool> IsSelected =
            AccessTools.FieldRefAccess<CardVisuals, bool>("isSelected");

        private readonly List<Image> twinkles = new List<Image>();
        private readonly List<float> phases = new List<float>();
        private readonly List<Image> frameLines = new List<Image>();   // the card's FRAME lines
        private readonly List<GameObject> ours = new List<GameObject>();  // every object this adds, so Enforce can turn each of them off again

        private readonly List<Color> lineColours = new List<Color>();
        private bool shown = true;  // whether the background look is currently on
        private readonly HashSet<GameObject> fxObjects = new HashSet<GameObject>();
        private int nameLook = -1;  // 1 if the name currently has its chrome look, 0 if it has been left to vanilla
        private readonly List<GameObject> hiddenArt = new List<GameObject>();

        /// <summary>
        /// Does nothing for a null card or for a card that already has a frame, so a second call
        /// never adds a second set of images. The fields are set before Start runs, which happens
        /// before the component's first Update.
        /// </summary>
        internal static void AddTo(GameObject card, string cardClass, bool premium)
        {
            if (card == null || card.GetComponent<LegendaryFrame>() != null) return;
            var f = card.AddComponent<LegendaryFrame>();
            f.cardClass = cardClass;
            f.premium = premium;
        }

        private bool built, animating;
        private int tries;
        private Transform front, art, fade;
        private Image rarityTriangle;     // the card's rarity-coloured image
        private TextMeshProUGUI nameTmp;

        private string cardClass;
        private bool premium;
        private Image artBack;            // the card's own art panel, behind whatever it draws
        private Color artBackOriginal;

        private bool staticSet;           // set once when the pointer leaves, so the twinkles are not rewritten every frame
        private float hoverStart;

        private GameObject titleGo;       // the title sprite, if the card class has one
        private bool nameSaved;
        private bool nameGradOriginal;
        private VertexGradient nameGradientOriginal;
        private float nameOutlineOriginal;
        private Color32 nameOutlineColourOriginal;
        private Transform artSlot;           // the card's own art panel, if we had to find it ourselves
        private int artTries;

        private float seed;  // per-card offset so every card's stars twinkle out of step

        // Resolved once per card, not once per frame. All of it is fail-open: if
        // anything cannot be resolved the card simply doesn't react.
        private bool lookedUp;
        private bool inToggleMenu;
        private RectTransform frontRect;
        private Canvas rootCanvas;
        private CardVisuals visuals;
        private string rarityName;

        // Vanilla's own particle burst on the card's background.
        private GameObject vanillaParticles;


        // ------------------------------------------------------------------ build

        private void Start()
        {
            // Shifts the sine in Update by up to ten whole cycles. Only the fractional part
            // matters, so each card's stars pulse out of step with other cards' stars.
            seed = Random.value * 10f;
            if (StyleOn) TryBuild();
        }

        private void TryBuild()
        {
            // Build returns false while the card's hierarchy is not ready yet, so Update keeps
            // calling this each frame for at most 121 attempts. An exception marks the card built
            // so a failing card is not retried every frame.
            if (built || tries > 120) return;
            tries++;
            try { built = Build(); }
            catch (System.Exception e)
            {
                built = true;
                Debug.LogWarning($"[EvtaLix] legendary frame failed: {e}");
            }
        }

        // Find children by name, including ones already switched off.
        private Transform Find(Transform root, string name)
        {
            // Returns the first match in depth-first order, inactive objects included.
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
                if (t.name == name) return t;
            return null;
        }

        private bool Build()
        {
            var textName = Find(transform, "Text_Name");
            if (textName == null) return false;
            front = textName.parent;

            var background = front.Find("Background");
            art = background != null ? background.Find("Art") : null;
            if (background == null || art == null) return false;

            // 0. A background behind everything else this adds.
            var legendaryBg = MakeImage("Zen_LegendaryBg", background, "Ui_Legendary_Bg.png", new Color(0.9f, 0.9f, 0.9f, 1f));
            Stretch(legendaryBg.rectTransform);
            // UI draws in sibling order, so the first sibling is drawn behind every other child of
            // the background.
            legendaryBg.transform.SetAsFirstSibling();

            // 1. Star points scattered over the card. Deterministic placement
            // (fixed seed) so every card lands identically.
            var rng = new System.Random(7);
            // The fixed seed gives every card the same layout. Sizes fall in 26–60, x in -470..470
            // and y in -680..-140, which is the lower part of the card.
            for (int i = 0; i < 9; i++)
            {
                var s = MakeImage("Zen_Twinkle", background, "Ui_Legendary_Sparkle.png", Lavender);
                var rt = s.rectTransform;
                rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
                float size = 26f + (float)rng.NextDouble() * 34f;
                rt.sizeDelta = new Vector2(size, size);
                rt.anchoredPosition = new Vector2(
                    -470f + (float)rng.NextDouble() * 940f,
                    -680f + (float)rng.NextDouble() * 540f);

                // Index 1 puts each star just above the new background and below the card's own
                // children. Each later star inserted there pushes the earlier ones up one place.
                s.transform.SetSiblingIndex(1);
                twinkles.Add(s);
                fxObjects.Add(s.gameObject);
                phases.Add((float)rng.NextDouble());
            }

            // 2. The card's own art panel is darkened; its original colour is kept
            // so it can be put back.
            artBack = art.GetComponent<Image>();
            // Captured before the darkening below. Enforce restores the RGB from this value.
            if (artBack != null) artBackOriginal = artBack.color;
            if (artBack != null)
            {
                artBack.color = new Color(0.0549019608f, 0.06274510f, 0.137254902f, artBack.color.a);
            }

            // 3. A fade over the lower part of the art panel.
            var fade = MakeImage("Zen_LegendaryFade", art, "Ui_Legendary_Fade.png", Color.white);
            var fadeRt = fade.rectTransform;
            fadeRt.anchorMin = new Vector2(0f, 0f);
            // The fade covers the bottom 42% of the art panel.
            fadeRt.anchorMax = new Vector2(1f, 0.42f);
            fadeRt.offsetMin = fadeRt.offsetMax = Vector2.zero;
            this.fade = fade.transform;

            // The card's FRAME lines, with their own colours kept so they can be
            // put back.
            foreach (var img in front.GetComponentsInChildren<Image>(true))
            {
                if (img == null || !img.name.StartsWith("FRAME")) continue;
                // frameLines and lineColours must be filled together, because Enforce reads
                // lineColours[i] for frameLines[i].
                frameLines.Add(img);
                lineColours.Add(img.color);
            }

            // The card's rarity-coloured image: the first active one, else the
            // first one found.
            foreach (var selector in front.GetComponentsInChildren<CardRarityColor>(true))
            {
                var img = selector.GetComponent<Image>();
                if (img == null) continue;
                // The first active image wins. Otherwise the first one found is kept as a
                // fallback.
                if (img.gameObject.activeInHierarchy) { rarityTriangle = img; break; }
                if (rarityTriangle == null) rarityTriangle = img;
            }

            // 4. The name text's own look is saved so it can be restored.
            nameTmp = textName.GetComponent<TextMeshProUGUI>();
            // Saved once, before SetNameLook has changed anything. SetNameLook does nothing until
            // this flag is set, so the saved values are always the card's own.
            if (nameTmp != null && !nameSaved)
            {
                nameSaved = true;
                nameGradOriginal = nameTmp.enableVertexGradient;
                nameGradientOriginal = nameTmp.colorGradient;
                nameOutlineOriginal = nameTmp.outlineWidth;
                nameOutlineColourOriginal = nameTmp.outlineColor;
            }

            // The card class's own title sprite, Title_<class>.png, if the mod
            // ships one. Without it the name text is raised above what this adds.
            var title = string.IsNullOrEmpty(cardClass)
                ? null
                : Load("Title_" + cardClass.Replace("Card", "") + ".png", quiet: true);

            if (title != null)
            {
                // The title sprite sits where the name text is, on top of the front.
                var titleImg = MakeImage("Zen_LegendaryTitle", front, null, Color.white);
                titleImg.sprite = title;
                titleImg.preserveAspect = true;
                var tr = titleImg.rectTransform;
                tr.anchorMin = tr.anchorMax = new Vector2(0.5f, 0.5f);
                tr.sizeDelta = new Vector2(960f, 150f);
                // Placed at the name text's anchored position, so it takes the name's spot. (0,
                // 845) is used when the name has no RectTransform.
                tr.anchoredPosition = (textName as RectTransform) != null
                    ? ((RectTransform)textName).anchoredPosition
                    : new Vector2(0f, 845f);
                titleImg.transform.SetAsLastSibling();
                titleGo = titleImg.gameObject;
            }
            else if (nameTmp != null)
            {
                nameTmp.transform.SetAsLastSibling();
            }



            var vanilla = background.Find("UI_ParticleSystem");
            if (vanilla != null) vanillaParticles = vanilla.gameObject;

            // Everything this adds, so Enforce can switch it off again -- the
            // card's original cosmetics are never destroyed, so turning it back on
            // does not need anything rebuilt.
            foreach (var t in front.GetComponentsInChildren<Transform>(true))
                if (t != null && t.name.StartsWith("Zen_")) ours.Add(t.gameObject);

            shown = true;
            return true;
        }

        // Applies the visual toggles every frame. Each piece follows its own
        // toggle (Plugin.EffectsOn / FontOn / BackgroundOn): the star points go
        // with Effects, the title sprite with Font, everything else with Background.
        private void Enforce()
        {
            bool font = Plugin.FontOn;
            bool effects = Plugin.EffectsOn;
            bool background = Plugin.BackgroundOn;

            foreach (var go in ours)
            {
                if (go == null) continue; // Unity fake-null when a card is rebuilt
                bool want = go == titleGo ? font : fxObjects.Contains(go) ? effects : background;
                // This runs every frame, so SetActive is only called when the state actually
                // differs.
                if (go.activeSelf != want) go.SetActive(want);
            }

            // Vanilla's particle burst shows only while the background is off.
            if (vanillaParticles != null && vanillaParticles.activeSelf == background)
                vanillaParticles.SetActive(!background);

            // The art panel: dark while the background is on, its own colour
            // otherwise, keeping its current alpha.
            if (artBack != null)
            {
                // Alpha is taken from the current colour so any fade the card itself applies
                // survives.
                var want = background
                    ? new Color(0.0549019608f, 0.06274510f, 0.137254902f, artBack.color.a)
                    : new Color(artBackOriginal.r, artBackOriginal.g, artBackOriginal.b, artBack.color.a);
                if (artBack.color != want) artBack.color = want;
            }

            // The card's frame lines: lavender while the background is on, their
            // own colour otherwise. Alpha stays the card's own either way.
            for (int i = 0; i < frameLines.Count; i++)
            {
                var img = frameLines[i];
                if (img == null) continue;
                // Lavender replaces only RGB. The line's current alpha is kept.
                Color orig = background ? Lavender : lineColours[i];
                var want = new Color(orig.r, orig.g, orig.b, img.color.a);
                if (img.color != want) img.color = want;
            }

            // With Font on, the title sprite replaces the name text; without a
            // title sprite the name text gets the chrome look instead.
            if (nameTmp != null)
            {
                // The name text is hidden only when Font is on and a title sprite exists.
                // Otherwise it stays visible.
                bool hide = font && titleGo != null;
                if (nameTmp.enabled == hide) nameTmp.enabled = !hide;

                SetNameLook(font && titleGo == null);
            }

            // LateUpdate reads this to skip reordering the fade while the background look is off.
            shown = background;
        }

        // While art is off, the card's own art children are switched off each
        // frame; they are turned back on once the toggle is on again.
        private void EnforceArt()
        {
            if (Plugin.ArtOn)
            {
                // Only children this turned off are recorded, so turning art back on restores
                // exactly those and nothing the card had hidden itself.
                if (hiddenArt.Count == 0) return;
                foreach (var child in hiddenArt)
                    if (child != null) child.SetActive(true);
                hiddenArt.Clear();
                return;
            }

            if (artSlot == null)
            {
                // Gives up on locating the art panel after about 300 frames.
                if (artTries++ > 300) return;
                var textName = Find(transform, "Text_Name");
                var bg = textName != null ? textName.parent.Find("Background") : null;
                artSlot = bg != null ? bg.Find("Art") : null;
                if (artSlot == null) return;
            }

            for (int i = 0; i < artSlot.childCount; i++)
            {
                var child = artSlot.GetChild(i).gameObject;
                // Already-inactive children are left out, so they are never turned on later.
                // "Zen_" children such as the fade stay visible.
                if (!child.activeSelf || child.name.StartsWith("Zen_")) continue;
                child.SetActive(false);
                if (!hiddenArt.Contains(child)) hiddenArt.Add(child);
            }
        }

        // Switches the name text between its chrome look and its saved original.
        private void SetNameLook(bool chrome)
        {
            int want = chrome ? 1 : 0;
            // nameLook starts at -1, so the first call always applies. After that the name text is
            // touched only when the wanted look changes.
            if (want == nameLook || nameTmp == null || !nameSaved) return;
            nameLook = want;
            if (chrome)
            {
                nameTmp.enableVertexGradient = true;
                nameTmp.colorGradient = new VertexGradient(
                    Color.white, Color.white,
                    new Color(0.34f, 0.38f, 0.73f, 1f), new Color(0.34f, 0.38f, 0.73f, 1f));
                nameTmp.outlineWidth = 0.2f;
                nameTmp.outlineColor = new Color32(10, 10, 30, 255);
            }
            else
            {
                nameTmp.enableVertexGradient = nameGradOriginal;
                nameTmp.colorGradient = nameGradientOriginal;
                nameTmp.outlineWidth = nameOutlineOriginal;
                nameTmp.outlineColor = nameOutlineColourOriginal;
            }
        }

        // ------------------------------------------------------------------ hover


        // Resolve the card's rect, root canvas and CardVisuals. Hovered retries
        // this every 30 frames while no canvas has been found yet.
        private void LookUp()
        {
            // Set first, so a failed lookup is not repeated every frame. Only a missing canvas
            // triggers the retry every 30 frames in Hovered.
            lookedUp = true;
            frontRect = front as RectTransform;
            var canvas = frontRect != null ? frontRect.GetComponentInParent<Canvas>() : null;
            rootCanvas = canvas != null ? canvas.rootCanvas : null;

            visuals = GetComponentInChildren<CardVisuals>(true);

            // Cards inside the Toggle Cards menu do not use isSelected as hover.
            var toggle = UnboundLib.Utils.UI.ToggleCardsMenuHandler.cardMenuCanvas;
            inToggleMenu = toggle != null && transform.IsChildOf(toggle.transform);
        }

        private bool Hovered()
        {
            try
            {
                // Frame count modulo 30 limits the retry to one frame in 30 while no canvas is
                // known.
                if (!lookedUp || (rootCanvas == null && Time.frameCount % 30 == 0)) LookUp();

                if (frontRect != null && rootCanvas != null)
                {
                    // Null camera for a screen-space overlay canvas, else its
                    // worldCamera or Camera.main.
                    Camera cam = rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null
                        : (rootCanvas.worldCamera != null ? rootCanvas.worldCamera : Camera.main);
                    if (RectTransformUtility.RectangleContainsScreenPoint(frontRect, Input.mousePosition, cam))
                        return true;
                }

                // Outside the Toggle Cards menu a selected card counts as hovered.
                if (!inToggleMenu && visuals != null && IsSelected(visuals))
                    return true;
            }
            catch { }
            // Any exception above also ends here, so a failure counts as not hovered.
            return false;
        }

        // The state the stars are held in whenever the pointer is off the card:
        // invisible. Called once on the way out rather than every frame.
        private void SetStatic()
        {
            foreach (var s in twinkles)
                if (s != null) s.color = new Color(Lavender.r, Lavender.g, Lavender.b, 0f);
            staticSet = true;
        }



        // ---------------------------------------------------------- rarity colour


        // The card's rarity name as RarityLib records it, read through reflection
        // so the mod runs without RarityLib; empty when it cannot be resolved.
        private string RarityName()
        {
            // The result is cached after the first call, including the empty one, so a failed
            // lookup is never retried.
            if (rarityName != null) return rarityName;
            rarityName = "";
            try
            {
                var info = GetComponent<CardInfo>();
                // GetType returns null when the RarityLib assembly is not loaded. The rest then
                // falls through to an empty name.
                var method = System.Type.GetType("RarityLib.Utils.RarityUtils, RarityLib")
                    ?.GetMethod("GetRarityData", new[] { typeof(CardInfo.Rarity) });
                var data = info != null && method != null
                    ? method.Invoke(null, new object[] { info.rarity })
                    : null;
                var nameField = data?.GetType().GetField("name");
                if (nameField != null) rarityName = nameField.GetValue(data) as string ?? "";
            }
            catch { }
            return rarityName;
        }

        // Blue for Exotic, otherwise the card's rarity-coloured image, falling
        // back to gold when that is missing or too dark.
        private Color RarityColour()
        {
            if (RarityName() == "Exotic") return ExoticBlue;
            if (rarityTriangle != null)
            {
                var c = rarityTriangle.color;
                // The sum has to exceed 0.3. For example, (0.1, 0.1, 0.1) sums to exactly 0.3,
                // which counts as too dark and gives gold.
                if (c.r + c.g + c.b > 0.3f) return new Color(c.r, c.g, c.b, 1f);
            }
            return new Color(1f, 0.85f, 0.20f, 1f);
        }

        // ------------------------------------------------------------------ frame

        private void Update()
        {
            // Until built, Update does nothing but try to build, and only while the style is on.
            if (!built)
            {
                if (StyleOn) TryBuild();
                return;
            }
            // Clearing staticSet makes the stars be reset to invisible once Effects is turned back
            // on and the card is not hovered.
            if (!Plugin.EffectsOn) { animating = false; staticSet = false; return; }
            if (!Hovered())
            {
                // Runs once when the pointer leaves, and once at the start if the stars have never
                // been set.
                if (animating || !staticSet) { SetStatic(); animating = false; }
                return;
            }

            if (!animating)
            {
                animating = true;
                staticSet = false;
                // Unscaled time keeps the twinkle running while the game's timeScale is zero.
                hoverStart = Time.unscaledTime;
            }

            float elapsed = Time.unscaledTime - hoverStart;
            for (int i = 0; i < twinkles.Count; i++)
            {
                if (twinkles[i] == null) continue;

                // A slow pulse, offset per star; only the positive half shows.
                float wave = Mathf.Sin((elapsed * 0.7f + phases[i] + seed) * Mathf.PI * 2f);
                // Clamping hides the negative half, and squaring sharpens the peak. For example,
                // wave 0.5 gives phase 0.25, alpha 0.225 and scale 0.625. At the peak, alpha is
                // 0.9 and scale is 1.
                float phase = Mathf.Clamp01(wave) * Mathf.Clamp01(wave);
                twinkles[i].color = new Color(Lavender.r, Lavender.g, Lavender.b, phase * 0.9f);
                twinkles[i].rectTransform.localScale = Vector3.one * (0.5f + 0.5f * phase);
            }
        }

        private void LateUpdate()
        {
            // Runs before the built check, so the art toggle also applies to cards whose frame
            // never built.
            EnforceArt();
            if (!built) return;

            Enforce();
            if (!shown) return;

            // Keep the fade above the other children of the art panel.
            if (fade != null && fade.GetSiblingIndex() != fade.parent.childCount - 1)
                fade.SetAsLastSibling();

        }



        // ------------------------------------------------------------------ sprites

        private static Image MakeImage(string name, Transform parent, string sprite, Color color)
        {
            // The layer is copied from the parent so the new object is rendered by the same
            // cameras as the card.
            var go = new GameObject(name, typeof(RectTransform)) { layer = parent.gameObject.layer };
            go.transform.SetParent(parent, false);
            var img = go.AddComponent<Image>();
            if (sprite != null) img.sprite = Load(sprite);
            img.color = color;
            // The added images must not catch the pointer, or they would block the card's own
            // hover and click handling.
            img.raycastTarget = false;
            return img;
        }

        private static void Stretch(RectTransform rt)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = rt.offsetMax = Vector2.zero;
            rt.localScale = Vector3.one;
        }

        private static Sprite Load(string file, bool quiet = false)
        {
            // Misses are cached as null too, so a missing file is looked up only once.
            if (sprites.TryGetValue(file, out var cached)) return cached;

            // A quiet load of a file the assembly does not carry is an expected
            // miss, not worth a log line or a failed-read attempt.
            if (quiet && System.Reflection.Assembly.GetExecutingAssembly()
                .GetManifestResourceInfo(file) == null)
            {
                sprites[file] = null;
                return null;
            }

            var bytes = ZenSprites.ReadResource(file);
            if (bytes == null)
            {
                if (!quiet) Debug.LogWarning("[EvtaLix] missing " + file);
                sprites[file] = null;
                return null;
            }

            // The 2×2 size is a placeholder. LoadImage resizes the texture to the decoded image,
            // and mipmaps are enabled for the trilinear filter.
            var tex = new Texture2D(2, 2, TextureFormat.RGBA32, true);
            tex.LoadImage(bytes);
            tex.filterMode = FilterMode.Trilinear;
            tex.anisoLevel = 4;
            tex.wrapMode = TextureWrapMode.Clamp;
            var sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
            sprites[file] = sprite;
            return sprite;
        }
    }
}
