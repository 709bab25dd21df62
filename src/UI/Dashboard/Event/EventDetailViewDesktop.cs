/*
 * Desktop variant of the event detail view. It adds an author line below the start time and,
 * around the base layout, positions the start list button and the riders label itself.
 */
using System;
using Sydenor.Backend.Event;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Event
{

    public class EventDetailViewDesktop : EventDetailViewBase
    {
        private UILabel raceAuthorLabel;

        protected override void Initialize()
        {
            base.Initialize();

            raceAuthorLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            raceAuthorLabel.name = "raceAuthorLabel";
            raceAuthorLabel.Color = Colors.LightGray;
            raceAuthorLabel.Alignment = TextAnchor.MiddleLeft;
            
        }

        /// <summary>
        /// Fills the base fields and then the author text. The author label's width is taken from
        /// the view width at the moment of this call, minus 46.
        /// </summary>
        public override void Set(string raceName, Sydenor.Backend.Event.EventType eventType, string authorName, DateTime startTimeUtc, int rider, bool passwordRequired, bool smartTrainersOnly, bool inProgress)
        {
            base.Set(raceName, eventType, authorName, startTimeUtc, rider, passwordRequired, smartTrainersOnly, inProgress);
            raceAuthorLabel.Text = I18n.Dashboard.Get("raceAuthorLabel", authorName);
            raceAuthorLabel.Size = new Vector2(Width - 46, 19);
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            StartListButton.Layout(1, 1, 1, 1, 0, 0, 23, 20);

            base.LayoutChildren();

            raceAuthorLabel.Left = 23;
            // The author label is placed 4 units below the start time label, whose position is
            // known only after the base layout has run.
            raceAuthorLabel.Top = startTimeLabel.Bottom + 4;

            raceRidersLabel.Layout(0, 1, 0, 1, 23, 0, 0, 18);
        }
    }
}
