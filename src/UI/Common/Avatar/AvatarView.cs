/*
 * Circular avatar made of a bordered background view with an inner image inset by the border
 * width. The image comes either from a URL, with a placeholder texture while it is not yet loaded,
 * or from a bundled resource icon chosen by IconType. The border is this view's own background
 * colour, so BorderColor simply reads and writes BackgroundColor. When AllowsMouseOver is set,
 * pointer enter swaps the border to yellow and pointer exit restores the saved colour. The
 * iconType field records the current image source so SetResourceIcon can skip reloading an icon
 * that is already shown.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Avatar
{
    public class AvatarView : UIView, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler
    {
        private const string PlaceholderIconPath = "Images/avatarPlaceholder";
        private const string GhostIconPath = "Images/avatarGhost";
        private const string StravaKomIconPath = "Images/Strava/icon-strava-avatar-kom";
        private const string StravaQomIconPath = "Images/Strava/icon-strava-avatar-kom";
        private const string StravaPrIconPath = "Images/Strava/icon-strava-avatar-pr";
        private static readonly Color PlaceholderBorderColor = new Color(0.329f, 0.353f, 0.396f);
        private static readonly Color MouseOverBorderColor = Colors.Yellow;

        /// <summary>
        /// With these defaults the inner image is 92 - 2 * 4 = 84 units square.
        /// </summary>
        private const float DefaultAvatarSize = 92f;
        private const float DefaultBorderWidth = 4f;

        private UICachedRawImageView avatarImageView;

        private float borderWidth;
        /// <summary>
        /// Holds the border colour to restore on pointer exit; null means no hover is in progress.
        /// </summary>
        private Color? lastBackgroundColor = null;
        /// <summary>
        /// Starts as Url, the enum's zero value, so SetResourceIcon(IconType.Url) on a new view
        /// returns early and loads nothing.
        /// </summary>
        private IconType iconType;

        public enum IconType
        {
            Url = 0,
            Ghost = 1,
            StravaKom = 2,
            StravaQom = 3,
            StravaPr = 4
        }

        protected override void Initialize()
        {
            base.Initialize();

            this.Size = new Vector2(DefaultAvatarSize, DefaultAvatarSize);
            this.BorderWidth = DefaultBorderWidth;
            this.BorderColor = PlaceholderBorderColor;

            // Created in Initialize, so Url, SetResourceIcon and LayoutChildren all depend on
            // Initialize having run first.
            avatarImageView = UIRect.Create<UICachedRawImageView>(this.transform, "avatarImageView");
            avatarImageView.MaskChildren = true;
        }

        public string Url
        {
            get
            {
                return avatarImageView.Url;
            }

            set
            {
                // Marking the source as Url means a later SetResourceIcon call with any resource
                // type will not be skipped.
                iconType = IconType.Url;
                avatarImageView.Url = value;
                if (!avatarImageView.IsLoaded)
                {
                    // The placeholder is set only when the image view does not already report the
                    // URL as loaded.
                    avatarImageView.Texture = Resources.Load<Texture>(PlaceholderIconPath);
                }
            }
        }

        public float BorderWidth
        {
            get
            {
                return borderWidth;
            }

            set
            {
                borderWidth = value;
                // Flags a relayout because the inner image size is derived from the border width
                // in LayoutChildren.
                NeedsLayoutChildren = true;
            }
        }

        public Color BorderColor
        {
            get
            {
                return this.BackgroundColor;
            }

            set
            {
                this.BackgroundColor = value;
            }
        }

        public bool AllowsMouseOver { get;set;}

        public void SetResourceIcon(IconType type)
        {
            // Skips the texture load when the requested type is already shown; the Url setter
            // resets the type, so switching back from a URL always reloads.
            if (iconType == type)
            {
                return;
            }

            iconType = type;

            string resourcePath;

            switch (type)
            {
                case IconType.StravaKom:
                    resourcePath = StravaKomIconPath;
                    break;
                case IconType.StravaQom:
                    resourcePath = StravaQomIconPath;
                    break;
                case IconType.StravaPr:
                    resourcePath = StravaPrIconPath;
                    break;
                case IconType.Ghost:
                    resourcePath = GhostIconPath;
                    break;
                default:
                    // IconType.Url lands here, so requesting it as a resource icon shows the
                    // placeholder.
                    resourcePath = PlaceholderIconPath;
                    break;
            }

            avatarImageView.Texture = Resources.Load<Texture>(resourcePath);
            // The URL is cleared so the image view no longer refers to a remote image once a
            // resource icon is shown.
            avatarImageView.Url = null;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Example: a 92 by 92 view with a 4-unit border gives an 84 by 84 image centred at
            // (46, 46), leaving a 4-unit ring of background colour.
            avatarImageView.Width = this.Width - 2 * BorderWidth;
            avatarImageView.Height = this.Height - 2 * BorderWidth;
            avatarImageView.Center = Size / 2;
            avatarImageView.SetCornerRadius(float.MaxValue);
            // The same maximal radius is applied to the image and to the border background so
            // their rounded outlines match.
            this.SetCornerRadius(float.MaxValue);
        }

        void UnityEngine.EventSystems.IPointerEnterHandler.OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (AllowsMouseOver)
            {
                // The current colour is saved before the swap so exit can put back whatever border
                // colour was in use.
                lastBackgroundColor = this.BackgroundColor;
                this.BackgroundColor = MouseOverBorderColor;
            }
        }

        void UnityEngine.EventSystems.IPointerExitHandler.OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (AllowsMouseOver)
            {
                // The HasValue check covers an exit that arrives without a matching enter, leaving
                // the border unchanged.
                if (lastBackgroundColor.HasValue)
                {
                    this.BackgroundColor = lastBackgroundColor.Value;
                }
                lastBackgroundColor = null;
            }
        }
    }
}
