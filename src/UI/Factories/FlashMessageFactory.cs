/*
 * Builds flash messages and styles them. Every creator funnels into the generic Create, which sets
 * text, type, location and timeout. It then styles the background, label and hide button according
 * to the type. The specialised creators add a button action, an update offer or a help button on
 * top of that. Colors are picked from Type, so Type is always assigned before SetStyle runs.
 */
using System;
using PeldaRia.UI;
using PeldaRia.UI.FlashMessage;
using Sydenor.Backend.Updater;
using Sydenor.UI.Common;
using Sydenor.UI.RemoteAnalytics;
using Sydenor.UI.Subscription;
using Sydenor.UI.Update;
using UnityEngine;

namespace Sydenor.UI.Factories
{
    public static class FlashMessageFactory
    {
        public const float DefaultTimeout = 6f;
        /// <summary>
        /// Timeout the update notice passes in place of DefaultTimeout's 6.
        /// </summary>
        public const float InfiniteTimeout = 0f;

        public const FlashMessageLocation DefaultLocation = FlashMessageLocation.Bottom;

        public const float MinHeight = 33f;
        public const float MinButtonWidth = 100f;

        public static UIFlashMessage Create(string text, FlashMessageType type = FlashMessageType.Info, FlashMessageLocation location = FlashMessageLocation.Bottom, float timeout = DefaultTimeout)
        {
            return Create<UIFlashMessage>(text, type, location, timeout);
        }

        /// <summary>
        /// The message is created without a parent. A null text leaves the message's own text in
        /// place; the specialised creators rely on this by passing null.
        /// </summary>
        public static T Create<T>(string text, FlashMessageType type = FlashMessageType.Info, FlashMessageLocation location = FlashMessageLocation.Bottom, float timeout = DefaultTimeout) where T : UIFlashMessage
        {
            var flashMessage = UIRect.Create<T>();

            if (text != null)
                flashMessage.Text = text;

            flashMessage.Type = type;
            flashMessage.Location = location;
            flashMessage.Timeout = timeout;

            flashMessage.HideButton.AddComponent<MouseOverPointer>();

            // Must follow the Type assignment, because the background and button colors are chosen
            // from it.
            SetStyle(flashMessage);

            return flashMessage;
        }

        /// <summary>
        /// Reuses the hide button as the action button. It gets the caption and an added listener,
        /// and AddListener keeps any listeners already there, so a click runs buttonAction
        /// alongside them.
        /// </summary>
        public static UIFlashMessage CreateActionMessage(string text, string buttonText, Action buttonAction, FlashMessageLocation location = FlashMessageLocation.Bottom, float timeout = DefaultTimeout)
        {
            var flashMessage = Create(text, FlashMessageType.Info, location, timeout);
            flashMessage.HideButton.Text = buttonText;
            flashMessage.HideButton.OnClick.AddListener(() => buttonAction());

            return flashMessage;
        }

        public static UIFlashMessage CreateWarning(string text, FlashMessageLocation location = FlashMessageLocation.Bottom, float timeout = DefaultTimeout)
        {
            return Create(text, FlashMessageType.Warning, location, timeout);
        }

        /// <summary>
        /// Text defaults to null, so the message's own text is kept unless the caller gives one.
        /// </summary>
        public static UIFlashMessage CreateError(string text = null, FlashMessageLocation location = FlashMessageLocation.Bottom, float timeout = DefaultTimeout)
        {
            return Create(text, FlashMessageType.Error, location, timeout);
        }
        
        public static UpdaterFlashMessage CreateUpdateAvailableMessage(Action updateButtonAction, VersionUpdateInfo updateInfo)
        {
            var flashMessage = Create<UpdaterFlashMessage>(null, FlashMessageType.Info, FlashMessageLocation.Bottom, InfiniteTimeout);

            // When the update is not a CDN installation, the message is returned with its
            // ActionButton unstyled and no action or version set.
            if (updateInfo.CdnInstallation == false) return flashMessage;

            SetButtonStyle(flashMessage.ActionButton, flashMessage.Type);
            // The lambda captures updateButtonAction and invokes it only when clicked.
            flashMessage.Set(() => updateButtonAction(), updateInfo.LatestVersion);

            return flashMessage;
        }
        
        public static DeviceNotAllowedFlashMessage CreateDeviceNotAllowedWarning(Action helpButtonAction, 
                                                                                float timeout = DefaultTimeout)
        {
            var flashMessage = Create<DeviceNotAllowedFlashMessage>(null, FlashMessageType.Warning, FlashMessageLocation.Bottom, timeout);

            SetButtonStyle(flashMessage.HelpButton, flashMessage.Type);
            // A null help action is passed through as null rather than wrapped, because
            // constructing a UnityAction from a null delegate throws.
            flashMessage.Set(helpButtonAction != null ? new UnityEngine.Events.UnityAction(helpButtonAction) : null);
            
            if (flashMessage.HelpButton != null)
            {
                flashMessage.HelpButton.GetAnalytics().Init("DeviceNotAllowedFlashMessage_HelpButton", "DeviceNotAllowedFlashMessage_HelpButton");
            }

            return flashMessage;
        }

        public static void SetStyle(UIFlashMessage flashMessage)
        {
            flashMessage.BackgroundColor = GetBackgroundColor(flashMessage.Type);
            flashMessage.MinHeight = MinHeight;

            LabelFactory.SetStyle(flashMessage.MessageLabel, 16);
            
            SetButtonStyle(flashMessage.HideButton, flashMessage.Type);
        }

        /// <summary>
        /// Shared by the hide, action and help buttons. It sets height 24, the small button style,
        /// a color keyed on the message type and a minimum width of MinButtonWidth, and then sizes
        /// the button to its preferred width.
        /// </summary>
        public static void SetButtonStyle(UIButton button, FlashMessageType type)
        {
            button.Height = 24;
            ButtonFactory.SetStyle(button, ButtonSize.Small);
            button.BackgroundColor = GetButtonColor(type);
            button.MinWidth = MinButtonWidth;
            button.SetPreferredWidth();
        }

        /// <summary>
        /// Warning and Error share orange; Info and any other value get black.
        /// </summary>
        private static Color GetBackgroundColor(FlashMessageType type)
        {
            switch (type)
            {
                case FlashMessageType.Info: return Colors.Black;
                case FlashMessageType.Warning: return Colors.Orange;
                case FlashMessageType.Error: return Colors.Orange;
                default: return Colors.Black;
            }
        }

        /// <summary>
        /// Info gets Colors.White25 and Warning or Error get Colors.Black25. Any other value gets
        /// Colors.Black, which matches none of the three cases.
        /// </summary>
        private static Color GetButtonColor(FlashMessageType type)
        {
            switch (type)
            {
                case FlashMessageType.Info: return Colors.White25;
                case FlashMessageType.Warning: return Colors.Black25;
                case FlashMessageType.Error: return Colors.Black25;
                default: return Colors.Black;
            }
        }
    }
}
