/*
 * Shared base for marketing dialogs filled from an IMarketingDialogViewModel. It draws a white
 * rounded panel with an optional image, title and message, up to two action buttons, and a round
 * close button centered on the corner point. SetData clears any earlier actions, adds the
 * secondary and then the primary button, fills the text, image and close-button analytics, and
 * sets the preferred size. The desktop and mobile subclasses supply the sizing and layout of the
 * content. Button clicks are reported through three callback properties that receive the dialog
 * itself, and escape is routed to the close button.
 */
using System;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using Sydenor.UI.RemoteAnalytics.Model;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using PeldaRia.UI.Events;
using UnityEngine;

namespace Sydenor.UI.Dialog.Marketing
{
    public abstract class MarketingDialogBase : UIDialog, IEscapeHandler
    {
        /// <summary>
        /// Each callback is invoked with this dialog; a callback left unset is skipped.
        /// </summary>
        public Action<MarketingDialogBase> CloseButton { get; set; }
        public Action<MarketingDialogBase> PrimaryButton { get; set; }
        public Action<MarketingDialogBase> SecondaryButton { get; set; }

        public IMarketingDialogViewModel ViewModel { get; private set; }

        private const string CloseButtonIconPath = "Images/Common/close-segmentation";
        private const string CloseButtonShadowPath = "Images/Common/buttonShadow";
        private const string LinkIconPath = "Images/Workouts/Icons/icon-launch";

        private const float DefaultSpacing = 32f;
        protected const float SmallSpacing = 20f;

        protected UICachedRawImageView imageView;
        protected UIImage buttonShadowImage;
        protected UIButton closeButton;
        
        /// <summary>
        /// These three flags drive the subclasses' sizing and layout. An empty string counts as no
        /// title or message, and the image counts only while it is not hidden.
        /// </summary>
        protected bool IsTitle => titleLabel != null && !string.IsNullOrEmpty(titleLabel.Text);
        protected bool IsMessage => messageLabel != null && !string.IsNullOrEmpty(messageLabel.Text);
        protected bool IsImage => imageView != null && !imageView.Hidden;

        /// <summary>
        /// Fixed to true. Escape reaches this dialog through IEscapeHandler.OnEscape, which clicks
        /// the close button.
        /// </summary>
        public bool BlockEscape => true;

        private static readonly Insets DefaultInsets = new Insets(DefaultSpacing);

        protected override void Initialize()
        {
            base.Initialize();

            Insets = DefaultInsets;
            Spacing = DefaultSpacing;
            BackgroundColor = Colors.White;
            SetCornerRadius(16);

            //image
            imageView = UIRect.Create<UICachedRawImageView>(transform, nameof(imageView));
            imageView.SetCornerRadius(8);
            imageView.MaskChildren = true;
            imageView.BackgroundColor = Colors.Gray;
            imageView.Height = 300;
            
            //closeButtonShadow
            buttonShadowImage =
                UIRect.Create<UIImage>(transform, nameof(buttonShadowImage));
            buttonShadowImage.Size = new Vector2(65, 65);
            buttonShadowImage.Sprite = Resources.Load<Sprite>(CloseButtonShadowPath);
            // The shadow behind the close button is drawn at 30% opacity.
            buttonShadowImage.Color = new Color(1, 1, 1, 0.3f);

            // closeButton
            closeButton = UIRect.Create<UIButton>(transform, nameof(closeButton));
            closeButton.BackgroundColor = Colors.White;
            closeButton.Size = Vector2.one * 40;
            // A radius of half the 40 width turns the button into a circle.
            closeButton.SetCornerRadius(closeButton.Width * 0.5f);
            closeButton.Icon = Resources.Load<Sprite>(CloseButtonIconPath);
            closeButton.OnClick.AddListener(() => { CloseButton?.Invoke(this); });
            closeButton.Image.Color = Colors.Black;
            closeButton.Image.Size = new Vector2(14, 14);
            closeButton.AddComponent<MouseOverPointer>();
        }

        public void SetData(IMarketingDialogViewModel model)
        {
            // A null model is ignored and leaves the previous content in place.
            if (model == null) return;
            // Clearing first lets SetData be called again on the same dialog without stacking
            // duplicate buttons.
            ClearActions();
            ViewModel = model;
            
            // The secondary button is added before the primary one, so its action comes first in
            // the action list.
            SetSecondaryButton(ViewModel.SecondaryButton);
            SetPrimaryButton(ViewModel.PrimaryButton);
            SetTitle(ViewModel.Title);
            SetMessage(ViewModel.Message);
            SetImage(ViewModel.ImageUrl);
            SetCloseButtonAnalytics(ViewModel.CloseButtonAnalyticsId);
            SetPreferredSize();
        }

