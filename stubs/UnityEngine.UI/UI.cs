// Stand-in for UnityEngine.UI: Graphic, Image, Selectable, Button, Slider and Navigation (values held, buttons invoke their listeners).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        [SerializeField] internal Color m_Color = Color.white;

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }
    }

    public class Image : Graphic
    {
        [SerializeField] internal Sprite m_Sprite;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }
    }

    [Serializable]
    public struct Navigation
    {
        public enum Mode
        {
            None = 0,
            Automatic = 3
        }

        public Mode mode { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        [SerializeField] internal bool m_Interactable = true;

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        public Navigation navigation { get; set; }

        public bool IsInteractable() => m_Interactable;

        public virtual void OnSelect(BaseEventData eventData)
        {
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] internal ButtonClickedEvent m_OnClick = new();

        public ButtonClickedEvent onClick
        {
            get => m_OnClick;
            set => m_OnClick = value;
        }

        /// <summary>A click by the player: invokes the listeners when the button can be pressed.</summary>
        public void Press()
        {
            if (isActiveAndEnabled && m_Interactable) m_OnClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] internal float m_Value;

        public SliderEvent onValueChanged { get; set; } = new();

        public float value
        {
            get => m_Value;
            set
            {
                if (m_Value == value) return;
                // The value is not clamped, unlike Unity's Slider, which keeps it between minValue
                // and maxValue.
                m_Value = value;
                onValueChanged.Invoke(value);
            }
        }

        public void SetValueWithoutNotify(float input) => m_Value = input;
    }
}

namespace UnityEngine.UI.Extensions
{
    /// <summary>Stand-in for UI Extensions' UILineRenderer: a line's two end points.</summary>
    public class UILineRenderer : Graphic
    {
        public Vector2[] m_points = new Vector2[2];
    }
}
