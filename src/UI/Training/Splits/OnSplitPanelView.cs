/*
 * Shows the panel for the split the rider has just crossed, with the split title, rider name, an
 * optional rank line and the rider's split time on a blue background. Initialize creates the
 * labels once. Set fills them and can be called again to refresh the panel. LayoutChildren
 * positions the labels inside the fixed panel size that the base class sets.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using UnityEngine;

namespace Sydenor.UI.Training.Splits
{
    public class OnSplitPanelView : SplitPanelViewBase
    {
        UILabel riderNameLabel;
        UILabel riderRankLabel;
        UILabel riderTimeLabel;

        /// <summary>
        /// base.Initialize must run first so the panel size, background and title label exist
        /// before these labels are added under the same transform.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            riderNameLabel = LabelFactory.Create(transform, 28);
            riderNameLabel.Color = Colors.White;
            riderNameLabel.Size = new Vector2(169, 33);
            riderNameLabel.Alignment = TextAnchor.UpperLeft;
            riderNameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            riderNameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
		
            riderRankLabel = LabelFactory.Create(transform, 19, FontTypeFace.Proportional);
            riderRankLabel.Color = Colors.White50;
            riderRankLabel.Size = new Vector2(169, 23);
            riderRankLabel.Alignment = TextAnchor.UpperLeft;
            riderRankLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            riderRankLabel.VerticalOverflow = VerticalWrapMode.Truncate;
		
            riderTimeLabel = LabelFactory.Create(transform, 36, FontTypeFace.Monospaced);
            riderTimeLabel.Color = Colors.White;
            riderTimeLabel.Size = new Vector2(177, 67);
            riderTimeLabel.Alignment = TextAnchor.MiddleRight;
        }

        /// <summary>
        /// The title text comes from the localized "splitSplitNamePanelTitle" entry formatted with
        /// splitName, and the time is given in seconds.
        /// </summary>
        public void Set(string splitName, string riderName, int riderRank, double riderTime)
        {
            SetSplitPanelTitle(I18n.Training.Get("splitSplitNamePanelTitle", splitName));
            riderNameLabel.Text = riderName;
            // Only positive ranks are shown. A rank of 0 or below hides the rank line and leaves
            // its old text in place.
            if (riderRank > 0)
            {
                riderRankLabel.Active = true;
                riderRankLabel.Text = I18n.Training.Get("splitRiderRankLabel", riderRank);
            }
            else
            {
                riderRankLabel.Active = false;
            }
            // Style1 is the full time format, the same one SplitResultView uses for the leader's
            // own time.
            riderTimeLabel.Text = TimeFormatter.Format(riderTime, TimeFormat.Style1);
        }

        protected override void LayoutChildren ()
        {
            base.LayoutChildren ();
            riderNameLabel.Layout(0, 0, 0, 0, 15, 27);
            riderRankLabel.Layout(0, 0, 0, 0, 15, 57);
            // The time label uses a different anchor set from the name and rank labels, so it sits
            // against the opposite side of the panel.
            riderTimeLabel.Layout(1, 0, 1, 0, 0, 22, 11);
        }

        protected override Color SetBackgroundColor ()
        {
            return Colors.Blue;
        }
    }
}
