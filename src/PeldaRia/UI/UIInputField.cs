using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace PeldaRia.UI
{
    /// <summary>
    /// A text field: a TMP_InputField whose text is shown by Label, with Placeholder showing
    /// PlaceholderText while the text is empty and the field has no focus (with
    /// AlwaysShowPlaceholder, also while it has focus). Changing the text raises OnValueChanged; submitting raises OnEnterPressed
    /// with whether the field still has focus; gaining and losing focus raise OnSelected and
    /// OnDeselected. Label and Placeholder fill the field inside Insets.
    /// </summary>
    public class UIInputField : UIView, ISelectHandler, IDeselectHandler
    {
        private string text = string.Empty;
        private Insets insets;

        public TMP_InputField InputFieldComponent { get; private set; }

        public UILabel Label { get; private set; }

        public UILabel Placeholder { get; private set; }

        public UnityEvent<string> OnValueChanged { get; } = new UnityEvent<string>();

        public UnityEvent<bool> OnEnterPressed { get; } = new UnityEvent<bool>();

        public UnityEvent<UIInputField> OnSelected { get; } = new UnityEvent<UIInputField>();

        public UnityEvent<UIInputField> OnDeselected { get; } = new UnityEvent<UIInputField>();

        public string Text
        {
            get => text;
            set
            {
                var newText = value ?? string.Empty;
                if (newText == text)
                {
                    return;
                }

                text = newText;
                if (InputFieldComponent.text != text)
                {
                    InputFieldComponent.text = text;
                }

                // A password shows one mask character per typed character, as the engine's field does.
                Label.Text = ContentType == TMP_InputField.ContentType.Password ? new string('*', text.Length) : text;
                UpdatePlaceholder();
                OnValueChanged.Invoke(text);
            }
        }

        public string PlaceholderText
        {
            get => Placeholder.Text;
            set => Placeholder.Text = value;
        }

        /// <summary>
        /// Keeps the placeholder shown while the field is empty, also while it has focus.
        /// </summary>
        public bool AlwaysShowPlaceholder { get; set; }

        public bool IsFocused { get; private set; }

        public TMP_InputField.ContentType ContentType
        {
            get => InputFieldComponent.contentType;
            set => InputFieldComponent.contentType = value;
        }

        /// <summary>
        /// The on-screen keyboard asked for on touch devices.
        /// </summary>
        public TouchScreenKeyboardType KeyboardType { get; set; }

        public int CaretWidth { get; set; } = 1;

        /// <summary>
        /// Left inset of the text, leaving room for an icon in the field.
        /// </summary>
        public float LeftInset
        {
            get => insets.left;
            set => Insets = new Insets(value, insets.top, insets.right, insets.bottom);
        }

        public Insets Insets
        {
            get => insets;
            set
            {
                insets = value;
                NeedsLayoutChildren = true;
            }
        }

        /// <summary>
        /// Gives the field the focus.
        /// </summary>
        public void ActivateInputField()
        {
            InputFieldComponent.ActivateInputField();
            OnSelect(null);
        }

        /// <summary>
        /// Ends editing: OnEnterPressed is raised with whether the field keeps the focus.
        /// </summary>
        public void Submit()
        {
            OnEnterPressed.Invoke(IsFocused);
        }

        public void OnSelect(BaseEventData eventData)
        {
            IsFocused = true;
            UpdatePlaceholder();
            OnSelected.Invoke(this);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            IsFocused = false;
            UpdatePlaceholder();
            OnDeselected.Invoke(this);
        }

        protected override void Initialize()
        {
            base.Initialize();
            InputFieldComponent = GetComponent<TMP_InputField>() ?? gameObject.AddComponent<TMP_InputField>();
            InputFieldComponent.onValueChanged.AddListener(value => Text = value);
            InputFieldComponent.onSubmit.AddListener(_ => Submit());

            Placeholder = Create<UILabel>(transform, "Placeholder");
            Label = Create<UILabel>(transform, "Label");
            UpdatePlaceholder();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            var size = new Vector2(Mathf.Max(0, Width - insets.leftRight), Mathf.Max(0, Height - insets.topBottom));
            var position = new Vector2(insets.left, insets.top);
            Label.Size = size;
            Label.Position = position;
            Placeholder.Size = size;
            Placeholder.Position = position;
        }

        private void UpdatePlaceholder()
        {
            Placeholder.Active = text.Length == 0 && (AlwaysShowPlaceholder || !IsFocused);
        }
    }
}
