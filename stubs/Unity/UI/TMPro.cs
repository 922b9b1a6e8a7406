// Stand-in for TextMesh Pro: TMP_Text/TextMeshProUGUI (text and colour), TMP_InputField and TMP_Dropdown holding their state.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        /// <summary>
        /// A plain field in this stub: assigning it only stores the string, while TextMesh Pro's
        /// text property also marks the text for regeneration.
        /// </summary>
        public string text = "";

        public void SetText(string sourceText)
        {
            text = sourceText;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        public enum InputType { Standard, AutoCorrect, Password }

        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }

        // The label that shows the text (asterisks for a password).
        public TMP_Text textComponent;
        public InputType inputType = InputType.Standard;

        [SerializeField] private string m_Text = "";

        // Listeners added at run time are not copied by Instantiate, as in Unity.
        private OnChangeEvent m_OnValueChanged;
        private SubmitEvent m_OnSubmit;

        public OnChangeEvent onValueChanged => m_OnValueChanged ??= new OnChangeEvent();
        public SubmitEvent onSubmit => m_OnSubmit ??= new SubmitEvent();

        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (m_Text == value) return;
                m_Text = value;
                ForceLabelUpdate();
                onValueChanged.Invoke(m_Text);
            }
        }

        public bool isFocused => s_Selected == this && isActiveAndEnabled;

        public void ForceLabelUpdate()
        {
            if (textComponent == null) return;
            textComponent.text = inputType == InputType.Password ? new string('*', m_Text.Length) : m_Text;
        }

        // While focused, the field takes the text typed this frame (backspace deletes) and
        // sends its text to onSubmit on Enter.
        protected internal override void EngineUpdate()
        {
            if (!isFocused) return;
            string typed = Input.inputString;
            if (!string.IsNullOrEmpty(typed))
            {
                string t = m_Text;
                foreach (char c in typed)
                {
                    // Backspace always drops the last character and every other typed character
                    // except newlines is appended at the end; TextMesh Pro's input field edits at
                    // its caret position instead.
                    if (c == '\b') { if (t.Length > 0) t = t.Substring(0, t.Length - 1); }
                    else if (c != '\n' && c != '\r') t += c;
                }
                text = t;
            }
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
                onSubmit.Invoke(m_Text);
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [System.Serializable]
        public class OptionData
        {
            public string text;

            public OptionData() { }

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        public class DropdownEvent : UnityEvent<int> { }

        public List<OptionData> options = new List<OptionData>();

        // The label that shows the chosen option.
        public TMP_Text captionText;

        // With a placeholder, -1 (nothing chosen) is a valid value.
        public Graphic placeholder;

        [SerializeField] private int m_Value;

        private DropdownEvent m_OnValueChanged;

        public DropdownEvent onValueChanged => m_OnValueChanged ??= new DropdownEvent();

        public int value
        {
            get => m_Value;
            set
            {
                int min = placeholder != null ? -1 : 0;
                int v = value < min ? min : value;
                if (v > options.Count - 1) v = options.Count - 1;
                if (v == m_Value) return;
                m_Value = v;
                RefreshShownValue();
                onValueChanged.Invoke(m_Value);
            }
        }

        public void RefreshShownValue()
        {
            if (captionText == null) return;
            captionText.text = m_Value >= 0 && m_Value < options.Count ? options[m_Value].text : "";
        }
    }
}
