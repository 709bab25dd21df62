/*
 * Base pin behavior. Subclasses supply the pin size, icon size and icon inset; the base loads the
 * pin sprite and adds a tintable icon plus a hidden, half-scale count label. A pin shows either
 * one rider (SetIconContent: white icon on the rider's color) or a cluster count (SetTextContent:
 * black icon on a white pin with the number). textValue decides which layout LayoutChildren
 * applies, and each mode change sets NeedsLayoutChildren so the layout is rebuilt.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.AltitudeChart
{
    /// <summary>
    /// Abstract class for view, that represents rider pin, which could be main or GroupLeader or regular
    /// </summary>
    public abstract class RiderPinViewBase : UIImage
    {
        private const string RiderPinPath = @"Images/AltitudeChart/pin-rider";
        private const string RiderIconPath = @"Images/AltitudeChart/icon-rider";
        private const string GhostIconPath = @"Images/AltitudeChart/icon-ghost";
        private const string StravaKomIconPath = @"Images/Strava/icon-strava-avatar-kom";
        private const string StravaQomIconPath = @"Images/Strava/icon-strava-avatar-kom";
        private const string StravaPrIconPath = @"Images/Strava/icon-strava-avatar-pr";
        
        protected UIImage icon;
        protected UILabel text;
        /// <summary>
        /// 0 before first use, 1 for single-rider mode, above 1 for a cluster count.
        /// </summary>
        private int textValue;
        private IconType iconType;

        public enum IconType
        {
            Default = 0,
            Ghost = 1,
            StravaKom = 2,
            StravaQom = 3,
            StravaPr = 4
        }

        protected abstract Vector2 GetSize();
        protected abstract Vector2 GetIconSize();
        protected abstract int GetIconInset();

        /// <summary>
        /// Not read or written by this class itself.
        /// </summary>
        public int Index { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            Sprite = Resources.Load<Sprite>(RiderPinPath);
            // GetSize is virtual, so subclasses that override it get their own size before the
            // label copies it below.
            Size = GetSize();

            icon = UIRect.Create<UIImage>(transform);
            icon.Sprite = Resources.Load<Sprite>(RiderIconPath);
            icon.PreserveAspect = true;
            // Matches the sprite just loaded, so a later SetIcon(IconType.Default) returns without
            // reloading.
            iconType = IconType.Default;

            text = UIRect.Create<UILabel>(transform);
            text.Size = this.Size;
            text.Hidden = true;
            text.HorizontalOverflow = HorizontalWrapMode.Overflow;
            text.Color = Color.black;
            text.Font = Fonts.WorkSansBold;

            // The label is drawn at half scale and shifted right by a quarter of the pin width.
            this.text.transform.localScale = Vector3.one * 0.5f;
            this.text.Position = Vector2.right * Size.x * 0.25f;
        }

        public void SetTextContent(int ridersCount)
        {
            if (textValue != ridersCount)
            {
                // Switches to count visuals only when coming from single mode or the initial
                // state; later count changes just update the number.
                if (textValue <= 1)
                {
                    this.icon.Color = Color.black;
                    this.text.Hidden = false;

                    this.SetColor(Color.white);
                    this.NeedsLayoutChildren = true;
                }

                textValue = ridersCount;
                this.text.Text = textValue.ToString();
            }
        }

        public void SetIconContent(Color riderColor)
        {
            // Restores single-rider visuals once; the color is applied on every call.
            if (textValue != 1)
            {
                textValue = 1;
                this.icon.Color = Color.white;
                this.text.Hidden = true;
                this.NeedsLayoutChildren = true;
            }

            this.SetColor(riderColor);
        }

        public void SetIcon(IconType type)
        {
            // Skips reloading the sprite and re-layout when the type is unchanged.
            if (iconType == type)
            {
                return;
            }

            iconType = type;
            
            icon.Sprite = Resources.Load<Sprite>(type switch
            {
                IconType.Default => RiderIconPath,
                IconType.StravaKom => StravaKomIconPath,
                IconType.StravaQom => StravaKomIconPath,
                IconType.StravaPr => StravaPrIconPath,
                IconType.Ghost => GhostIconPath,
                _ => RiderIconPath,
            });
            
            NeedsLayoutChildren = true;
        }

        public virtual void SetColor(Color color)
        {
            this.Color = color;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Single mode keeps the full icon; count mode halves it and divides the inset by 3
            // with integer division. For RiderPinView, 18×18 with inset 6 becomes 9×9 with inset
            // 2.
            if (textValue <= 1)
            {
                this.icon.Size = this.GetIconSize();
                this.icon.TrimSize();
                this.icon.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, this.GetIconInset());
            }
            else
            {
                Vector2 iconSize = this.GetIconSize();
                this.icon.Size = iconSize * 0.5f;
                this.icon.TrimSize();
                this.icon.Layout(0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f, this.GetIconInset() / 3);
            }
        }
    }
}
