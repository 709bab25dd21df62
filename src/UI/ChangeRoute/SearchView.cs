namespace Sydenor.UI.ChangeRoute
{
    using System;
    using Sydenor.UI.Common;
    using Sydenor.UI.Factories;
    using UnityEngine;
    using UnityEngine.UI;
    using PeldaRia.UI;
    using Sydenor.UI.Common.Navigation;

    /// <summary>
    /// Large single-line text field with a 2-high underline, laid out to the view's size. Every
    /// edit goes out through ValueChanged, and Text returns the field's current content.
    /// </summary>
    public class SearchView : UIRect
    {
        const float Inset = 0;
        const float Space = 20;

        public UIInputField InputField { get; private set; }
        UIImage underline;

        public Action<string> ValueChanged;

        protected override void Initialize()
        {
            base.Initialize();

            InputField = InputFieldFactory.Create(transform, InputFieldSize.Large, TextAnchor.MiddleLeft);
            InputField.Label.Color = Colors.White;
            InputField.BackgroundColor = Colors.Clear;
            InputField.Label.FontSize = 54;
            // Every keystroke goes through OnValueChanged. The route screen binds ValueChanged to
            // the controller's search.
            InputField.OnValueChanged.AddListener(OnValueChanged);

            underline = UIRect.Create<UIImage>(transform, null);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            InputField.Width = Width - Inset;
            InputField.Height = Height;
            InputField.Layout(0, .5f, 0, .5f, 0, 0, 0, 0);

            underline.Width = Width;
            underline.Height = 2;
            underline.Layout(.5f, 1, .5f, 1, 0, 0, 0, 0);
        }

        public string Text => InputField.Text;

        /// <summary>
        /// Virtual, so subclasses can intercept edits. Nothing is sent when no handler is assigned.
        /// </summary>
        protected virtual void OnValueChanged(string text)
        {
            ValueChanged?.Invoke(text);
        }
    }
}
