/*
 * Header row for the live-segment list; its captions set the column positions that each
 * ActivityLiveSegmentView row copies. Initialize creates the captions. Set picks KOM or QOM by
 * rider gender and records whether the table is limited. LayoutChildren places the columns in one
 * of two arrangements: fixed x offsets for the full table, or packing leftwards from the right
 * edge for the limited table, which has no PR or best columns.
 */
using Sydenor.UI.Factories;
using Sydenor.UI.Training.LiveSegment;
using Sydenor.Backend.User;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using UnityEngine;

namespace Sydenor.UI.Activity.LiveSegments
{
    public class ActivityLiveSegmentsListHeaderView : UIRect
    {
        /// <summary>
        /// Written by Set and read by LayoutChildren to choose the column arrangement; it is false
        /// until Set is called.
        /// </summary>
        private bool limitedInfo;
        private const string TextKom = "KOM";
        private const string TextQom = "QOM";
        private const string TextPr = "PR";
        public UILabel NameLabel { get; private set; }
        public UILabel TimeLabel { get; private set; }
        public UILabel PrLabel { get; private set; }
        public UILabel BestLabel { get; private set; }
        public UILabel LengthLabel { get; private set; }
        public UILabel AscentLabel { get; private set; }
        public UILabel AverageGradeLabel { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();
            
            NameLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            NameLabel.name = "NameLabel";
            NameLabel.Size = new Vector2(90, 24);
            NameLabel.Color = Colors.Workouts.Light;
            NameLabel.Alignment = TextAnchor.MiddleLeft;
            NameLabel.Text = I18n.Other.Get("liveSegmentName");
            
            TimeLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBlack);
            TimeLabel.name = "TimeLabel";
            TimeLabel.Size = new Vector2(55, 24);
            TimeLabel.Color = Colors.Workouts.Light;
            TimeLabel.Alignment = TextAnchor.MiddleRight;
            TimeLabel.Text = I18n.Other.Get("liveSegmentTime");
            
            PrLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBlack);
            PrLabel.name = "PrLabel";
            PrLabel.Size = new Vector2(25, 24);
            PrLabel.Color = Colors.Workouts.Light;
            PrLabel.Alignment = TextAnchor.MiddleRight;
            PrLabel.Text = TextPr;
            
            BestLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBlack);
            BestLabel.name = "BestLabel";
            BestLabel.Size = new Vector2(38, 24);
            BestLabel.Color = Colors.Workouts.Light;
            BestLabel.Alignment = TextAnchor.MiddleRight;
            BestLabel.Text = TextKom;
            
            LengthLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            LengthLabel.name = "LengthLabel";
            LengthLabel.Size = new Vector2(90, 24);
            LengthLabel.Color = Colors.Workouts.Light;
            LengthLabel.Alignment = TextAnchor.MiddleRight;
            LengthLabel.Text = I18n.Other.Get("liveSegmentLength");
            
            AscentLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            AscentLabel.name = "AscentLabel";
            AscentLabel.Size = new Vector2(80, 24);
            AscentLabel.Color = Colors.Workouts.Light;
            AscentLabel.Alignment = TextAnchor.MiddleRight;
            AscentLabel.Text = I18n.Other.Get("liveSegmentAscent");
            
            AverageGradeLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            AverageGradeLabel.name = "AverageGradeLabel";
            AverageGradeLabel.Size = new Vector2(90, 24);
            AverageGradeLabel.Color = Colors.Workouts.Light;
            AverageGradeLabel.Alignment = TextAnchor.MiddleRight;
            AverageGradeLabel.Text =  I18n.Other.Get("liveSegmentAverageGrade");

            // The list view places its first row 5 below this header's bottom, so this height
            // decides where the rows start.
            Height = NameLabel.Height + 5;
        }

        public void Set(UserGender gender, bool limited)
        {
            limitedInfo = limited;
            
            // Any gender other than Male gets QOM.
            BestLabel.Text = gender == UserGender.Male ? TextKom : TextQom;

            // This only hides the two captions; nothing in this class shows them again.
            if (limitedInfo)
            {
                PrLabel.Hidden = true;
                BestLabel.Hidden = true;
            }

            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (!limitedInfo)
            {
                // Full table: name, time and length sit at fixed x offsets, PR and best follow
                // time with 45 gaps, and ascent and grade follow length. For example, time spans
                // 320–375, so PR spans 420–445 and best starts at 490. Ascent spans 695–775 and
                // grade ends at 885, inside a 915-wide card.
                NameLabel.Left = 60;
                TimeLabel.Left = 320;
                PrLabel.Left = TimeLabel.Right + 45;
                BestLabel.Left = PrLabel.Right + 45;
                LengthLabel.Left = 595;
                AscentLabel.Left = LengthLabel.Right + 10;
                AverageGradeLabel.Left = AscentLabel.Right + 20;
            }
            else
            {
                // Limited table: the columns are chained right to left from 15 inside the right
                // edge. With the 915 width the list view gives it, grade spans 810–900, ascent
                // 723–803, length 623–713 and time 556–611.
                NameLabel.Left = 15;
                AverageGradeLabel.Right = Width - 15;
                AscentLabel.Right = AverageGradeLabel.Left - 7;
                LengthLabel.Right = AscentLabel.Left - 10;
                TimeLabel.Right = LengthLabel.Left - 12;
            }
        }
    }
}
