// Unity engine stand-in: UnityEngine.UI (Graphic, Text, Image, RawImage, Selectable, Button, InputField, Toggle, Dropdown, layout).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;

        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        protected string m_Text = "";

        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }

        public int fontSize { get; set; } = 14;

        /// <summary>
        /// Fixed at 1, whereas Unity derives it from the canvas scale factor.
        /// </summary>
        public float pixelsPerUnit => 1f;

        public TextGenerator cachedTextGenerator
        {
            get
            {
                // Builds a new generator on every read, whereas Unity returns one cached instance.
                var generator = new TextGenerator();
                generator.Populate(text, fontSize, rectTransform != null ? rectTransform.rect : new Rect(0, 0, 100, 100));
                return generator;
            }
        }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        public Graphic targetGraphic { get; set; }

        public Image image
        {
            get => (targetGraphic ?? GetComponent<Graphic>()) as Image;
            set => targetGraphic = value;
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public bool isOn { get; set; }
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }

        public enum InputType { Standard, AutoCorrect, Password }

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        string m_Text = "";
        ContentType m_ContentType;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        public Text textComponent { get; set; }

        public string text
        {
            get => m_Text;
            set
            {
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
                ForceLabelUpdate();
                onValueChanged.Invoke(value);
            }
        }

        public ContentType contentType
        {
            get => m_ContentType;
            set
            {
                m_ContentType = value;
                if (value == ContentType.Password) inputType = InputType.Password;
                else if (value == ContentType.Standard) inputType = InputType.Standard;
            }
        }

        public InputType inputType { get; set; }

        /// <summary>Shows the text in the label, masked while the input type is Password.</summary>
        public void ForceLabelUpdate()
        {
            if (textComponent != null)
                textComponent.text = inputType == InputType.Password ? new string('*', m_Text.Length) : m_Text;
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData(string text) => this.text = text;

            public string text { get; set; }
        }

        List<OptionData> m_Options = new List<OptionData>();
        int m_Value;

        public Text captionText { get; set; }

        public List<OptionData> options
        {
            get => m_Options;
            set
            {
                m_Options = value;
                RefreshShownValue();
            }
        }

        public int value
        {
            get => m_Value;
            set
            {
                // Clamps the index and refreshes the caption but raises no change event, whereas
                // Unity invokes onValueChanged.
                var v = m_Options.Count == 0 ? 0 : Math.Max(0, Math.Min(value, m_Options.Count - 1));
                if (v == m_Value) return;
                m_Value = v;
                RefreshShownValue();
            }
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        /// <summary>
        /// Does nothing, whereas Unity closes the open option list.
        /// </summary>
        public void Hide()
        {
        }

        public void RefreshShownValue()
        {
            if (captionText != null)
                captionText.text = m_Value < m_Options.Count ? m_Options[m_Value].text ?? "" : "";
        }
    }

    public class LayoutElement : UIBehaviour
    {
        public virtual float minHeight { get; set; } = -1;
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Empty, so no layout is computed, whereas Unity recalculates the sizes and positions
        /// under the root at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
