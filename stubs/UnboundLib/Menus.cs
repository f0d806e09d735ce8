// Stand-in for UnboundLib's menus: Unbound.RegisterMenu, MenuHandler items, the toggle-cards menu.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnboundLib.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnboundLib
{
    public class ModMenu
    {
        public string name;
        public UnityAction onOpen;
        public GameObject menu;
        public bool showInPauseMenu;
    }

    public class Unbound
    {
        public static readonly List<ModMenu> menus = new List<ModMenu>();

        // Builds the menu object (inactive) and its items through menuBuilder now.
        public static void RegisterMenu(string name, UnityAction buttonAction, Action<GameObject> guiAction, GameObject parent = null, bool showInPauseMenu = false)
        {
            // Only builds the inactive menu object and runs guiAction on it; it adds no button to
            // the mod options menu as the library does, so OpenMenu takes the place of pressing
            // that button.
            var menu = new GameObject(name, typeof(RectTransform));
            UnityEngine.Object.DontDestroyOnLoad(menu);
            if (parent != null) menu.transform.SetParent(parent.transform, false);
            menu.SetActive(false);
            menus.Add(new ModMenu { name = name, onOpen = buttonAction, menu = menu, showInPauseMenu = showInPauseMenu });
            guiAction?.Invoke(menu);
        }

        // What pressing the menu's button does: show it and run its button action.
        public static GameObject OpenMenu(string name)
        {
            var m = menus.FirstOrDefault(x => x.name == name);
            if (m == null) return null;
            m.menu.SetActive(true);
            m.onOpen?.Invoke();
            return m.menu;
        }
    }
}

namespace UnboundLib.Utils.UI
{
    public static class MenuHandler
    {
        private static GameObject Item(string text, GameObject parent, int fontSize, out Text label)
        {
            var go = new GameObject(text, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            var l = new GameObject("Text", typeof(RectTransform));
            l.transform.SetParent(go.transform, false);
            label = l.AddComponent<Text>();
            label.text = text;
            label.fontSize = fontSize;
            return go;
        }

        public static GameObject CreateText(string text, GameObject parent, out Text uGUI, int fontSize = 60, bool forceUpper = true, Color? color = null)
        {
            var go = Item(forceUpper ? text.ToUpper() : text, parent, fontSize, out uGUI);
            if (color.HasValue) uGUI.color = color.Value;
            return go;
        }

        public static GameObject CreateToggle(bool value, string text, GameObject parent, UnityAction<bool> onValueChangedAction = null, int fontSize = 60, bool forceUpper = true)
        {
            var go = Item(forceUpper ? text.ToUpper() : text, parent, fontSize, out _);
            var toggle = go.AddComponent<Toggle>();
            toggle.isOn = value;
            if (onValueChangedAction != null) toggle.onValueChanged.AddListener(onValueChangedAction);
            return go;
        }

        public static GameObject CreateSlider(string text, GameObject parent, int fontSize, float minValue, float maxValue, float defaultValue,
            UnityAction<float> onValueChangedAction, out Slider slider, bool wholeNumbers = false, Color? sliderColor = null)
        {
            var go = Item(text.ToUpper(), parent, fontSize, out _);
            slider = go.AddComponent<Slider>();
            slider.minValue = minValue;
            slider.maxValue = maxValue;
            slider.wholeNumbers = wholeNumbers;
            slider.value = defaultValue;
            if (onValueChangedAction != null) slider.onValueChanged.AddListener(onValueChangedAction);
            return go;
        }
    }

    // The "Toggle Cards" menu: one category button (with an on/off toggle) and one scroll view of card copies per category.
    public class ToggleCardsMenuHandler : MonoBehaviour
    {
        public static ToggleCardsMenuHandler instance;
        public static GameObject cardMenuCanvas;
        // Card copy in the menu -> whether its card is on.
        public static Dictionary<GameObject, bool> cardObjs = new Dictionary<GameObject, bool>();
        private static Dictionary<string, Transform> scrollViews = new Dictionary<string, Transform>();
        private string currentCategory;
        public string searchText = "";

        // Opens the menu as pressing "Toggle Cards" does: builds the canvas and handler once; Start fills it on the next frame.
        public static ToggleCardsMenuHandler Open()
        {
            if (cardMenuCanvas == null)
            {
                cardMenuCanvas = new GameObject("CardMenuCanvas", typeof(RectTransform));
                UnityEngine.Object.DontDestroyOnLoad(cardMenuCanvas);
                cardMenuCanvas.AddComponent<Canvas>();
                instance = cardMenuCanvas.AddComponent<ToggleCardsMenuHandler>();
            }
            cardMenuCanvas.SetActive(true);
            return instance;
        }

        public static void Close() { if (cardMenuCanvas != null) cardMenuCanvas.SetActive(false); }

