// Stand-in for TextMesh Pro: texts, input fields and dropdowns hold their values; dropdowns raise onValueChanged.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        [SerializeField] internal string m_text = "";
        [SerializeField] internal float m_fontSize = 36;

        public virtual string text
        {
            get => m_text;
            set => m_text = value;
        }

        public float fontSize
        {
            get => m_fontSize;
            set => m_fontSize = value;
        }

        public void SetText(string sourceText) => text = sourceText;

        public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
        }

        /// <summary>A rough size of the text as drawn: half the font size per character, one line per line break.</summary>
        public Vector2 GetRenderedValues(bool onlyVisibleCharacters)
        {
            var lines = (m_text ?? "").Split('\n');
            var longest = 0;
            foreach (var line in lines) longest = Math.Max(longest, line.Length);
            return new Vector2(longest * m_fontSize * 0.5f, lines.Length * m_fontSize);
        }

        public Vector2 GetRenderedValues() => GetRenderedValues(true);
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        [SerializeField] internal string m_Text = "";

        public string text
        {
            get => m_Text;
            // Setting text raises no event here; TMP_InputField raises onValueChanged.
            set => m_Text = value;
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        public class OptionData
        {
            public OptionData(string text) => this.text = text;

            public string text { get; set; }
        }

        [SerializeField] internal int m_Value;

        public DropdownEvent onValueChanged { get; set; } = new();

        public int value
        {
            get => m_Value;
            set
            {
                if (m_Value == value) return;
                // No clamping happens here; TMP_Dropdown clamps value to its option indices.
                m_Value = value;
                onValueChanged.Invoke(value);
            }
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
        }

        public virtual void OnCancel(BaseEventData eventData)
        {
        }
    }
}
