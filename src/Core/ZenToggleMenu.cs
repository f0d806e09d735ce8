using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using TMPro;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.Utils;
using UnboundLib.Utils.UI;
using UnityEngine;
using UnityEngine.UI;
using EvtaLix.Cards;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Core
{
    /// <summary>
    /// Sub-categories inside the Zen category of the toggle-cards menu:
    /// Standard, Spells and Summons buttons that expand under Zen's button,
    /// each filtering Zen's scroll view to its group and carrying a toggle
    /// that switches the whole group on or off.
    /// </summary>
    public class ZenToggleMenu : MonoBehaviour
    {
        private const string Category = "Zen";

        // Order the sub-buttons appear in, under Zen's button.
        private static readonly string[] GroupOrder = { "Standard", "Spells", "Summons" };

        /// <summary>
        /// Card key to group name, for Zen's cards only.
        /// </summary>
        private static readonly Dictionary<string, string> groupOf = new Dictionary<string, string>();
        /// <summary>
        /// Group name to its card keys. A group is present only if it has at least one card, which
        /// is how empty groups get no button.
        /// </summary>
        private static readonly Dictionary<string, List<string>> members = new Dictionary<string, List<string>>();
        private static readonly Dictionary<string, Toggle> groupToggles = new Dictionary<string, Toggle>();
        private static readonly List<GameObject> subButtons = new List<GameObject>();
        private static readonly FieldInfo currentCategoryField =
            AccessTools.Field(typeof(ToggleCardsMenuHandler), "currentCategory");
        private static readonly FieldInfo scrollViewsField =
            AccessTools.Field(typeof(ToggleCardsMenuHandler), "scrollViews");
        // Instance method, invoked on the handler.
        private static readonly MethodInfo activeOnSearch =
            AccessTools.Method(typeof(ToggleCardsMenuHandler), "ActiveOnSearch");

        private static ZenToggleMenu runner;
        private static ToggleCardsMenuHandler handler;

        // Vertical gradient for Zen's header label: light at the top, blue at the bottom.
        private static readonly Color LogoTop = new Color(0.91f, 0.93f, 1f, 1f);
        private static readonly Color LogoBottom = new Color(0.36f, 0.44f, 0.94f, 1f);

        // Flat pale blue for the sub-button labels.
        private static readonly Color SubText = new Color(0.8f, 0.85f, 1f, 1f);

        // Dark backing drawn behind each sub-button's label.
        private static readonly Color LogoBackground = new Color(3f / 255f, 6f / 255f, 16f / 255f, 0.9f);

        // Non-null only while a sub-category is open: the name of the group shown.
        internal static string filter;
        private static Toggle zenToggle;
        private static TextMeshProUGUI zenLabel;
        /// <summary>
        /// True while SetToggleQuietly runs, so the group toggle listeners ignore changes made in
        /// code.
        /// </summary>
        private static bool syncing;
        private float tick;

        /// <summary>
        /// Kicks off the build. Called from the handler's Start postfix; the
        /// coroutine waits until the handler is actually up before touching it.
        /// </summary>
        internal static void Begin(ToggleCardsMenuHandler h)
        {
            handler = h;
            // Only one runner ever exists, but Build runs again on every handler Start; Setup
            // tears down the previous sub-buttons first.
            if (runner == null)
            {
                var host = new GameObject("Zen_ToggleMenu");
                UnityEngine.Object.DontDestroyOnLoad(host);
                runner = host.AddComponent<ZenToggleMenu>();
            }
            runner.StartCoroutine(runner.Build());
        }

        /// <summary>
        /// Whether a card passes the open sub-category's filter. Used by the
        /// ActiveOnSearch postfix, on top of the handler's own search.
        /// </summary>
        internal static bool Shows(ToggleCardsMenuHandler h, string cardName)
        {
            if (filter == null || h == null) return true;
            // The filter applies only while Zen is the current category; every other category is
            // left untouched.
            if (CurrentCategory(h) != Category) return true;
            // Cards not sorted into a group pass.
            return !groupOf.TryGetValue(cardName, out string group) || group == filter;
        }

        private static string CurrentCategory(ToggleCardsMenuHandler h)
        {
            return currentCategoryField?.GetValue(h) as string;
        }

        private static Transform ZenScroll()
        {
            // scrollViews is read as a static field.
            if (!(scrollViewsField?.GetValue(null) is Dictionary<string, Transform> dict)) return null;
            return dict.TryGetValue(Category, out Transform t) ? t : null;
        }

        private IEnumerator Build()
        {
            // Poll rather than assume a timing. ~20s is generous for any modpack; if
            // Zen never arrives the untouched flat grid is a sane fallback.
            Transform content = null;
            Transform zenBtn = null;
            // At most 80 polls of 0.25s. Realtime waits keep polling even while the time scale is
            // 0.
            for (float t = 0f; t < 20f; t += 0.25f)
            {
                yield return new WaitForSecondsRealtime(0.25f);
                if (ToggleCardsMenuHandler.cardMenuCanvas == null) continue;
                content = ToggleCardsMenuHandler.cardMenuCanvas.transform
                    .Find("CardMenu/Top/Categories/ButtonsScroll/Viewport/Content");
                zenBtn = content != null ? content.Find(Category) : null;
                if (zenBtn != null && ZenScroll() != null && ToggleCardsMenuHandler.cardObjs.Count > 0) break;
                // Cleared so a partial find on the last poll does not count as success.
                zenBtn = null;
            }
            if (zenBtn == null) yield break;

            // Let RWF's own Start finish populating cardObjs.
            yield return null;

            try { Setup(content, zenBtn); }
            catch (Exception e)
            {
                // Non-fatal: sub-categories are a convenience, not plumbing.
                Debug.LogWarning($"[EvtaLix] Toggle menu sub-categories skipped: {e.Message}");
                Teardown();
            }
        }

        private static void Setup(Transform content, Transform zenBtn)
        {
            // Clears sub-buttons from any earlier build, so rebuilding never duplicates them.
            Teardown();
            SortCards();
            // With fewer than two groups the category stays flat.
            if (members.Count < 2) return;   // nothing worth splitting

            zenToggle = zenBtn.GetComponentInChildren<Toggle>(true);
            zenLabel = zenBtn.GetComponentInChildren<TextMeshProUGUI>(true);

            int at = zenBtn.GetSiblingIndex();
            foreach (string name in GroupOrder)
            {
                if (!members.ContainsKey(name)) continue;
                // The listeners below capture this local.
                string group = name;

                // Clone Zen's own button.
                var go = UnityEngine.Object.Instantiate(zenBtn.gameObject, content);
                go.name = "ZenSub_" + group;
                // Each clone goes right after the previous one, keeping GroupOrder directly under
                // Zen's button.
                go.transform.SetSiblingIndex(++at);

                var label = go.GetComponentInChildren<TextMeshProUGUI>(true);
                if (label != null) StyleSub(label, go.transform, group);
                // Dark backing panel inset into the sub-button (see AddPanel); never fatal.
                try { AddPanel(go.transform, "Zen_SubBackground", null, LogoBackground); }
                catch { }

                var button = go.GetComponent<Button>();
                if (button != null)
                {
                    // A fresh event, so the clone carries none of the click listeners it was
                    // cloned with.
                    button.onClick = new Button.ButtonClickedEvent();
                    button.onClick.AddListener(() => ShowGroup(group));
                }

                var toggle = go.GetComponentInChildren<Toggle>(true);
                if (toggle != null)
                {
                    // Only user presses: SetToggleQuietly in Refresh
                    // bypasses this listener.
                    toggle.onValueChanged = new Toggle.ToggleEvent();
                    toggle.onValueChanged.AddListener(on => { if (!syncing) SetGroup(group, on); });
                    groupToggles[group] = toggle;
                }

                // Sub-buttons start hidden; Expand shows them.
                go.SetActive(false);
                subButtons.Add(go);
            }

            // Every other category button clears the filter and collapses the subs;
            // Zen's own button clears the filter and expands them.
            for (int i = 0; i < content.childCount; i++)
            {
                Transform t = content.GetChild(i);
                // Sub-buttons are skipped so they do not collapse themselves.
                if (t == null || subButtons.Contains(t.gameObject)) continue;
                var button = t.GetComponent<Button>();
                if (button == null) continue;
                // These are added alongside the handler's own listeners, which still run.
                if (t == zenBtn) button.onClick.AddListener(() => { filter = null; Expand(true); });
                else button.onClick.AddListener(() => { filter = null; Expand(false); });
            }

            StyleZen(zenBtn);
            Expand(false);
            RefreshToggles();
        }

        private static void Teardown()
        {
            foreach (var x in subButtons) if (x != null) UnityEngine.Object.Destroy(x);
            subButtons.Clear();
            groupToggles.Clear();
            filter = null;
        }

        // ---- grouping ---------------------------------------------------------

        private static void SortCards()
        {
            groupOf.Clear();
            members.Clear();
            // SpellList.Names lists the spell cards; the Sorting Hat and Elder Wand
            // cards count as spells too.
            var spellNames = new HashSet<string>(SpellList.Names);
            foreach (var kv in CardManager.cards)
            {
                var card = kv.Value;
                // Only cards in Zen's category are grouped; the rest stay out of groupOf.
                if (card == null || card.category != Category || card.cardInfo == null) continue;
                string group = "Standard";
                string type = CardType(card.cardInfo);
                // The spell test comes first, so a card that is both a spell and a pet counts as a
                // spell.
                if (spellNames.Contains(card.cardInfo.cardName)
                    || type == "SortingHatCard" || type == "ElderWandCard") group = "Spells";
                else if (type == "SummonsCard" || IsPet(card.cardInfo)) group = "Summons";

                groupOf[kv.Key] = group;
                if (!members.TryGetValue(group, out List<string> list)) members[group] = list = new List<string>();
                list.Add(kv.Key);
            }
        }

        private static string CardType(CardInfo info)
        {
            var custom = info.GetComponent<CustomCard>();
            return custom != null ? custom.GetType().Name : "";
        }

        private static bool IsPet(CardInfo info)
        {
            var custom = info.GetComponent<CustomCard>();
            // Walks the whole base chain, since a pet card may derive from PetCard<> through other
            // classes.
            for (var t = custom != null ? custom.GetType() : null; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(PetCard<>)) return true;
            }
            return false;
        }

        // ---- expand / view ----------------------------------------------------

        private static void Expand(bool open)
        {
            foreach (var x in subButtons) if (x != null) x.SetActive(open);
            if (open) RefreshToggles();   // one pass per open, not per frame
        }

        private static void ShowGroup(string group)
        {
            if (handler == null) return;

            if (CurrentCategory(handler) != Category)
            {
                // Zen is not on screen: press its button so the handler selects it first.
                var btn = subButtons.Count > 0 ? subButtons[0].transform.parent.Find(Category) : null;
                var zen = btn != null ? btn.GetComponent<Button>() : null;
                if (zen != null) zen.onClick.Invoke();
                // If pressing Zen did not select it, stop rather than filter some other category.
                if (CurrentCategory(handler) != Category) return;
            }

            // Set before the visibility pass below, so that pass applies the group filter.
            filter = group;
            Expand(true);

            // RWF's own "Viewing:" line, repurposed to say exactly where you are.
            var viewing = ToggleCardsMenuHandler.cardMenuCanvas.transform.Find("CardMenu/Top/Viewing");
            var text = viewing != null ? viewing.GetComponentInChildren<TextMeshProUGUI>(true) : null;
            if (text != null) text.text = $"Viewing: Zen - {group}";

            var scroll = ZenScroll();
            if (scroll == null) return;
            var scrollRect = scroll.GetComponent<ScrollRect>();
            // (0, 1) scrolls to the top of the list.
            if (scrollRect != null) scrollRect.normalizedPosition = new Vector2(0f, 1f);

            Transform content = scroll.Find("Viewport/Content");
            if (content == null) return;

            // The same test the handler applies (ActiveOnSearch, with the group
            // filter patched in), so the set shown matches the set it refreshes.
            for (int i = 0; i < content.childCount; i++)
            {
                var child = content.GetChild(i);
                // ActiveOnSearch includes the handler's search plus the group filter; Shows alone
                // is the fallback only when that method was not found.
                bool shows = activeOnSearch != null
                    ? (bool)activeOnSearch.Invoke(handler, new object[] { child.name })
                    : Shows(handler, child.name);
                child.gameObject.SetActive(shows);
                // Only entries that are cards get a visuals refresh.
                if (shows && CardManager.cards.ContainsKey(child.name))
                    ToggleCardsMenuHandler.UpdateVisualsCardObj(child.gameObject);
            }
        }

        // ---- toggles ----------------------------------------------------------

        private static void SetGroup(string group, bool on)
        {
            if (!members.TryGetValue(group, out List<string> names)) return;

            if (GameManager.instance != null && GameManager.instance.isPlaying)
            {
                // No changes mid-game; resync the toggles instead.
                RefreshToggles();
                return;
            }

            // Turning a group on lights Zen's own header back up if it was off.
            var byInfo = ToggleCardsMenuHandler.cardObjs.Keys.Where(o => o != null).ToDictionary(o => o.name, o => o);

            foreach (string card in names)
            {
                if (!CardManager.cards.TryGetValue(card, out Card card0) || card0.cardInfo == null) continue;
                if (on) CardManager.EnableCard(card0.cardInfo, true);
                else CardManager.DisableCard(card0.cardInfo, true);
                if (byInfo.TryGetValue(card, out GameObject obj))
                    ToggleCardsMenuHandler.UpdateVisualsCardObj(obj);
            }

            // Only when Zen's own toggle is off: turn on the category flag, set the toggle without
            // notifying, and hide the scroll view's Darken overlay.
            if (on && zenToggle != null && !zenToggle.isOn)
            {
                SetCategoryFlag(true);
                SetToggleQuietly(zenToggle, true);
                var z = ZenScroll();
                var darken = z != null ? z.Find("Darken") : null;
                if (darken != null) darken.gameObject.SetActive(false);
            }
            RefreshToggles();
        }

        private static void RefreshToggles()
        {
            foreach (var kv in groupToggles)
            {
                if (kv.Value == null) continue;
                if (!members.TryGetValue(kv.Key, out List<string> names)) continue;
                // A group toggle shows on if any member is enabled and off only when all are
                // disabled.
                bool any = names.Any(k => CardManager.cards.TryGetValue(k, out Card c) && c.enabled);
                if (kv.Value.isOn != any) SetToggleQuietly(kv.Value, any);
                // Sub-toggles lock and unlock together with Zen's own toggle.
                if (zenToggle != null) kv.Value.interactable = zenToggle.interactable;
            }
        }

        // ---- themed art ---------------------------------------------------------

        private static void StyleZen(Transform zenBtn)
        {
            try
            {
                if (zenLabel != null)
                {
                    zenLabel.text = Category;
                    zenLabel.color = Color.white;   // gradient * white = gradient
                    zenLabel.enableVertexGradient = true;
                    zenLabel.colorGradient = new VertexGradient(LogoTop, LogoTop, LogoBottom, LogoBottom);
                }
            }
            catch { }
            try
            {
                Sprite logo = SmoothSprite("Ui_ZenButton.png");
                // Skipped if the strip is already there, so repeated styling does not stack
                // panels.
                if (logo == null || zenBtn.Find("Zen_LogoStrip") != null) return;
                AddPanel(zenBtn, "Zen_LogoStrip", logo, new Color(1f, 1f, 1f, 0.9f));
            }
            catch { }
        }

        // Adds an image panel stretched over a button and inset 3px on each side. It goes
        // first, behind the label, and ignoreLayout keeps it out of the button's layout group.
        private static void AddPanel(Transform button, string name, Sprite sprite, Color color)
        {
            // Does nothing if a panel of that name already exists.
            if (button.Find(name) != null) return;
            var go = new GameObject(name);
            go.transform.SetParent(button, false);
            // The first child draws first, so the panel sits behind the label.
            go.transform.SetAsFirstSibling();
            go.AddComponent<LayoutElement>().ignoreLayout = true;
            var img = go.AddComponent<Image>();
            if (sprite != null) img.sprite = sprite;
            // Clicks pass through the panel to the button.
            img.raycastTarget = false;
            img.preserveAspect = false;
            img.color = color;
            var rect = go.GetComponent<RectTransform>();
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = new Vector2(3f, 3f);
            rect.offsetMax = new Vector2(-3f, -3f);
        }

        /// <summary>
        /// Embedded PNG as a mipmapped, trilinear-filtered sprite, so smooth art
        /// does not shimmer at button size.
        /// </summary>
        private static Sprite SmoothSprite(string file)
        {
            byte[] bytes = ZenSprites.ReadResource(file);
            if (bytes == null) return null;
            // Mipmaps on, for the trilinear filtering below.
            var tex = new Texture2D(2, 2, TextureFormat.RGBA32, true);
            if (!tex.LoadImage(bytes)) return null;
            tex.filterMode = FilterMode.Trilinear;
            tex.anisoLevel = 4;
            tex.wrapMode = TextureWrapMode.Clamp;
            return Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
        }

        // Sub-button label: the group name in a flat colour.
        private static void StyleSub(TextMeshProUGUI label, Transform button, string group)
        {
            label.text = "- " + group;
            try
            {
                label.color = SubText;
                label.enableVertexGradient = false;
                label.alignment = TextAlignmentOptions.Left;
            }
            catch { }
        }

        // ---- small plumbing ----------------------------------------------------

        private static void SetToggleQuietly(Toggle t, bool on)
        {
            // Reset in finally, so a failure cannot leave the listeners muted.
            syncing = true;
            try
            {
                // Looked up at run time; when absent, the fallback sets isOn, which notifies
                // listeners, and syncing is what mutes them.
                var mi = typeof(Toggle).GetMethod("SetIsOnWithoutNotify",
                    BindingFlags.Instance | BindingFlags.Public);
                if (mi != null) mi.Invoke(t, new object[] { on });
                else if (t != zenToggle) t.isOn = on;   // can't silence its listener, so Zen's own toggle is left alone
            }
            catch { }
            finally { syncing = false; }
        }

        private static void SetCategoryFlag(bool on)
        {
            try
            {
                // Reached by reflection; the flag is an object whose Value property is set, also
                // by reflection.
                var dict = AccessTools.Field(typeof(CardManager), "categoryBools")?.GetValue(null)
                    as System.Collections.IDictionary;
                if (dict == null || !dict.Contains(Category)) return;
                object flag = dict[Category];
                flag.GetType().GetProperty("Value")?.SetValue(flag, on);
            }
            catch { }
        }

        private void Update()
        {
            // Nothing to refresh until Setup has built sub-buttons.
            if (subButtons.Count == 0) return;
            if (ToggleCardsMenuHandler.cardMenuCanvas == null
                || !ToggleCardsMenuHandler.cardMenuCanvas.activeInHierarchy) return;
            // Unscaled time, so refreshing goes on while the game's time scale is 0.
            tick -= Time.unscaledDeltaTime;
            if (tick > 0f) return;
            // At most one refresh every 0.3s while the menu is visible.
            tick = 0.3f;
            // Re-evaluate while open: enabled flags can change after Build.
            try { RefreshToggles(); } catch { }
        }
    }
}
