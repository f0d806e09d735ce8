/*
 * Gives the Weatherman owner a storm bar: a bottom-centred screen overlay with one slot per
 * Weatherman.Names entry. The bar fades in when the mouse enters a larger invisible zone. Each
 * Update hides everything while the player is inactive or cards are being picked. Otherwise it
 * eases the bar in or out, draws the shared cooldown on every slot and finds the hovered slot. A
 * click on a ready slot arms it; while a slot is armed, the enemy nearest the cursor within its
 * hit reach is ringed, and the next click on it casts. The slot index indexes Names, Icons, Tints
 * and Info and is cast to Weatherman.Kind, so these must share one order. The static
 * Weatherman.CapturingMouse is set each frame and read by the fire-blocking patch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Control panel for the Weatherman. One tight row of storm slots with a hover
    // detail card; clicking a slot arms it, then rings mark the enemies and clicking
    // the one under the cursor casts the storm on it.
    public class WeatherHud : MonoBehaviour
    {
        /// <summary>
        /// The row is n slots plus n - 1 gaps wide. For example, 5 slots give 5 × 44 + 4 × 10 =
        /// 260.
        /// </summary>
        private const float Slot = 44f, Gap = 10f;

        private Weatherman fx;
        private Player player;

        private RectTransform bar;                      // the visible panel (scaled)
        private RectTransform zone;                     // invisible full-width hover zone
        private readonly List<RectTransform> slots = new List<RectTransform>();
        private readonly List<Image> slotBg = new List<Image>();
        private readonly List<Image> cdFill = new List<Image>();
        private readonly List<Text> cdText = new List<Text>();
        private CanvasGroup group;
        private Image handle;
        private GameObject tip;
        private Text tipTitle, tipBody, prompt;

        private int selected = -1;
        private bool holdUntilRelease;
        private float shown;

        // Per-enemy highlight rings.
        private readonly Dictionary<int, SpriteRenderer> rings =
            new Dictionary<int, SpriteRenderer>();

        internal static WeatherHud Make(Weatherman fx, Player p)
        {
            var go = new GameObject("Zen_WeatherHud");
            // Survives scene loads. The HUD ends only when Update finds fx or player gone.
            DontDestroyOnLoad(go);
            var h = go.AddComponent<WeatherHud>();
            h.fx = fx;
            h.player = p;
            h.Build();
            return h;
        }

        private static Sprite white;
        private static Font font;

        /// <summary>
        /// Lazily builds one 4x4 white sprite and caches it in a static, so every HUD instance
        /// shares it.
        /// </summary>
        private static Sprite White()
        {
            if (white != null)
            {
                return white;
            }
            Texture2D t = new Texture2D(4, 4);
            Color[] px = new Color[16];
            for (int i = 0; i < 16; i++)
            {
                px[i] = Color.white;
            }
            t.SetPixels(px);
            t.Apply();
            white = Sprite.Create(t, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f), 100f);
            return white;
        }

        private static RectTransform Rect(Transform parent, string name, Vector2 size, Vector2 pos)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            RectTransform r = (RectTransform)go.transform;
            r.sizeDelta = size;
            r.anchoredPosition = pos;
            return r;
        }

        private static Image Img(Transform parent, string name, Sprite s, Color c, Vector2 size, Vector2 pos)
        {
            Image i = Rect(parent, name, size, pos).gameObject.AddComponent<Image>();
            i.sprite = s;
            i.color = c;
            // No image takes raycasts. Hover is found in Update with RectangleContainsScreenPoint,
            // not through UI events.
            i.raycastTarget = false;
            return i;
        }

        private static Text Txt(Transform parent, string name, int size, Vector2 box, Vector2 pos,
            TextAnchor anchor, FontStyle style = FontStyle.Normal)
        {
            RectTransform r = Rect(parent, name, box, pos);
            Text t = r.gameObject.AddComponent<Text>();
            t.font = font;
            t.fontSize = size;
            t.alignment = anchor;
            t.fontStyle = style;
            t.color = Color.white;
            t.raycastTarget = false;
            t.horizontalOverflow = HorizontalWrapMode.Wrap;
            t.verticalOverflow = VerticalWrapMode.Overflow;
            var sh = r.gameObject.AddComponent<Shadow>();
            sh.effectColor = new Color(0, 0, 0, 0.85f);
            sh.effectDistance = new Vector2(1.5f, -1.5f);
            return t;
        }

        /// <summary>
        /// font must be loaded before any Txt call, because Txt reads the static field.
        /// </summary>
        private void Build()
        {
            if (font == null)
            {
                font = Resources.GetBuiltinResource<Font>("Arial.ttf");
            }

            Canvas canvas = gameObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 50;
            CanvasScaler s = gameObject.AddComponent<CanvasScaler>();
            s.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            s.referenceResolution = new Vector2(1920f, 1080f);
            s.matchWidthOrHeight = 0.5f;

            int n = Weatherman.Names.Length;
            float rowWidth = n * Slot + (n - 1) * Gap;

            // The hover zone is the full width + headroom, so the hover tip
            // has a place to rise into (the bar itself is only as wide as the row).
            zone = Rect(transform, "Zone", new Vector2(rowWidth + 420f, 214f), Vector2.zero);
            // Anchored and pivoted at the bottom centre, so the zone rises 214 units from the
            // screen's bottom edge and reaches 210 units past the row on each side.
            zone.anchorMin = zone.anchorMax = new Vector2(0.5f, 0f);
            zone.pivot = new Vector2(0.5f, 0f);
            zone.anchoredPosition = Vector2.zero;

            // The little pill that shows while it is tucked away.
            handle = Img(transform, "Handle", White(), new Color(1f, 1f, 1f, 0.18f),
                new Vector2(rowWidth * 0.6f, 3f), Vector2.zero);
            handle.rectTransform.anchorMin = handle.rectTransform.anchorMax = new Vector2(0.5f, 0f);
            handle.rectTransform.anchoredPosition = new Vector2(0f, 8f);

            bar = Rect(transform, "Bar", new Vector2(rowWidth, Slot), Vector2.zero);
            bar.anchorMin = bar.anchorMax = new Vector2(0.5f, 0f);
            bar.pivot = new Vector2(0.5f, 0f);
            bar.anchoredPosition = new Vector2(0f, 18f);
            group = bar.gameObject.AddComponent<CanvasGroup>();
            // The bar starts invisible and never takes input; Update drives only its alpha and
            // scale.
            group.alpha = 0f;
            group.interactable = false;
            group.blocksRaycasts = false;

            for (int i = 0; i < n; i++)
            {
                // x is the centre of slot i. With rowWidth 260, slot 0 sits at -130 + 22 = -108
                // and slot 1 at -108 + 54 = -54.
                float x = -rowWidth / 2f + Slot / 2f + i * (Slot + Gap);
                Image bg = Img(bar, "Slot" + i, ZenSprites.Circle, new Color(0, 0, 0, 0.35f),
                    new Vector2(Slot, Slot), new Vector2(x, 0f));
                bg.rectTransform.anchorMin = bg.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
                slots.Add(bg.rectTransform);
                slotBg.Add(bg);

                Img(bg.transform, "Icon", ZenSprites.Load(Weatherman.Icons[i], 1f), Color.white,
                    new Vector2(38f, 38f), Vector2.zero);

                Image fill = Img(bg.transform, "Cooldown", ZenSprites.Circle, new Color(0, 0, 0, 0.65f),
                    new Vector2(Slot, Slot), Vector2.zero);
                // A radial overlay counting down from the top; Update sets its fillAmount from the
                // cooldown.
                fill.type = Image.Type.Filled;
                fill.fillMethod = Image.FillMethod.Radial360;
                fill.fillOrigin = (int)Image.Origin360.Top;
                fill.fillClockwise = false;
                cdFill.Add(fill);

                cdText.Add(Txt(bg.transform, "Secs", 22, new Vector2(Slot, Slot), Vector2.zero,
                    TextAnchor.MiddleCenter, FontStyle.Bold));
            }

            // Hover detail card above the bar.
            tip = Rect(bar, "Tip", new Vector2(300f, 78f), Vector2.zero).gameObject;
            // The tip is parented to the bar, so it fades and scales with it, and Update moves it
            // over the hovered slot.
            Image tipBg = tip.AddComponent<Image>();
            tipBg.sprite = White();
            tipBg.color = new Color(0.05f, 0.06f, 0.12f, 0.92f);
            tipBg.raycastTarget = false;
            tipTitle = Txt(tip.transform, "Title", 20, new Vector2(280f, 26f), new Vector2(0f, 20f),
                TextAnchor.MiddleLeft, FontStyle.Bold);
            tipBody = Txt(tip.transform, "Body", 15, new Vector2(280f, 44f), new Vector2(0f, -12f),
                TextAnchor.UpperLeft);
            tip.SetActive(false);

            // Guidance line above the bar while aiming.
            prompt = Txt(bar, "Prompt", 20, new Vector2(600f, 28f), new Vector2(0f, 64f),
                TextAnchor.MiddleCenter, FontStyle.Bold);
            prompt.text = "";
        }

        /// <summary>
        /// Clears the capture flag so the owner's weapon isn't left blocked after the HUD goes
        /// away.
        /// </summary>
        private void OnDestroy()
        {
            ClearRings();
            Weatherman.CapturingMouse = false;
        }

        // True while the level-up cards are showing.

        private static bool Picking()
        {
            // If the card-choice query throws, the code treats it as not picking.
            try
            {
                return CardChoice.instance != null && CardChoice.instance.IsPicking;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Drops any armed slot and releases mouse capture, so nothing stays armed across card
        /// picks or inactivity.
        /// </summary>
        private void Hide()
        {
            selected = -1;
            holdUntilRelease = false;
            shown = 0f;
            group.alpha = 0f;
            handle.enabled = false;
            tip.SetActive(false);
            prompt.text = "";
            ClearRings();
            Weatherman.CapturingMouse = false;
        }

        private void Update()
        {
            // Destroys the HUD when fx or player is gone.
            if (fx == null || player == null)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
            if (!ZenUtil.IsActive(player) || Picking())
            {
                Hide();
                return;
            }

            Vector2 m = Input.mousePosition;
            // A null camera is the right argument for a screen-space overlay canvas.
            bool inZone = RectTransformUtility.RectangleContainsScreenPoint(zone, m, null);

            // Eased show/hide.
            shown = Mathf.MoveTowards(shown, inZone || selected >= 0 ? 1f : 0f,
                Time.unscaledDeltaTime * 8f);
            // shown moves toward 1 while the mouse is in the zone or a slot is armed, at 8 units
            // per unscaled second, so a full fade takes 0.125 s even when time is slowed.
            group.alpha = shown;
            bar.localScale = Vector3.one * Mathf.Lerp(0.6f, 1f, shown);
            handle.enabled = shown < 0.5f;
            // Slots can be hovered only when shown is above 0.6, and the handle is visible only
            // below 0.5, so a half-faded bar takes no clicks.
            bool open = shown > 0.6f;

            float cd = fx.CooldownLeft;
            bool ready = cd <= 0f;
            int hovered = -1;

            for (int i = 0; i < slots.Count; i++)
            {
                if (open && RectTransformUtility.RectangleContainsScreenPoint(slots[i], m, null))
                {
                    hovered = i;
                }
                // Every slot shows the one shared cooldown. With 4.2 s left, the fill is 0.42 and
                // the text reads 5 by ceiling. Anything over 10 s shows a full fill.
                cdFill[i].fillAmount = ready ? 0f : Mathf.Clamp01(cd / 10f);
                cdText[i].text = ready ? "" : Mathf.CeilToInt(cd).ToString();

                Color tint = Weatherman.Tints[i];
                // Colour and scale follow the same order: armed slot, then hovered slot, then
                // idle.
                slotBg[i].color = i == selected
                    ? new Color(tint.r, tint.g, tint.b, 0.7f)
                    : i == hovered ? new Color(1f, 1f, 1f, 0.35f) : new Color(0, 0, 0, 0.35f);
                slots[i].localScale = Vector3.one * (i == selected ? 1.25f : i == hovered ? 1.15f : 1f);
            }

            // Detail card for the hovered storm.
            if (hovered >= 0)
            {
                tip.SetActive(true);
                tipTitle.text = Weatherman.Names[hovered];
                tipTitle.color = Weatherman.Tints[hovered];
                tipBody.text = Weatherman.Info[hovered];
                // The tip takes the hovered slot's x and sits 88 units up inside the bar.
                float hx = slots[hovered].anchoredPosition.x;
                ((RectTransform)tip.transform).anchoredPosition = new Vector2(hx, 88f);
            }
            else
            {
                tip.SetActive(false);
            }

            // Hovering shows a storm's info; LEFT-click a slot to arm it.
            // Clicking an armed slot again (or Esc) cancels.
            bool click = Input.GetMouseButtonDown(0);
            if (hovered >= 0 && click)
            {
                if (ready)
                {
                    // A ready click toggles arming, so clicking the armed slot disarms it. A click
                    // on a slot always sets holdUntilRelease, even on cooldown, so that click
                    // never reaches the weapon.
                    selected = selected == hovered ? -1 : hovered;
                }
                holdUntilRelease = true;
            }
            else if (selected >= 0 && Input.GetKeyDown(KeyCode.Escape))
            {
                selected = -1;
            }
            // Arming is dropped whenever the cooldown is running, including right after a cast.
            if (!ready)
            {
                selected = -1;
            }

            // Enemy under the cursor, in world space. Rings mark the enemies while
            // a storm is armed so the thrower sees the target.
            Player aimed = null;
            if (selected >= 0)
            {
                Vector2 world = MouseWorld();
                float best = float.MaxValue;
                // Searches enemies within 200 units of the cursor's world point and keeps the
                // closest one within 1.4 × its hit radius. With a radius of 1, the cursor must be
                // within 1.4 units.
                foreach (Player e in ZenUtil.Enemies(player, world, 200f, false))
                {
                    float dist = Vector2.Distance(world, (Vector2)e.transform.position);
                    if (dist <= ZenUtil.HitRadius(e) * 1.4f && dist < best)
                    {
                        best = dist;
                        aimed = e;
                    }
                }
                DrawRings(aimed);
                prompt.text = "Click an enemy for " + Weatherman.Names[selected] + "   (Esc to cancel)";
                prompt.color = Weatherman.Tints[selected];

                // Cast on the next left-click that lands on an enemy (the click that
                // armed the slot does not do this, the bar is still hovered then).
                if (click && hovered < 0 && aimed != null)
                {
                    // hovered < 0 keeps the click that arms or disarms a slot from also casting.
                    // The cast's Kind is the slot index.
                    fx.Cast((Weatherman.Kind)selected, aimed);
                    selected = -1;
                    // holdUntilRelease keeps capture on until the button is up, so the casting
                    // click can't start firing once selected is cleared.
                    holdUntilRelease = true;
                }
            }
            else
            {
                ClearRings();
                prompt.text = "";
            }

            // The hold ends on the first frame the left button is no longer down.
            if (holdUntilRelease && !Input.GetMouseButton(0))
            {
                holdUntilRelease = false;
            }
            // While this is true, the Attack prefix drops attacks from the owner's gun.
            Weatherman.CapturingMouse = hovered >= 0 || selected >= 0 || holdUntilRelease;
        }

        private static Vector2 MouseWorld()
        {
            if (MainCam.instance == null || MainCam.instance.cam == null)
            {
                // Without a main camera, the cursor maps to the world origin.
                return Vector2.zero;
            }
            Camera cam = MainCam.instance.cam;
            Vector3 mp = Input.mousePosition;
            // Sets z to the camera's distance from the z = 0 plane, so for a camera looking along
            // z the point lands on that plane.
            mp.z = Mathf.Abs(cam.transform.position.z);
            return cam.ScreenToWorldPoint(mp);
        }

        // Ring over every enemy while a storm is armed. The aimed target
        // pulses and glows in the storm's own colour so the thrower sees exactly
        // who they are about to hit before clicking.
        private void DrawRings(Player aimed)
        {
            // Rings are kept per playerID and reused. A new one is made when the ID is missing or
            // its ring was destroyed, and rings for IDs not seen this call are destroyed. The
            // search covers 500 units around the player, wider than the 200-unit aim search around
            // the cursor.
            HashSet<int> seen = new HashSet<int>();
            Color tint = Weatherman.Tints[selected];
            foreach (Player e in ZenUtil.Enemies(player, player.transform.position, 500f, false))
            {
                seen.Add(e.playerID);
                SpriteRenderer ring;
                if (!rings.TryGetValue(e.playerID, out ring) || ring == null)
                {
                    ring = ZenSprites.MakeSprite("Zen_WeatherTarget", ZenSprites.Load("Spr_ZenRing.png", 1f),
                        e.transform.position, tint, 30);
                    rings[e.playerID] = ring;
                }
                bool hot = e == aimed;
                // The idle size is 2.6 × hit radius. The aimed target pulses at 1.2 ± 0.06 times
                // that: a radius of 1 gives 2.6 idle and about 3.06 to 3.18 aimed.
                float size = ZenUtil.HitRadius(e) * 2.6f * (hot ? 1.2f + 0.06f * Mathf.Sin(Time.time * 12f) : 1f);
                ring.transform.position = e.transform.position;
                ring.transform.localScale = Vector3.one * size;
                ring.transform.Rotate(0f, 0f, (hot ? 240f : 60f) * Time.deltaTime);
                ring.color = new Color(tint.r, tint.g, tint.b, hot ? 1f : 0.55f);
            }
            // Stale keys are gathered first and removed after the loop, because changing a
            // Dictionary while enumerating it throws.
            List<int> dead = new List<int>();
            foreach (KeyValuePair<int, SpriteRenderer> kv in rings)
            {
                if (!seen.Contains(kv.Key))
                {
                    if (kv.Value != null)
                    {
                        UnityEngine.Object.Destroy(kv.Value.gameObject);
                    }
                    dead.Add(kv.Key);
                }
            }
            foreach (int k in dead)
            {
                rings.Remove(k);
            }
        }

        /// <summary>
        /// Destroys every ring still alive and empties the map, so a later DrawRings builds fresh
        /// ones.
        /// </summary>
        private void ClearRings()
        {
            foreach (SpriteRenderer r in rings.Values)
            {
                if (r != null)
                {
                    UnityEngine.Object.Destroy(r.gameObject);
                }
            }
            rings.Clear();
        }
    }
}
