/*
 * Builds the end-of-ride confirmation: a green continue button as the main action, an orange
 * end-race button on the right, and a localized title. The three Set…Mode methods retarget the
 * same dialog to a time trial, group ride or paced ride. They do this by rewriting the right
 * button's text and the title, so one class serves each ride type.
 */
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog
{
    public class EndRaceConfirmationDialog : TwoButtonDialog
    {
        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateGreen(
                parent,
                I18n.Training.Get("continueButton"),
                null,
                ButtonSize.Plain,
                ButtonStyle.Plain
            );
        }

        protected override UIButton CreateRightButton(Transform parent)
        {
            return ButtonFactory.CreateOrange(
                parent,
                I18n.Training.Get("endRaceButton"),
                null,
                ButtonSize.Plain,
                ButtonStyle.Plain
            );
        }

        protected override string GetDialogTitle()
        {
            return I18n.Training.Get("endRaceConfirmationDialogTitle");
        }

        /// <summary>
        /// Works on the already-built RightButton and dialogTitleLabel, so call it only after the
        /// dialog is initialized. The label is trimmed again after the new text is set.
        /// </summary>
        public void SetTimeTrialMode()
        {
            RightButton.Text = I18n.Training.Get("endTimeTrialButton");
            RightButton.Label.TrimSize();
            dialogTitleLabel.Text = I18n.Training.Get("endTimeTrialConfirmationDialogTitle");
        }

        public void SetGroupRideMode()
        {
            RightButton.Text = I18n.Training.Get("endGroupRideButton");
            RightButton.Label.TrimSize();
            dialogTitleLabel.Text = I18n.Training.Get("endGroupRideConfirmationDialogTitle");
        }

        public void SetInstantGroupRideMode()
        {
            RightButton.Text = I18n.Training.Get("endPacedRideButton");
            RightButton.Label.TrimSize();
            dialogTitleLabel.Text = I18n.Training.Get("endPacedRideConfirmationDialogTitle");
        }
    }
}
