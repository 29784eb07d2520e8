// Stand-in for Unity's UI and events (UnityEngine.UI, UnityEngine.Events): not Unity itself, only the
// members the app's scripts call. The components keep their state (texts, values, options, colours,
// listeners) and raise their events as Unity's do; nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal abstract UnityEventBase Copy();
    }

    public class UnityEvent : UnityEventBase
    {
        List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke() { foreach (var l in listeners.ToList()) l(); }
        internal override UnityEventBase Copy() { var c = (UnityEvent)MemberwiseClone(); c.listeners = listeners.ToList(); return c; }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke(T0 arg0) { foreach (var l in listeners.ToList()) l(arg0); }
        internal override UnityEventBase Copy() { var c = (UnityEvent<T0>)MemberwiseClone(); c.listeners = listeners.ToList(); return c; }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public Material material;
        public bool raycastTarget = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Text : Graphic
    {
        public string text = "";
        public Font font;
        public int fontSize = 14;
        public TextAnchor alignment;
        public FontStyle fontStyle;
    }

    public class Image : Graphic { }

    public class Selectable : MonoBehaviour { }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool on;
        public bool isOn
        {
            get => on;
            set { if (on == value) return; on = value; onValueChanged.Invoke(value); }
        }
    }

    public class Slider : Selectable
    {
        float current;
        public float minValue = 0f, maxValue = 1f;
        public float value
        {
            get => current;
            // There is no onValueChanged here, so sliding notifies no listener; Unity's Slider
            // raises onValueChanged when the clamped value changes.
            set => current = value < minValue ? minValue : value > maxValue ? maxValue : value;
        }
    }

    public class InputField : Selectable
    {
        string current = "";
        public Text textComponent;
        public Graphic placeholder;
        public string text
        {
            get => current;
            // Only stores the text and copies it to textComponent; Unity's InputField also raises
            // onValueChanged.
            set { current = value ?? ""; if (textComponent != null) textComponent.text = current; }
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }
        public class DropdownEvent : UnityEvent<int> { }

        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();
        int current;
        public int value
        {
            get => current;
            set
            {
                int v = options.Count == 0 ? 0 : System.Math.Max(0, System.Math.Min(value, options.Count - 1));
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
        /// <summary>
        /// Empty, since there is no caption here, while Unity's RefreshShownValue copies the
        /// selected option into the caption.
        /// </summary>
        public void RefreshShownValue() { }
    }

    public class ScrollRect : MonoBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public RectTransform content;
        public bool vertical, horizontal;
        public MovementType movementType;
    }

    public class RectMask2D : MonoBehaviour { }
    public class GraphicRaycaster : MonoBehaviour { }

    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution;
    }

    public class VerticalLayoutGroup : MonoBehaviour
    {
        public TextAnchor childAlignment;
        public float spacing;
        public RectOffset padding;
        public bool childForceExpandWidth, childForceExpandHeight, childControlWidth, childControlHeight;
    }

    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode verticalFit;
    }

    public class LayoutElement : MonoBehaviour
    {
        public float preferredWidth, preferredHeight, minHeight;
    }
}
