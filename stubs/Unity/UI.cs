// Stand-in for UnityEngine.UI, UnityEngine.Events and UnityEngine.EventSystems: UI components hold
// their values, and UnityEvent and Button.onClick call their listeners. Nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (UnityAction listener in listeners.ToArray())
            {
                listener();
            }
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> listener in listeners.ToArray())
            {
                listener(arg0);
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Selectable : Behaviour
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }

        /// <summary>
        /// Select does nothing in this stub, while in Unity it makes this object the EventSystem's
        /// current selection.
        /// </summary>
        public void Select()
        {
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        /// <summary>
        /// Setting isOn calls no listeners, because this stub has no onValueChanged. Unity's Toggle
        /// invokes onValueChanged when the value changes.
        /// </summary>
        public bool isOn { get; set; }
    }

    /// <summary>Setting a different text calls onValueChanged, as typing does.</summary>
    public class InputField : Selectable
    {
        private string value = "";

        public UnityEvent<string> onValueChanged { get; } = new UnityEvent<string>();

        public bool isFocused { get; private set; }

        public string text
        {
            get => value;
            set
            {
                string newValue = value ?? "";
                if (newValue == this.value)
                {
                    return;
                }
                this.value = newValue;
                onValueChanged.Invoke(newValue);
            }
        }

        public void ActivateInputField() => isFocused = true;

        public void DeactivateInputField() => isFocused = false;
    }

    public class ScrollRect : Behaviour
    {
        public RectTransform content { get; set; }
    }
}
