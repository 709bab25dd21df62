/*
 * Password prompt built on the two-button dialog, with a masked input field that is focused as
 * soon as it is created. Pressing Enter submits the text through SubmitPasswordAction and hides
 * the dialog. The green OK button submits without calling Hide in this class. Escape runs the
 * orange cancel button's click listeners.
 */
using Sydenor.UI.Dialog;
using PeldaRia.UI;
using System;
using Sydenor.UI.Factories;
using TMPro;

namespace Sydenor.UI.Dashboard.Event
{
    public class RacePasswordDialog : TwoButtonDialog
    {
        public Action<string> SubmitPasswordAction { get; set; }

        public UIInputField PasswordInput { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            Height = 145f;

            PasswordInput = InputFieldFactory.Create(transform);
            PasswordInput.Width = 306;
            // Password content type masks the typed characters.
            PasswordInput.ContentType = TMP_InputField.ContentType.Password;
            PasswordInput.OnEnterPressed.AddListener(_ =>
            {
                SubmitPasswordAction?.Invoke(PasswordInput.Text);
                Hide();
            });
            // This listener submits without calling Hide, unlike the Enter handler above.
            MainButton.OnClick.AddListener(() =>
            {
                SubmitPasswordAction?.Invoke(PasswordInput.Text);
            });
            // Focusing the field at creation lets the user type at once.
            PasswordInput.InputFieldComponent.Select();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            PasswordInput.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 29);
            MainButton.Layout(0.5f, 1f, 1, 1, 0, 0, 10, 10);
            RightButton.Layout(0.5f, 1f, 0, 1, 10, 0, 0, 10);
        }

        protected override UIButton CreateMainButton(UnityEngine.Transform parent)
        {
            return ButtonFactory.CreateGreen(parent, I18n.General.Get("okButton"));
        }

        protected override UIButton CreateRightButton(UnityEngine.Transform parent)
        {
            return ButtonFactory.CreateOrange(parent, I18n.General.Get("cancelButton"));
        }

        protected override string GetDialogTitle()
        {
            return I18n.Other.Get("racePasswordDialogTitle");
        }

        public override void OnEscape()
        {
            // Escape acts as a press of the cancel button and runs whatever listeners are attached
            // to it.
            RightButton.OnClick.Invoke();
        }
    }
}
