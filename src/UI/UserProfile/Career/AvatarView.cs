/*
 * Shows a rounded panel that hosts the shared rendered rider model, a centred customization button
 * near the bottom and a round full-screen button in the top-right corner. Initialize takes the
 * single shared model view and parents it here. OnEnable takes it back and re-lays it out, because
 * the same instance can be parented elsewhere in the meantime. OnDestroy releases it only if this
 * view still holds it. LayoutChildren fits the model into the space above the customization
 * button, less ModelViewInsets. Button clicks are forwarded to the public Action properties, and
 * an optional background image is created or destroyed on demand and kept behind everything else.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Avatar.Model;
using Sydenor.UI.Common.Models;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Sydenor.UI.UserProfile.Career
{
    public class AvatarView : UIView
    {
        public const float ReferenceWidth = 544f;
        public const float ReferenceHeight = 696f;
        /// <summary>
        /// Ratio of the reference size, 544 / 696 ≈ 0.78.
        /// </summary>
        public const float ReferenceAspectRatio = ReferenceWidth / ReferenceHeight;

        private const string FullScreenIconPath = "Images/Workouts/Icons/icon-fullscreen";
        private const string BackgroundImagePath = "Images/Backgrounds/screen-background-half_res";
        
        /// <summary>
        /// Not owned by this view: it is the shared RenderedRiderModelView instance, so any other
        /// view that reparents it takes it away from here.
        /// </summary>
        private Sydenor.UI.Common.Models.BaseModelView modelView;
        private UIRawImage backgroundImage;

        public UIButton AvatarCustomizationButton { get; private set; }
        public UIButton FullScreenButton { get; private set; }

        public Action AvatarCustomizationButtonClicked { get; set; }
        public Action FullScreenButtonClicked { get; set; }

        /// <summary>
        /// When true, the model stays above the customization button's top even while the button is
        /// inactive, so hiding the button does not make the model grow.
        /// </summary>
        public bool KeepCustomizationButtonOffset { get; set; } = true;
        /// <summary>
        /// Shrinks the model's area (leftRight, topBottom) and offsets its position (left, top)
        /// inside the panel.
        /// </summary>
        public Insets ModelViewInsets { get; set; } = Insets.zero;

        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(ReferenceWidth, ReferenceHeight);
            BackgroundColor = Colors.Workouts.Surface;
            SetCornerRadius(16f);

            // Every AvatarView takes this same instance, so the model appears in whichever view
            // most recently parented it.
            modelView = RenderedRiderModelView.SharedInstance;
            modelView.Parent = transform;
            modelView.Active = true;

            AvatarCustomizationButton = ButtonFactory.Workouts.CreateMalachite(transform, I18n.Other.Get("profileAvatarCustomization"), null, 
                ButtonSize.Plain, ButtonFactory.Workouts.ButtonStyle.Plain, PeldaRia.UI.IconPosition.Left);
            AvatarCustomizationButton.name = nameof(AvatarCustomizationButton);
            AvatarCustomizationButton.OnClick.AddListener(OnAvatarCustomizationButtonClicked);
            AvatarCustomizationButton.GetAnalytics().Init("Avatar_ShowGarage", "AvatarView_AppearanceSettings");
            
            FullScreenButton = ButtonFactory.CreateIconButton(transform, Resources.Load<Sprite>(FullScreenIconPath));
            FullScreenButton.name = nameof(FullScreenButton);
            FullScreenButton.OnClick.AddListener(OnFullScreenButtonClicked);
            FullScreenButton.Size = new Vector2(48, 48);
            FullScreenButton.SetCornerRadius(float.MaxValue);
            FullScreenButton.Hidden = true;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Takes the shared model back on re-enable, puts it first so it draws under the
            // buttons, and lays out again because another view may have resized it.
            if (modelView != null)
            {
                modelView.Parent = transform;
                modelView.Active = true;
                modelView.SetAsFirstSibling();
                LayoutChildren();
            }

            if (backgroundImage != null)
            {
                // Called after the model is moved, so the background ends up first, behind the
                // model.
                backgroundImage.SetAsFirstSibling();
            }
        }

        protected override void OnDestroy()
        {
            // Releases the model only if it is still parented here, so destroying this view does
            // not deactivate a model that another view has since taken.
            if (modelView != null && modelView.Parent == transform)
            {
                modelView.Parent = null;
                modelView.Active = false;
            }

            base.OnDestroy();
        }

        public async Task SetupModel(UserAvatarSetup setup, CancellationToken ct = default)
        {
            // Configures the shared model, so the change is visible in any view that currently
            // shows that instance.
            await modelView.Setup(setup, ct);
        }

        public async Task SetupModelPart(string category, string partId, Color color, CancellationToken ct = default)
        {
            await modelView.SetupPart(category, partId, color, ct);
        }

        public void SetModelPartColor(string category, Color color)
        {
            modelView.SetPartColor(category, color);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            AvatarCustomizationButton.CenterX = Width / 2;
            AvatarCustomizationButton.Bottom = Height - 40f;
            
            FullScreenButton.Right = Width - 24f;
            FullScreenButton.Top = 24f;
            
            // Example: Height 696, button Top 600 and topBottom 20 give a model height of 580. If
            // the button is inactive and KeepCustomizationButtonOffset is false, the height
            // becomes 676. Large insets are clamped to 0.
            var bottom = AvatarCustomizationButton.Active || KeepCustomizationButtonOffset ? AvatarCustomizationButton.Top : Height;
            bottom = Mathf.Max(0, bottom - ModelViewInsets.topBottom);
            var width = Mathf.Max(0, Width - ModelViewInsets.leftRight);

            // Only a RenderedRiderModelView can be resized; other model views keep their size but
            // still get the position below.
            if (modelView is RenderedRiderModelView renderedRiderModelView)
            {
                renderedRiderModelView.Resize(width, bottom);
            }

            modelView.Position = new Vector2(ModelViewInsets.left, ModelViewInsets.top);

            if (backgroundImage != null)
            {
                // The background always fills the whole panel from its top-left corner.
                backgroundImage.Size = Size;
                backgroundImage.Position = Vector2.zero;
            }
        }

        private void OnAvatarCustomizationButtonClicked()
        {
            AvatarCustomizationButtonClicked?.Invoke();
        }

        private void OnFullScreenButtonClicked()
        {
            FullScreenButtonClicked?.Invoke();
        }

        public void ShowAvatarCustomizationButton(bool show)
        {
            AvatarCustomizationButton.Active = show;
        }

        public void ShowFullScreenButton(bool show)
        {
            FullScreenButton.Active = show;
        }
        
        public void ShowFullScreenBackground(bool show)
        {
            if (show)
            {
                ShowFullScreenBackground();
            }
            else
            {
                HideFullScreenBackground();
            }
        }

        private void ShowFullScreenBackground()
        {
            // Calling this again while an image exists creates nothing, so at most one background
            // exists.
            if (backgroundImage != null) 
            {
                return;
            }
            
            backgroundImage = UIRect.Create<UIRawImage>(transform, nameof(backgroundImage));
            backgroundImage.Texture = Resources.Load<Texture>(BackgroundImagePath);
            backgroundImage.SetAsFirstSibling();
            // The new image has no size yet; the next layout pass makes it fill the panel.
            NeedsLayoutChildren = true;
        }
        
        private void HideFullScreenBackground()
        {
            // Unity's bool conversion is also false for a destroyed object, so a second hide
            // returns here.
            if (!backgroundImage)
            {
                return;
            }
            
            Destroy(backgroundImage.gameObject);
            // Cleared so the next show creates a fresh image and LayoutChildren stops sizing it.
            backgroundImage = null;
        }
    }
}
