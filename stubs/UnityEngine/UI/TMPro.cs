// Stand-in for TextMesh Pro (TMPro): text components keep the text, colour and font size the game sets
// (nothing is laid out or drawn). TMP_Dropdown keeps its options and value, shows the chosen option's text in
// its caption (also on Start) and raises onValueChanged; its pop-up list does not exist (the host sets `value`,
// as picking an item would).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_text = "";
        [SerializeField] float m_fontSize = 36f;

        public virtual string text { get => m_text; set => m_text = value; }

        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
    }

    public class TextMeshPro : TMP_Text { }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;

            public OptionData() { }
            public OptionData(string text) { m_Text = text; }

            public string text { get => m_Text; set => m_Text = value; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] TMP_Text m_CaptionText;
        [SerializeField] int m_Value;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public TMP_Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }

        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }

        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public int value { get => m_Value; set => SetValue(value, true); }

        protected override void Start()
        {
            base.Start();
            RefreshShownValue();
        }

        public void SetValueWithoutNotify(int input) => SetValue(input, false);

        void SetValue(int input, bool sendCallback)
        {
            if (input == m_Value || m_Options.Count == 0)
                return;
            m_Value = Mathf.Clamp(input, 0, m_Options.Count - 1);
            RefreshShownValue();
            if (sendCallback)
                m_OnValueChanged.Invoke(m_Value);
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            if (m_CaptionText != null)
                m_CaptionText.text = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value].text ?? "" : "";
        }
    }
}
