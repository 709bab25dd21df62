/*
 * Builds a fixed 368×96 black card with a corner radius of 16 that shows a rider's avatar, a
 * localized title, the rider's short name and, in external races, a country flag. Initialize
 * creates and styles every child once. SetRider fills them from an IRouteRider and can be called
 * again to switch riders. LayoutChildren then places the name level with the avatar's lower edge
 * and the flag just right of the name.
 */
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Spectator
{
    public class SpectatorFollowedRiderInfoView : UIView
    {
        AvatarView avatar;

        UILabel titleLabel;
        UILabel nameLabel;

        CountryFlagImage flagImage;

        protected override void Initialize()
        {
            base.Initialize();

            SetCornerRadius(16);
            BackgroundColor = Colors.Black;
            Size = new Vector2(368, 96);

            avatar = UIRect.Create<AvatarView>(transform);
            avatar.BorderWidth = 4;
            avatar.Size = new Vector2(56, 56);

            titleLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBold);
            titleLabel.Color = Colors.White50;
            titleLabel.Text = I18n.Training.Get("spectatorFollowedRiderChangedTitle");
            titleLabel.Size = new Vector2(220, 21);

            nameLabel = LabelFactory.Create(transform, 36, Fonts.WorkSansBlack);
            nameLabel.Color = Colors.White;
            nameLabel.Size = new Vector2(220, 42);
            // Auto-sizing lets a long name shrink from 36 down to 19 points inside the 220×42
            // label. Truncate then clips any text that still does not fit the height instead of
            // letting it spill out.
            nameLabel.EnableAutoSizing = true;
            nameLabel.FontSizeMax = 36;
            nameLabel.FontSizeMin = 19;
            nameLabel.VerticalOverflow = VerticalWrapMode.Truncate;

            flagImage = UIRect.Create<CountryFlagImage>(transform);
            flagImage.Size = new Vector2(33, 22);
        }

        public void SetRider(IRouteRider rider, bool externalRace)
        {
            avatar.Url = rider.AvatarUrl;
            avatar.BackgroundColor = rider.UserColor;

            nameLabel.Text = rider.NameShort;

            // The flag is shown only for external races, but the country code is assigned in both
            // cases, so turning Active on later shows the current rider's flag.
            flagImage.Active = externalRace;
            flagImage.CountryCode = rider.CountryCode;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            avatar.Layout(0, 0.5f, 0, 0.5f, 10, 0, 0, 0);

            titleLabel.Layout(0.5f, 0, 0.5f, 0, 0, 10, 0, 0);
            nameLabel.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);

            // This runs after Layout so it overrides the vertical position Layout gave the name
            // and pins it to the avatar's bottom. The title keeps its top anchor.
            nameLabel.Bottom = avatar.Bottom;

            // The flag's position is derived from nameLabel's final frame, so these two lines must
            // stay after the name is placed. The flag is centred on the name and sits 10 units to
            // its right.
            flagImage.CenterY = nameLabel.CenterY;
            flagImage.Left = nameLabel.Right + 10;
        }
    }
}
