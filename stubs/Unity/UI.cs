// Stand-in for Unity's UI (UnityEngine.UI), its events (UnityEngine.Events) and the Input System
// keyboard: components that hold their state and buttons that keep and invoke their listeners. The
// host plays the pointer (isPointerInside) and the clicks. Not the real Unity UI.
namespace UnityEngine.Events
{
    public sealed class UnityAction
    {
        internal readonly System.Action callback;
        private UnityAction(System.Action callback) { this.callback = callback; }
        public static implicit operator UnityAction(System.Action callback) => new(callback);
    }

    public class UnityEvent
    {
        private List<UnityAction> listeners = new();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        /// <summary>Calls every listener in the order added, as a click does.</summary>
        public void Invoke() { foreach (var listener in listeners.ToList()) listener.callback(); }
        internal void CopyFrom(UnityEvent other) => listeners = new(other.listeners);
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : MonoBehaviour
    {
        private Color tint = Color.white;
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
        /// <summary>Fades the rendered tint, not color; nothing renders, so the target is taken at once.</summary>
        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
            => tint = useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, tint.a);
    }

    public sealed class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum Origin360 { Bottom, Right, Top, Left }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public FillMethod fillMethod { get; set; }
        public float fillAmount { get; set; } = 1;
        public bool fillClockwise { get; set; } = true;
        public int fillOrigin { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1;
        public float alphaHitTestMinimumThreshold { get; set; }
        // Sprite pixels per unit over the canvas's reference of 100.
        public float pixelsPerUnit => (sprite ? sprite.pixelsPerUnit : 100) / 100f;
    }

    public sealed class Text : Graphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
        public bool supportRichText { get; set; } = true;
    }

    public sealed class Mask : MonoBehaviour { public bool showMaskGraphic { get; set; } = true; }
    public sealed class RectMask2D : MonoBehaviour { }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float fadeDuration;
    }

    public class Selectable : MonoBehaviour
    {
        /// <summary>
        /// Starts with all-zero colors and no fade. Unity's Selectable starts with
        /// ColorBlock.defaultColorBlock instead.
        /// </summary>
        public ColorBlock colors { get; set; }
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
        /// <summary>Set by the host's pointer.</summary>
        public bool isPointerInside { get; set; }
        public bool IsInteractable() => interactable;
        internal override void Remap(Dictionary<Object, Object> copies)
        { if (targetGraphic is not null && copies.TryGetValue(targetGraphic, out var copy)) targetGraphic = (Graphic)copy; }
    }

    public sealed class Button : Selectable
    {
        public sealed class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; private set; } = new();
        /// <summary>
        /// A copy gets its own event holding every listener of the source, including ones added
        /// with AddListener. Unity's Instantiate carries over only persistent listeners.
        /// </summary>
        internal override void Copied() { base.Copied(); var shared = onClick; onClick = new(); onClick.CopyFrom(shared); }
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;

    public enum Key { }

    public sealed class Keyboard
    {
        private readonly Dictionary<Key, KeyControl> keys = new();
        /// <summary>The Input System's keyboard; none unless the host adds one.</summary>
        public static Keyboard current { get; set; }
        public KeyControl this[Key key] => keys.TryGetValue(key, out var control) ? control : keys[key] = new KeyControl();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl { public bool isPressed { get; set; } }
    public sealed class KeyControl : ButtonControl { }
}
