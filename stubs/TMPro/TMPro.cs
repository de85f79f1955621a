// Stand-in for TextMeshPro: text components and the input field, holding their values and
// firing their events. Nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        Left,
        Center,
        Right,
        MidlineLeft
    }

    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2
    }

    public class TMP_Text : Graphic
    {
        public string text;
        public float fontSize = 36f;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }

        private string _text = "";

        public TMP_Text textComponent;
        public Graphic placeholder;
        public RectTransform textViewport;
        public OnChangeEvent onValueChanged { get; } = new OnChangeEvent();

        public bool isFocused { get; private set; }

        /// <summary>
        /// Shows the text in the text component and fires onValueChanged when it changes.
        /// </summary>
        public string text
        {
            get => _text;
            set
            {
                value = value ?? "";
                if (_text == value) return;
                _text = value;
                if (textComponent != null) textComponent.text = value;
                onValueChanged.Invoke(value);
            }
        }

        public void ActivateInputField() => isFocused = true;

        public void DeactivateInputField() => isFocused = false;
    }
}
