/*
 * Provides the shared base for login and sign-up screens: a background, the small logo, a dialog
 * layer and the required-update flow. Awake resolves AppVersionManager from IoC. Start shows the
 * update dialog when an update is required and moves the dialog layer to the last sibling.
 * DoLoginWith runs one login action at a time behind the waiting screen. It checks the update flag
 * first and uses loginInProgress to drop overlapping requests. Subclasses must create
 * WaitingScreen before a login can start, because the show and hide helpers use it directly.
 */
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Updater;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.ToggleBar;
using PeldaRia.UI.Util;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Login.SignUp
{
    public class BaseSignUpScreen : BaseScreen
    {
        protected const float InputHeight = 44;
        protected const int Spacing = 16;
        protected const int SpacingWithErrorMessage = 24;
        protected const int Padding = 20;

        private const string SydenorLogoPath = "Images/sydenorLogoSmall";

        /// <summary>
        /// True from the moment DoLoginWith starts an action until that action finishes on a screen
        /// that still exists.
        /// </summary>
        private bool loginInProgress;
        private AppVersionManager updater;

        /// <summary>
        /// It is left to subclasses to create, and ShowWaitingScreen and HideWaitingScreen use it
        /// without a null check.
        /// </summary>
        protected UIWaitingIndicatorView WaitingScreen;

        protected UIRawImage SydenorLogoImage;
        protected DialogsView dialogsView;

        protected override void Awake()
        {
            base.Awake();
            updater = IoC.Get<AppVersionManager>();
        }

        protected override void Start()
        {
            base.Start();

            if (updater.IsRequiredUpdate)
            {
                ShowUpdateRequired();
            }

            // In Unity UI the last sibling draws on top, so the dialog layer covers children that
            // subclasses add after base.Initialize.
            dialogsView.SetAsLastSibling();
        }

        protected override void Initialize()
        {
            base.Initialize();
            CreateBackgroundImage();

            // sydenor logo
            SydenorLogoImage = UIRect.Create<UIRawImage>(transform);
            SydenorLogoImage.Texture = Resources.Load<Texture2D>(SydenorLogoPath);
            SydenorLogoImage.Size = new Vector2(140, 20);

            dialogsView = UIRect.Create<DialogsView>(transform);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The logo is centered horizontally. Its offset is Padding + 12, that is 32.
            SydenorLogoImage.Layout(0.5f, 0, 0.5f, 0, 0, Padding + 12, 0, 0);

            // The dialog layer fills the whole screen, so a modal dialog covers everything beneath
            // it.
            dialogsView.Size = Size;
            dialogsView.Center = Size / 2;
        }

        public void ShowWaitingScreen()
        {
            WaitingScreen.Show();
        }

        public void HideWaitingScreen()
        {
            WaitingScreen.Hide();
        }

        protected static UIButton CreateContinueButton(Transform parent)
        {
            var button = ButtonFactory.CreateGreen(parent, I18n.General.Get("continueButton"));
            button.name = "continueButton";
            return button;
        }

        protected virtual void ShowUpdateRequired()
        {
            // Start and DoLoginWith can both call this, and the guard keeps a second update dialog
            // from stacking on the first.
            if (dialogsView.IsDialogDisplayed<UpdateRequiredDialog>())
            {
                return;
            }

            var dialog = dialogsView.ShowDialog<UpdateRequiredDialog>();

            // With a CDN installation the update runs through the parent UIController's in-app
            // update screen. Otherwise the update URL from UpdateInfo is opened.
            dialog.MainButtonClickAction = () =>
            {
                if (updater.UpdateInfo.CdnInstallation)
                {
                    // app should be updated through CDN link
                    GetComponentInParent<UIController>().ShowUpdateScreen();
                }
                else
                {
                    UIUtils.OpenUrl(updater.UpdateInfo.Url);
                }
            };
        }

        /// <summary>
        /// A height of 32 with a corner radius of 16 gives a pill shape. The listener only runs on
        /// a value change, so it sets no label colours at first.
        /// </summary>
        protected static void SetToggleBarStyle(UIToggleBar toggleBar)
        {
            toggleBar.Height = 32;
            toggleBar.SetCornerRadius(toggleBar.Height / 2);

            // On each change the item at index s gets a white label and every other text item a
            // black one. Items that are not text items are skipped.
            toggleBar.OnValueChanged.AddListener(s =>
            {
                for (var i = 0; i < toggleBar.ItemCount; i++)
                {
                    var item = toggleBar.GetItem(i) as UIToggleBarTextItem;
                    if (item == null)
                    {
                        continue;
                    }

                    item.Label.Color = (i == s ? Colors.White : Colors.Black);
                }
            });

            for (var i = 0; i < toggleBar.ItemCount; i++)
            {
                var item = toggleBar.GetItem(i);
                item.Background.BackgroundColor = Colors.Black25;
                item.Foreground.BackgroundColor = Colors.Blue;

                if (item is UIToggleBarTextItem textItem)
                {
                    textItem.Label.FontSize = 14;
                }
            }
        }

        /// <summary>
        /// The error is cleared only when the field is both focused and showing an error, and then
        /// a relayout is requested so positions follow the new state.
        /// </summary>
        protected void RemoveErrorIfFocused(UIErrorHighlightedInputField input)
        {
            if (input.IsFocused && input.HasError)
            {
                input.SetError(false);
                NeedsLayoutChildren = true;
            }
        }

        /// <summary>
        /// Runs a login action only when no update is required and no other login is in progress.
        /// Concurrent requests are dropped, not queued.
        /// </summary>
        protected async Task DoLoginWith(System.Func<Task> loginAction)
        {
            // The update check comes before the in-progress check, so a required update always
            // shows its dialog, even during a running login.
            if (updater.IsRequiredUpdate)
            {
                ShowUpdateRequired();
                return;
            }

            if (loginInProgress)
                return;

            loginInProgress = true;

            ShowWaitingScreen();

            // The finally block hides the waiting screen and resets the flag even when the action
            // throws. The exception still reaches the awaiting caller.
            try
            {
                await loginAction.Invoke();
            }
            finally
            {
                // If the screen was destroyed while awaiting, the UI is not touched and the flag
                // stays set on the dead instance.
                if (!IsDestroyed())
                {
                    HideWaitingScreen();
                    loginInProgress = false;
                }
            }
        }
    }
}
