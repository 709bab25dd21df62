// Stand-in for TMPro.TMP_InputField (TextMesh Pro): an editable text whose events fire when its text changes
// or when it is clicked, submitted or left.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// An editable text. Setting text calls onValueChanged and shows the text (masked for
    /// passwords) in textComponent, with the placeholder shown while it is empty; a click or
    /// ActivateInputField starts editing, a submit calls onSubmit and ends it, and ending it
    /// (DeactivateInputField, deselect) calls onEndEdit.
    /// </summary>
    public class TMP_InputField : Selectable, IPointerClickHandler, ISubmitHandler
    {
        /// <summary>What the field accepts and how it shows it.</summary>
        public enum ContentType
        {
            Standard,
            Autocorrected,
            IntegerNumber,
            DecimalNumber,
            Alphanumeric,
            Name,
            EmailAddress,
            Password,
            Pin,
            Custom
        }

        /// <summary>How Enter behaves.</summary>
        public enum LineType
        {
            SingleLine,
            MultiLineSubmit,
            MultiLineNewline
        }

        /// <summary>An event with the field's text.</summary>
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        /// <summary>An event with the field's text.</summary>
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        private string textValue = string.Empty;
        private TMP_Text textComponentValue;
        private Graphic placeholderValue;
        private ContentType contentTypeValue = ContentType.Standard;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();

        public string text
        {
            get => textValue;
            set => SetText(value);
        }

        /// <summary>The text that shows the field's content.</summary>
        public TMP_Text textComponent
        {
            get => textComponentValue;
            set
            {
                textComponentValue = value;
                UpdateLabel();
            }
        }

        /// <summary>Shown while the text is empty.</summary>
        public Graphic placeholder
        {
            get => placeholderValue;
            set
            {
                placeholderValue = value;
                UpdateLabel();
            }
        }

        public ContentType contentType
        {
            get => contentTypeValue;
            set
            {
                contentTypeValue = value;
                UpdateLabel();
            }
        }

        public LineType lineType { get; set; } = LineType.SingleLine;

        public bool readOnly { get; set; }

        public int caretPosition { get; set; }

        /// <summary>True while the field is being edited.</summary>
        public bool isFocused { get; private set; }

        /// <summary>Starts editing and selects the field.</summary>
        public void ActivateInputField()
        {
            if (isFocused || !IsActive() || !IsInteractable())
            {
                return;
            }

            isFocused = true;
            caretPosition = textValue.Length;
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }

        /// <summary>Ends editing and calls onEndEdit.</summary>
        public void DeactivateInputField()
        {
            if (!isFocused)
            {
                return;
            }

            isFocused = false;
            onEndEdit.Invoke(textValue);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            ActivateInputField();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }

            if (!isFocused)
            {
                ActivateInputField();
                return;
            }

            onSubmit.Invoke(textValue);
            DeactivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        private void SetText(string value)
        {
            var newText = value ?? string.Empty;
            if (newText == textValue)
            {
                return;
            }

            textValue = newText;
            caretPosition = Math.Min(caretPosition, textValue.Length);
            UpdateLabel();
            onValueChanged.Invoke(textValue);
        }

        private void UpdateLabel()
        {
            if (textComponentValue != null)
            {
                textComponentValue.text = contentTypeValue == ContentType.Password || contentTypeValue == ContentType.Pin
                    ? new string('*', textValue.Length)
                    : textValue;
            }

            if (placeholderValue != null)
            {
                placeholderValue.enabled = textValue.Length == 0;
            }
        }
    }
}
