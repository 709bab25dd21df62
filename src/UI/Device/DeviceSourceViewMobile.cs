/*
 * Mobile device source view that restyles and repositions the labels, icon, signal indicator and
 * change button it inherits from DeviceSourceViewBase. Initialize sets fonts, alignment and
 * colours once. LayoutChildren places every child from the current label sizes. The setter
 * overrides re-trim the labels they change and set NeedsLayoutChildren, so the next layout pass
 * uses the new sizes.
 */
using Sydenor.Backend.Device.Trainers;
using Sydenor.UI.Device.TireSize;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device {
    public class DeviceSourceViewMobile : DeviceSourceViewBase {
        protected override void Initialize() {
            base.Initialize();

            typeLabel.FontSize = 24f;
            typeLabel.Alignment = TextAnchor.LowerLeft;
            nameLabel.Alignment = TextAnchor.LowerLeft;
            nameLabel.Color = Colors.Black70;

            unitLabel.Alignment = TextAnchor.LowerRight;
            valueLabel.Alignment = TextAnchor.LowerRight;

            // Only the alpha changes: the centered icon keeps its colour at 10% opacity behind the
            // labels.
            var imageColor = iconImage.Color;
            imageColor.a = 0.1f;
            iconImage.Color = imageColor;

            connectionStatusLabel.Label.Color = Colors.Black90;
            connectionStatusLabel.Label.Font = Fonts.WorkSansBold;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            // Left margin of the text column is a 20 px edge, then the signal image width, then a
            // 5 px gap. For example, a 30 px signal image gives 55.
            int signalStatusTimeLeftOffset = 20 + (int)signalImageView.Width + 5;

            iconImage.CenterX = Width * 0.5f;
            iconImage.CenterY = Height * 0.5f;

            unitLabel.Right = Width - signalStatusTimeLeftOffset;
            unitLabel.Top = 24f;

            // The value sits 7 px left of the unit label, so the unit is placed first, and both
            // depend on their trimmed widths.
            valueLabel.Right = unitLabel.Left - 7f;
            valueLabel.Top = 20f;

            typeLabel.Left = signalStatusTimeLeftOffset;
            typeLabel.Top = 17f;

            nameLabel.Left = signalStatusTimeLeftOffset + 2;
            nameLabel.Top = typeLabel.Bottom + 6f;

            if (ShowTrainer) {
                classicTrainerLabel.Left = signalStatusTimeLeftOffset + 2;
                classicTrainerLabel.Top = nameLabel.Bottom + 6f;

                tireSizeLabel.Left = signalStatusTimeLeftOffset + 20;
                tireSizeLabel.Top = classicTrainerLabel.Bottom + 3f;
            }

            signalImageView.Left = 20f;
            signalImageView.Bottom = Height - 20f;

            // When the signal image is shown, the status label sits to its right; otherwise it is
            // right-aligned 20 px before the change button.
            if (signalImageView.isActiveAndEnabled) {
                connectionStatusLabel.Left = signalImageView.Right + 15f;
            } else {
                connectionStatusLabel.Right = ChangeButton.Left - 20f;
            }

            connectionStatusLabel.CenterY = signalImageView.CenterY;

            // The net right margin is 15 px; for example, Width 400 puts the button's right edge
            // at 385.
            ChangeButton.Right = Width - 20f + 5f;
            ChangeButton.Bottom = Height - 20f;
        }

        public override void SetValueUnits(string value, string units) {
            base.SetValueUnits(value, units);

            valueLabel.TrimSize();
            unitLabel.TrimSize();
            NeedsLayoutChildren = true;
        }

        public override void SetName(string value) {
            // Replaces the base behaviour without calling it; a null name shows as empty text.
            nameLabel.Text = value ?? "";
            nameLabel.TrimSize(250.0f);
            NeedsLayoutChildren = true;
        }

        public override void SetSourceType(DeviceSourceType value) {
            base.SetSourceType(value);

            typeLabel.TrimSize(250.0f);
        }

        public override void SetTrainerData(TrainerData trainer, TireSize.TireSize tireSize) {
            base.SetTrainerData(trainer, tireSize);
            
            classicTrainerLabel.TrimSize(225f);
            tireSizeLabel.TrimSize(200f);
            NeedsLayoutChildren = true;
        }
    }
}
