/*
 * Renders one device-source card: icon, type and device name, a live value with units, trainer
 * details, connection status and a change button. Initialize adds the value, unit and button
 * controls beside the inherited BaseDeviceView children, and LayoutChildren places everything at
 * fixed offsets. Setters set NeedsLayoutChildren so positions are recomputed afterwards.
 * Background and button colours follow the connection status. For sources that SetSourceType marks
 * with hasSecondaryColor, the green button colour becomes black. Clicking the button reports the
 * card's current Type through ChangeDeviceAction.
 */
using System;

using Sydenor.Backend.Device;

using PeldaRia.UI;

using UnityEngine.Events;

using Sydenor.UI.Factories;

namespace Sydenor.UI.Device
{
    public class DeviceSourceViewBase : BaseDeviceView
    {
        /// <summary>
        /// Starting width for the value and unit labels; the unit label's left edge is derived from
        /// the value label's width.
        /// </summary>
        protected const int ValueWidth = 64;
        protected const int NameWidth = 250;

        /// <summary>
        /// The getter is private, so outside code can only assign the handler; the click listener
        /// reads it at click time and skips the call when it is null.
        /// </summary>
        public Action<DeviceSourceType> ChangeDeviceAction { private get; set; }

        public UIButton ChangeButton { get; private set; }

        protected UILabel valueLabel;
        protected UILabel unitLabel;

        /// <summary>
        /// True for cadence, heart rate and controllable sources; it keeps the change button black
        /// where it would otherwise turn green. It is private and only ever assigned true, in
        /// SetSourceType.
        /// </summary>
        private bool hasSecondaryColor;

        protected override void Initialize()
        {
            base.Initialize();

            SetCornerRadius(16);

            typeLabel.FontSize = 25;
            typeLabel.HorizontalOverflow = UnityEngine.HorizontalWrapMode.Wrap;
            typeLabel.VerticalOverflow = UnityEngine.VerticalWrapMode.Truncate;
            // Auto-sizing may shrink text to fit the 250-wide, 30-high box but never grow it
            // beyond the 25-point size set above.
            typeLabel.FontSizeMax = (int) typeLabel.FontSize;
            typeLabel.EnableAutoSizing = true;
            typeLabel.Height = 30;
            typeLabel.Width = NameWidth;

            nameLabel.Width = NameWidth;
            nameLabel.Height = 30;

            connectionStatusLabel.Height = 30;
            connectionStatusLabel.Label.Alignment = UnityEngine.TextAnchor.MiddleRight;

            valueLabel = LabelFactory.Create(this.transform, 25, FontTypeFace.Monospaced);
            valueLabel.name = nameof(valueLabel);
            valueLabel.Color = Colors.Black;
            valueLabel.Width = ValueWidth;
            valueLabel.Height = 30;
            valueLabel.Alignment = UnityEngine.TextAnchor.MiddleLeft;

            unitLabel = LabelFactory.Create(this.transform, 16, FontTypeFace.Proportional);
            unitLabel.name = nameof(unitLabel);
            unitLabel.Color = Colors.Black;
            unitLabel.Width = ValueWidth;
            unitLabel.Height = 30;
            unitLabel.Alignment = UnityEngine.TextAnchor.MiddleLeft;

            ChangeButton = ButtonFactory.CreateBlack25(this.transform, null, null, ButtonSize.Plain, ButtonStyle.Plain);
            ChangeButton.name = nameof(ChangeButton);
            ChangeButton.MinWidth = 148;
            ChangeButton.Height = 44;
            ChangeButton.OnClick.AddListener((() =>
            {
                // Type is read when the click happens, so a later SetSourceType changes what is
                // reported.
                ChangeDeviceAction?.Invoke(Type);
            }));
            // Stays hidden until SetConnectButton receives non-empty text.
            ChangeButton.Hidden = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // layout first row
            iconImage.Left = StandardMargin;
            iconImage.CenterY = Height * 0.5f;

            valueLabel.Left = StandardMargin;
            valueLabel.CenterY = 40;

            // Follows the value label's current width plus a 5-unit gap; before any trim that is
            // 64, so the unit label starts 69 units past the margin.
            unitLabel.Left = StandardMargin + valueLabel.Width + 5;
            unitLabel.CenterY = 40;

            typeLabel.Left = 138;
            // The power card moves the type label down (70 versus 40) and the name further down
            // (130 versus 70).
            if (Type == DeviceSourceType.CyclingPower)
            {
                typeLabel.CenterY = 70;
            }
            else
            {
                typeLabel.CenterY = 40;
            }

            nameLabel.Left = 138;
            nameLabel.CenterY = Type == DeviceSourceType.CyclingPower ? 130 : 70;

            // layout second row
            if (ShowTrainer)
            {
                // Shown only when ShowTrainer is true; the tyre size sits 23 units further right
                // and half the trainer label's height lower.
                classicTrainerLabel.Left = 140;
                classicTrainerLabel.CenterY = 100;

                tireSizeLabel.Left = 163;
                tireSizeLabel.CenterY = 100 + classicTrainerLabel.Height / 2;

            }

            // layout connection status
            signalImageView.Left = StandardMargin;
            signalImageView.Bottom = Height - 20;

            // Trimmed first because the branch below may place the label by its right edge, which
            // depends on its width.
            connectionStatusLabel.TrimSize();
            if (signalImageView.isActiveAndEnabled)
            {
                connectionStatusLabel.Left = signalImageView.Right + 15;
            }
            else
            {
                connectionStatusLabel.Right = ChangeButton.Left - StandardMargin;
            }

            connectionStatusLabel.CenterY = signalImageView.CenterY;

            // layout button
            ChangeButton.Right = Width - StandardMargin;
            ChangeButton.Bottom = Height - 20;
        }

