/*
 * A fixed-height card summarising one racer. It shows an avatar bordered in the jersey colour, the
 * name, the team name for external events, a country flag, and a rotated checker decoration on a
 * dark bar. Initialize builds the children once. LayoutChildren forces the height and then places
 * everything at fixed offsets, partly measured from the current width. SetUserData refills every
 * field from an EventRiderData and is called again for each newly selected racer.
 */
using System;
using Sydenor.Backend.Event;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using Sydenor.UI.Localizations;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Event.StartList {
    public class StartListUserDetailView : UIView {
        /// <summary>
        /// StartListScreenBase also sizes this view from this value, and LayoutChildren enforces
        /// it.
        /// </summary>
        public const int FixedHeight = 116;
        private const string CheckerLogoPath = "Images/checker_bw";

        private UIView barView;
        private AvatarView avatarView;
        private UIImage checkerDecorImage;
        private CountryFlagImage flagImage;
        private UILabel userNameLabel;
        private UILabel teamNameLabel;
        private UILabel subTitleLabel;

        protected override void Initialize() {
            base.Initialize();

            barView = UIRect.Create<UIView>(transform, name: "barView");
            barView.BackgroundColor = Colors.DarkGray;
            // Masking clips the rotated checker image to the bar's bounds.
            barView.MaskChildren = true;
            
            avatarView = UIRect.Create<AvatarView>(transform);
            avatarView.Size = new Vector2(width: 100, height: 100);

            checkerDecorImage = UIRect.Create<UIImage>(barView.transform, name: "checkerDecorImage");
            checkerDecorImage.Sprite = Resources.Load<Sprite>(CheckerLogoPath);
            checkerDecorImage.Size = new Vector2(width: 146, height: 127);
            checkerDecorImage.transform.Rotate(new Vector3(x: 0, y: 0, z: 57));
            checkerDecorImage.ImageComponent.color = new Color(r: 1, g: 1, b: 1, a: 0.4f);
            
            flagImage = UIRect.Create<CountryFlagImage>(transform, name: "flagImage");
            flagImage.Size = new Vector2(width: 33, height: 22);
            
            userNameLabel = Sydenor.UI.Factories.LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            userNameLabel.name = "userNameLabel";
            userNameLabel.Color =  Colors.White;
            userNameLabel.Alignment = TextAnchor.UpperLeft;
            userNameLabel.FontStyle = TMPro.FontStyles.Bold;
            userNameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            userNameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;

            teamNameLabel = Sydenor.UI.Factories.LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            teamNameLabel.name = "teamNameLabel"; 
            teamNameLabel.Color = Colors.White; 
            teamNameLabel.Alignment = TextAnchor.UpperLeft; 
            teamNameLabel.FontStyle = TMPro.FontStyles.Bold; 
            teamNameLabel.VerticalOverflow = VerticalWrapMode.Truncate; 
            teamNameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap; 

            subTitleLabel = Sydenor.UI.Factories.LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            subTitleLabel.name = "subTitleLabel";
            subTitleLabel.Color = Colors.Gray;
            subTitleLabel.Alignment = TextAnchor.UpperLeft; 
            subTitleLabel.FontStyle = TMPro.FontStyles.Italic;
        }

        protected override void LayoutChildren() {
            // The height is forced before center is computed, so center.y is always 58.
            Height = FixedHeight;
            var center = new Vector2(Width * 0.5f, Height * 0.5f);

            base.LayoutChildren();

            barView.Width = Width;
            // The bar is half the card's height (58) and its top sits on the midline.
            barView.Height = center.y;
            barView.Top = center.y;

            // Example: at width 447 the checker is placed at x 316, y 58.
            checkerDecorImage.Position = new Vector2(Width - 131, center.y);

            avatarView.Right = 300;
            avatarView.Bottom = 100;
            avatarView.Left = 10;
            avatarView.Top = 10;

            // The flag is centred on the midline: with a 22-high flag, y = 58 - 11 = 47, and x =
            // 447 - 78 = 369 at width 447.
            flagImage.Position = new Vector2(Width - 78, center.y - flagImage.Size.y * 0.5f);

            // The labels start at x 120 and are stacked at y 34, 61 and 86.
            var labelX = 120;
            userNameLabel.Size = new Vector2(width: 240, height: 19);
            teamNameLabel.Size = new Vector2(width: 240, height: 19);
            subTitleLabel.Size = new Vector2(width: 240, height: 19);
            userNameLabel.Position = new Vector2(labelX, 34);
            teamNameLabel.Position = new Vector2(labelX, 61);
            subTitleLabel.Position = new Vector2(labelX, 86);
        }
        
        public void SetUserData(EventRiderData data, bool isExternal) {
            // For external riders the first and last names are joined; string concatenation turns
            // a null part into an empty one.
            userNameLabel.Text = isExternal ? data.FirstName + " " + data.LastName : data.Name;
            // A team name appears only for external events, and a null one is checked before Trim.
            teamNameLabel.Text = isExternal && data.TeamName != null ? data.TeamName.Trim() : string.Empty;
            // The subtitle is always cleared, so nothing carries over from the previously shown
            // racer.
            subTitleLabel.Text = string.Empty;
            flagImage.CountryCode = data.CountryCode;
            avatarView.BorderColor = Sydenor.Utils.ColorUtils.FromHex(data.JerseyColor);
            avatarView.Url = data.AvatarUrl;
        }
    }
}
