/*
 * Represents one list row showing a trainer name on the left and a select button on the right.
 * Clicking the button calls the row's own OnPointerClick with null event data, so the button acts
 * the same as clicking the row. Setting the name shrinks the label to fit its text and marks the
 * row for relayout so the label is repositioned.
 */
using Caliburn.Micro;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Device.ClassicTrainers
{
    public class TrainerView : UIListViewItem
    {
        public UILabel TrainerNameLabel;

        UIButton selectButton;

        /// <summary>
        /// TrainersListViewDataSource returns this as every row's height.
        /// </summary>
        public const int ViewHeight = 45;

        protected override void Initialize()
        {
            base.Initialize();

            TrainerNameLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBold);
            TrainerNameLabel.Color = Colors.White;

            selectButton = ButtonFactory.CreateGreen(
                transform,
                I18n.General.Get("selectButton").ToUpper(),
                size: ButtonSize.Small,
                style: ButtonStyle.Plain
            );
            // The button starts at 73 wide and may grow up to 150 to fit its localized text.
            selectButton.Width = 73f;
            selectButton.MinWidth = 73f;
            selectButton.MaxWidth = 150f;
            selectButton.SetPreferredWidth();

            selectButton.OnClick.AddListener(() => OnPointerClick(null));
        }

        public void SetTrainerName(string trainerName)
        {
            TrainerNameLabel.Text = trainerName;
            TrainerNameLabel.TrimSize();

            // TrimSize changes the label's size, so the children must be laid out again.
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            TrainerNameLabel.Layout(0f, .5f, 0f, .5f, 22f, 0f, 0f, 0f);
            selectButton.Layout(1f, .5f, 1f, .5f, 0f, 0f, 22f, 0f);
        }
    }
}
