/*
 * Shows a countdown before an event starts: a title label and a large 36-point countdown label,
 * with no main button. The title starts as the online race text, and SetGroupRide or
 * SetInstantGroupRide swap it. Callers push already formatted time strings through
 * SetCountdownValue, since the dialog keeps no time itself.
 */
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using Sydenor.UI.Training;
using PeldaRia;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog
{
    public class EventStartCountdownDialog : BaseDialog
    {
        private UILabel titleLabel;
        private UILabel countdownLabel;

        protected override UIButton CreateMainButton(Transform parent)
        {
            return null;
        }

        protected override void Initialize()
        {
            base.Initialize();

            titleLabel = LabelFactory.Create(transform, I18n.Training.Get("onlineRaceCountdownDialogTitle"), 16, FontTypeFace.Proportional);
            titleLabel.name = nameof(titleLabel);
            titleLabel.Size = new Vector2(Width, 31f);

            // The 00:00:00 text is only a placeholder until the first SetCountdownValue call. Both
            // labels span the full dialog Width.
            countdownLabel = LabelFactory.Create(transform, "00:00:00", 36, Fonts.DriveMonoExtraBold);
            countdownLabel.name = nameof(countdownLabel);
            countdownLabel.Size = new Vector2(Width, 64);
        }

        public void SetGroupRide()
        {
            titleLabel.Text = I18n.Training.Get("groupRideCountDownDialogTitle");
        }

        public void SetInstantGroupRide()
        {
            titleLabel.Text = I18n.Training.Get("pacedRideCountDownDialogTitle");
        }

        public void SetCountdownValue(string value)
        {
            countdownLabel.Text = value;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleLabel.Layout(0.5f, 0f, 0.5f, 0f, 0f, 0f, 0f, 0f);
            countdownLabel.Layout(0.5f, 1f, 0.5f, 1f, 0f, 0f, 0f, 0f);
        }
    }
}