        private static Transform Path(Transform root, string path)
        {
            foreach (string part in path.Split('/'))
            {
                var next = root.Find(part);
                if (next == null) { next = new GameObject(part, typeof(RectTransform)).transform; next.SetParent(root, false); }
                root = next;
            }
            return root;
        }

        private static TextMeshProUGUI Label(Transform parent, string text)
        {
            var go = new GameObject("Text", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var t = go.AddComponent<TextMeshProUGUI>();
            t.text = text;
            return t;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Start()
        {
            var root = cardMenuCanvas.transform;
            var buttons = Path(root, "CardMenu/Top/Categories/ButtonsScroll/Viewport/Content");
            Label(Path(root, "CardMenu/Top/Viewing"), "Viewing: ");
            var scrolls = Path(root, "CardMenu/CardScrolls");
            cardObjs.Clear();
            scrollViews.Clear();

            foreach (string category in CardManager.categories)
            {
                string cat = category;
                var view = Path(scrolls, cat);
                view.gameObject.AddComponent<ScrollRect>();
                var content = Path(view, "Viewport/Content");
                var darken = Path(view, "Darken");
                scrollViews[cat] = view;

                var button = Path(buttons, cat).gameObject;
                button.AddComponent<Button>().onClick.AddListener(() => ShowCategory(cat));
                Label(button.transform, cat);
                var toggleGo = Path(button.transform, "Toggle").gameObject;
                var toggle = toggleGo.AddComponent<Toggle>();
                bool on = !CardManager.TryGetCategoryFlag(cat, out var flag) || flag.Value;
                toggle.isOn = on;
                darken.gameObject.SetActive(!on);
                toggle.onValueChanged.AddListener(v => SetCategory(cat, v));

                foreach (var kv in CardManager.cards.Where(c => c.Value.category == cat))
                {
                    var obj = Instantiate(kv.Value.cardInfo.gameObject, content);
                    obj.name = kv.Key;
                    string key = kv.Key;
                    obj.AddComponent<Button>().onClick.AddListener(() => ToggleCard(key));
                    obj.SetActive(true);
                    cardObjs[obj] = kv.Value.enabled;
                    UpdateVisualsCardObj(obj);
                }
                view.gameObject.SetActive(false);
            }
            if (CardManager.categories.Count > 0) ShowCategory(CardManager.categories[0]);
        }

        // Shows one category's scroll view and the cards there that pass the search.
        public void ShowCategory(string category)
        {
            currentCategory = category;
            foreach (var kv in scrollViews) kv.Value.gameObject.SetActive(kv.Key == category);
            var viewing = cardMenuCanvas.transform.Find("CardMenu/Top/Viewing");
            var text = viewing != null ? viewing.GetComponentInChildren<TextMeshProUGUI>(true) : null;
            if (text != null) text.text = "Viewing: " + category;
            RefreshSearch();
        }

        public void RefreshSearch()
        {
            if (currentCategory == null || !scrollViews.TryGetValue(currentCategory, out var view)) return;
            var content = view.Find("Viewport/Content");
            for (int i = 0; i < content.childCount; i++)
            {
                var child = content.GetChild(i);
                child.gameObject.SetActive(ActiveOnSearch(child.name));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ActiveOnSearch(string cardName)
        {
            return string.IsNullOrEmpty(searchText) || cardName.ToUpperInvariant().Contains(searchText.ToUpperInvariant());
        }

        private void SetCategory(string category, bool on)
        {
            if (CardManager.TryGetCategoryFlag(category, out var flag)) flag.Value = on;
            foreach (var c in CardManager.cards.Values.Where(c => c.category == category))
                if (on) CardManager.EnableCard(c.cardInfo); else CardManager.DisableCard(c.cardInfo);
            if (scrollViews.TryGetValue(category, out var view)) view.Find("Darken").gameObject.SetActive(!on);
            foreach (var obj in cardObjs.Keys.ToList()) UpdateVisualsCardObj(obj);
        }

        private static void ToggleCard(string key)
        {
            if (!CardManager.cards.TryGetValue(key, out var card)) return;
            if (card.enabled) CardManager.DisableCard(card.cardInfo); else CardManager.EnableCard(card.cardInfo);
            foreach (var obj in cardObjs.Keys.Where(o => o != null && o.name == key).ToList()) UpdateVisualsCardObj(obj);
        }

        // Shows a card copy as on or off: its "Disabled" overlay.
        public static void UpdateVisualsCardObj(GameObject obj)
        {
            if (obj == null) return;
            bool on = CardManager.cards.TryGetValue(obj.name, out var card) && card.enabled;
            cardObjs[obj] = on;
            Path(obj.transform, "Disabled").gameObject.SetActive(!on);
        }
    }
}