        public override void Clear()
        {
            base.Clear();
            // Null value and units clear both labels, and the button text is restored from the
            // source type; types without button text hide the button.
            SetValueUnits(null, null);
            this.SetConnectButton(Type.DisplayButtonText());
        }

        public override void SetConnectionStatus(DeviceConnectionStatus? value)
        {
            base.SetConnectionStatus(value);

            // Connected turns the card yellow and Connecting or Disconnected turn it light gray;
            // both return early so the fallback colours below are skipped.
            if (value.HasValue)
            {
                switch (value.Value)
                {
                    case DeviceConnectionStatus.Connected:
                        BackgroundColor = Colors.Yellow;
                        ChangeButton.BackgroundColor = Colors.Black;
                        return;
                    case DeviceConnectionStatus.Connecting:
                    case DeviceConnectionStatus.Disconnected:
                        this.BackgroundColor = Colors.LightGray;
                        ChangeButton.BackgroundColor = Colors.Black;
                        return;
                }
            }

            // A null status and any other status fall through here: a dark gray card with a green
            // button, or a black one when hasSecondaryColor is set.
            BackgroundColor = Colors.DarkGray;
            ChangeButton.BackgroundColor = hasSecondaryColor ? Colors.Black : Colors.Green;
        }

        public void SetValueUnits(string[] valueUnit)
        {
            // A null array clears both labels; a non-null array must hold at least two elements,
            // value first and units second.
            this.SetValueUnits(valueUnit?[0], valueUnit?[1]);
        }

        public virtual void SetValueUnits(string value, string units)
        {
            valueLabel.Text = value ?? "";
            // Units are upper-cased, so "bpm" shows as "BPM"; null becomes empty text.
            unitLabel.Text = units?.ToUpper() ?? "";
            // Trimming resizes the value label to its text, and the next layout pass moves the
            // unit label to follow it.
            valueLabel.TrimSize();
            NeedsLayoutChildren = true;
        }

        public override void SetSourceType(DeviceSourceType value)
        {
            base.SetSourceType(value);

            switch (Type)
            {
                case DeviceSourceType.CyclingCadence:
                case DeviceSourceType.HeartRate:
                case DeviceSourceType.CyclingControllable:
                    hasSecondaryColor = true;
                    // Recolours a button already turned green by the fallback branch of
                    // SetConnectionStatus, so switching type needs no fresh status update.
                    if (ChangeButton.BackgroundColor == Colors.Green)
                    {
                        ChangeButton.BackgroundColor = Colors.Black;
                    }
                    NeedsLayoutChildren = true;
                    break;
            }
        }

        public void SetConnectButton(string value)
        {
            // Null or empty text hides the button; otherwise it is shown and resized to the text
            // before the next layout.
            if (string.IsNullOrEmpty(value))
            {
                ChangeButton.Hidden = true;
            }
            else
            {
                ChangeButton.Hidden = false;
                ChangeButton.Text = value;
                ChangeButton.Label.TrimSize();
                ChangeButton.SetPreferredWidth();
                ChangeButton.NeedsLayoutChildren = true;
            }
        }
    }

}