        private void SetImage(Uri url)
        {
            if (url == null)
            {
                // Without a URL the image is hidden, so IsImage becomes false and the subclasses
                // drop it from sizing.
                imageView.Hidden = true;
                return;
            }
            imageView.Hidden = false;
            imageView.Url = url.ToString();

            // An image that is already loaded needs no callback. Otherwise the size is recomputed
            // once the load finishes, and the handler then clears itself so later loads do not run
            // it again.
            if (imageView.IsLoaded)
                return;

            imageView.Loaded = () =>
            {
                SetPreferredSize();
                imageView.Loaded = null;
            };
        }

        private void SetSecondaryButton(MarketingButtonViewModel marketingButtonModel)
        {
            // A null button model adds no action.
            if (marketingButtonModel == null) return;

            AddAction(CreateDialogActionForButton(marketingButtonModel, () => { SecondaryButton?.Invoke(this); }));
        }

        private void SetPrimaryButton(MarketingButtonViewModel marketingButtonModel)
        {
            if (marketingButtonModel == null) return;

            AddAction(CreateDialogActionForButton(marketingButtonModel, () => { PrimaryButton?.Invoke(this); }));
        }

        private void SetCloseButtonAnalytics(AnalyticsComponentButtonId analyticsId)
        {
            if (analyticsId == null) return;
            closeButton.GetAnalytics().Init(analyticsId);
        }

        private void ClearActions()
        {
            // The action and button lists are cleared together so they stay in step.
            actions.Clear();
            buttons.Clear();
        }

        protected override UILabel CreateTitleLabel()
        {
            var label = base.CreateTitleLabel();
            label.Font = Fonts.WorkSansBold;
            label.Color = Colors.Black;
            label.FontSize = DefaultSpacing;
            label.Alignment = TextAnchor.MiddleLeft;

            return label;
        }

        protected override UILabel CreateMessageLabel()
        {
            var label = base.CreateMessageLabel();
            label.Font = Fonts.Workouts.Roboto400;
            label.Color = Colors.Workouts.Black72;
            label.FontSize = 16f;
            label.Alignment = TextAnchor.MiddleLeft;
            label.TextComponent.lineSpacing = 1.5f;

            return label;
        }

        protected override UIButton CreateButton(DialogAction action)
        {
            var button = base.CreateButton(action);
            SetButtonStyle(button, action.Style);

            // Only actions built with an analytics id get button analytics attached.
            if (action is DialogActionWithAnalytics actionWithAnalytics)
            {
                button.GetAnalytics().Init(actionWithAnalytics.AnalyticsButtonId);
            }
            return button;
        }

        protected override void LayoutChildren()
        {
            // The close button and its shadow are both centered on the point (Width, 0), the
            // corner where the panel's right edge meets y = 0.
            var center = new Vector2(Width, 0);

            buttonShadowImage.Center = center;
            closeButton.Center = center;
        }

        private static DialogAction CreateDialogActionForButton(MarketingButtonViewModel buttonViewModel,
            Action action)
        {
            // Without an analytics id a plain DialogAction is built. Otherwise a
            // DialogActionWithAnalytics is built, which CreateButton recognizes and tags.
            if (buttonViewModel.AnalyticsId == null)
            {
                return new DialogAction(
                    buttonViewModel.Title,
                    buttonViewModel.ActionStyle,
                    action);
            }

            return new DialogActionWithAnalytics(
                buttonViewModel.Title,
                buttonViewModel.ActionStyle,
                buttonViewModel.AnalyticsId,
                action);
        }

        private static void SetButtonStyle(UIButton button, DialogActionStyle actionStyle)
        {
            ButtonFactory.Workouts.SetStyle(button, ButtonFactory.Workouts.ButtonStyle.Plain, ButtonSize.Small,
                IconPosition.Left);

            // The Destructive style is drawn as a transparent text button with a launch icon on
            // the right. Every other style gets a filled Jonquil background.
            if (actionStyle == DialogActionStyle.Destructive)
            {
                button.Label.Color = Colors.Workouts.Black;
                button.BackgroundColor = Colors.Clear;
                button.LeftInset = button.RightInset = 0;

                button.Icon = Resources.Load<Sprite>(LinkIconPath);
                button.IconPosition = IconPosition.Right;
                button.Image.Size = new Vector2(18f, 18f);
                button.Image.Color = Colors.Black;
                button.Space = 3f;
            }
            else
            {
                button.Label.Color = Colors.Workouts.Black;
                button.BackgroundColor = Colors.Workouts.Jonquil;
                
            }
            // The width is set after the label, insets and icon are configured, so it reflects the
            // final style.
            button.SetPreferredWidth();
        }

        /// <summary>
        /// Empty by default; a subclass can override it to register its buttons with navigation.
        /// </summary>
        public virtual void SetNavigation(Common.Navigation.UINavigation navigation)
        {
        }

        void IEscapeHandler.OnEscape()
        {
            // Invoking OnClick runs the same listeners as a click, so escape also fires the
            // CloseButton callback.
            closeButton.OnClick.Invoke();
        }
    }
}
