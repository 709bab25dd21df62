/*
 * Header bar above the riders list, with translated column titles laid out by a horizontal layout
 * group, as in the rows. Its column widths, order and right margin repeat those of
 * RiderListViewItem, so each title sits over its column. LayoutChildren shifts the titles past the
 * rank, avatar and flag columns, which have no title of their own.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.RidersList
{
    public class RidersListHeaderView : UIView
    {
        /// <summary>
        /// 127 is the row's rank (45), avatar (34) and flag (39) widths plus three spacings of 3
        /// units.
        /// </summary>
        private const int HeaderRectMarginLeft = 127;

        /// <summary>
        /// Matches the 25 units the row leaves free at its right edge.
        /// </summary>
        public const int HeaderRectMarginRight = 25;

        protected UIRect headerTitlesRect;
        protected UILabel speedLabel;
        private UILabel nameLabel;
        private UILabel teamLabel;
        private UILabel distanceTimeLabel;
        private UILabel wKgLabel;


        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Colors.Black;
            // Black background, with a radius of 16 on two corners and none on the other two.
            CornerRadius = new Vector4(16, 16, 0, 0);

            headerTitlesRect = UIRect.Create<UIRect>(transform, "headerTitlesRect");
            var headerTitlesLayoutGroup = headerTitlesRect.AddComponent<HorizontalLayoutGroup>();
            headerTitlesLayoutGroup.spacing = 3;
            headerTitlesLayoutGroup.childForceExpandHeight = false;
            headerTitlesLayoutGroup.childForceExpandWidth = false;
            headerTitlesLayoutGroup.childAlignment = TextAnchor.MiddleLeft;

            nameLabel = LabelFactory.Create(headerTitlesRect.transform, I18n.Training.Get("riderViewRiderNameLabel"), 16, FontTypeFace.Proportional);
            nameLabel.name = nameof(nameLabel);
            nameLabel.Alignment = TextAnchor.MiddleLeft;
            nameLabel.Color = Colors.White;
            var nameLabelLayoutElement = nameLabel.AddComponent<LayoutElement>();
            nameLabelLayoutElement.preferredWidth = 134;
            nameLabelLayoutElement.minWidth = 134;
            nameLabelLayoutElement.preferredHeight = 45;

            teamLabel = LabelFactory.Create(headerTitlesRect.transform, I18n.Training.Get("Team"), 16, FontTypeFace.Proportional);
            teamLabel.name = nameof(teamLabel);
            teamLabel.Alignment = TextAnchor.MiddleCenter;
            teamLabel.Color = Colors.White;
            var teamLabelLayoutElement = teamLabel.AddComponent<LayoutElement>();
            // The team title flexes, like the team column in the rows.
            teamLabelLayoutElement.flexibleWidth = 1;
            teamLabelLayoutElement.preferredHeight = 45;


            speedLabel = LabelFactory.Create(headerTitlesRect.transform, I18n.Training.Get("statisticsSpeedTitle"), 16, FontTypeFace.Proportional);
            speedLabel.name = nameof(speedLabel);
            speedLabel.Color = Colors.White;
            speedLabel.Alignment = TextAnchor.MiddleRight;
            // Sized at the end of Initialize, after wKgLabel has been moved in front of it.
            speedLabel.AddComponent<LayoutElement>();

            distanceTimeLabel = LabelFactory.Create(headerTitlesRect.transform, I18n.Training.Get("riderViewRiderDistanceOrTimeGapLabel"), 16, FontTypeFace.Proportional);
            distanceTimeLabel.name = nameof(distanceTimeLabel);
            distanceTimeLabel.Color = Colors.White;
            distanceTimeLabel.Alignment = TextAnchor.MiddleRight;
            var distanceTimeLabelLayoutElement = distanceTimeLabel.AddComponent<LayoutElement>();
            distanceTimeLabelLayoutElement.preferredWidth = 160;
            distanceTimeLabelLayoutElement.minWidth = 160;
            distanceTimeLabelLayoutElement.preferredHeight = 45;
            // Auto-sizing is turned on only when the translated title is wider than the 160-unit
            // column, so short titles keep the fixed size of 16.
            distanceTimeLabel.EnableAutoSizing = distanceTimeLabel.GetTrimmedSize().x > 160;

            wKgLabel = LabelFactory.Create(headerTitlesRect.transform, I18n.Training.Get("statisticsWpkgTitle"), 16, FontTypeFace.Proportional);
            wKgLabel.name = nameof(wKgLabel);
            wKgLabel.Color = Colors.White;
            wKgLabel.Alignment = TextAnchor.MiddleRight;
            var wKgLabelLayoutElement = wKgLabel.AddComponent<LayoutElement>();
            wKgLabelLayoutElement.preferredWidth = 114;
            wKgLabelLayoutElement.minWidth = 114;
            wKgLabelLayoutElement.preferredHeight = 45;
            // Moved from the end to index 2, after name and team. This gives name, team, W/kg,
            // speed, distance, the same order the rows get.
            wKgLabel.transform.SetSiblingIndex(2);

            var speedLabelLayoutElement = speedLabel.GetComponent<LayoutElement>();
            speedLabelLayoutElement.preferredWidth = 114;
            speedLabelLayoutElement.minWidth = 114;
            speedLabelLayoutElement.preferredHeight = 45;
            // The same rule applies to speed against its 114-unit width.
            speedLabel.EnableAutoSizing = speedLabel.GetTrimmedSize().x > 114;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // The titles' width leaves out both margins; for example, a header 700 wide gives 700
            // - 127 - 25 = 548.
            headerTitlesRect.Size = new Vector2(Size.x - HeaderRectMarginLeft - HeaderRectMarginRight, Size.y);
            headerTitlesRect.Top = 0;
            // Starts the titles 127 units to the right of this view's own Left value.
            headerTitlesRect.Left = Left + HeaderRectMarginLeft;
        }
    }
}
