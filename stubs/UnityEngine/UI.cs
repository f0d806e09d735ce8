// Stand-in for Unity's UI: Canvas, CanvasGroup (UnityEngine), UnityEngine.UI (Graphic, Image, Text, Toggle, Slider,
// Button, ScrollRect, Shadow, Outline, LayoutElement, CanvasScaler, GraphicRaycaster) and UnityEngine.EventSystems.
// Components store what is set; Toggle/Slider/Button events fire their listeners. Nothing is drawn or laid out.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public int sortingOrder, sortingLayerID;
        public bool overrideSorting;
        public float scaleFactor = 1f, planeDistance = 100f;
        public string sortingLayerName { get => SortingLayer.IDToName(sortingLayerID); set => sortingLayerID = SortingLayer.NameToID(value); }
        // the outermost Canvas above (or at) this one
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null) root = c;
                }
                return root;
            }
        }
        public bool isRootCanvas => rootCanvas == this;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true, blocksRaycasts = true, ignoreParentGroups;
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public abstract class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
    }

    public class BaseEventData
    {
        public bool used { get; private set; }
        public BaseEventData(EventSystem eventSystem) { }
        public void Use() => used = true;
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public Vector2 position, delta, pressPosition;
        public InputButton button;
        public int clickCount = 1;
        public GameObject pointerPress, pointerEnter;
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    // Delivers an event to the handlers on a GameObject (what the host uses to "click" UI).
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T>(T handler, BaseEventData eventData);
        public static EventFunction<IPointerClickHandler> pointerClickHandler => (h, d) => h.OnPointerClick((PointerEventData)d);

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy) return false;
            bool any = false;
            foreach (var c in target.GetComponents<Component>())
                if (c is T h && (!(c is Behaviour b) || b.enabled)) { functor(h, eventData); any = true; }
            return any;
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public Material material;
        public RectTransform rectTransform => transform as RectTransform ?? GetComponent<RectTransform>();
        public Canvas canvas => GetComponentInParent<Canvas>();
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable = true;
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum Origin360 { Bottom, Right, Top, Left }

        public Sprite sprite, overrideSprite;
        public Type type;
        public bool preserveAspect, fillClockwise = true, fillCenter = true;
        public FillMethod fillMethod = FillMethod.Radial360;
        public int fillOrigin;
        float _fill = 1f;
        public float fillAmount { get => _fill; set => _fill = Mathf.Clamp01(value); }
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public Font font;
        public int fontSize = 14;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
        public bool supportRichText = true, resizeTextForBestFit;
        public float lineSpacing = 1f;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
        /// <summary>
        /// Only the component's own flag counts here; Unity's Selectable also returns false when a
        /// parent CanvasGroup has interactable off.
        /// </summary>
        public bool IsInteractable() => interactable;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public void OnPointerClick(PointerEventData eventData)
        {
            // A null eventData counts as a left click in this stub; Unity's Button reads
            // eventData.button directly, so a null event throws there.
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            if (interactable && isActiveAndEnabled) onClick?.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        public Graphic graphic;
        bool _on = true;
        public bool isOn { get => _on; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);
        void Set(bool value, bool notify)
        {
            if (_on == value) return;
            _on = value;
            // The stub shows or hides the check graphic by enabling it; Unity's Toggle keeps it
            // enabled and fades its alpha with CrossFadeAlpha.
            if (graphic != null) graphic.enabled = value;
            if (notify) onValueChanged?.Invoke(value);
        }
        public void OnPointerClick(PointerEventData eventData)
        {
            // Any mouse button flips the toggle here, while Unity's Toggle ignores clicks that are
            // not the left button.
            if (interactable && isActiveAndEnabled) isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        float _min, _max = 1f, _value;
        bool _whole;
        public float minValue { get => _min; set { _min = value; Set(_value, false); } }
        public float maxValue { get => _max; set { _max = value; Set(_value, false); } }
        public bool wholeNumbers { get => _whole; set { _whole = value; Set(_value, false); } }
        public float value { get => _value; set => Set(value, true); }
        public float normalizedValue
        {
            get => Mathf.Approximately(_min, _max) ? 0f : Mathf.InverseLerp(_min, _max, _value);
            set => this.value = Mathf.Lerp(_min, _max, value);
        }
        public void SetValueWithoutNotify(float v) => Set(v, false);
        void Set(float v, bool notify)
        {
            v = _min <= _max ? Mathf.Clamp(v, _min, _max) : Mathf.Clamp(v, _max, _min);
            if (_whole) v = Mathf.Round(v);
            if (_value == v) return;
            _value = v;
            if (notify) onValueChanged?.Invoke(v);
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content, viewport;
        public bool horizontal = true, vertical = true;
        public float horizontalNormalizedPosition, verticalNormalizedPosition = 1f;
        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { horizontalNormalizedPosition = value.x; verticalNormalizedPosition = value.y; }
        }
    }

    public class Shadow : UIBehaviour
    {
        public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance = new Vector2(1f, -1f);
        public bool useGraphicAlpha = true;
    }
    public class Outline : Shadow { }

    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout;
        public float minWidth = -1f, minHeight = -1f, preferredWidth = -1f, preferredHeight = -1f, flexibleWidth = -1f, flexibleHeight = -1f;
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        public ScaleMode uiScaleMode;
        public ScreenMatchMode screenMatchMode;
        public Vector2 referenceResolution = new Vector2(800f, 600f);
        public float matchWidthOrHeight, scaleFactor = 1f, referencePixelsPerUnit = 100f;
    }

    public class GraphicRaycaster : UIBehaviour { }
}
