/*
 * Base view for one device row. Initialize builds an icon, name and type labels, a round
 * signal-strength image, a connection-status label and two classic-trainer labels, and the Set
 * methods fill them in. Subclasses can override these virtual setters and ShowClassicTrainerViews;
 * setters that change content set NeedsLayoutChildren so layout runs again. SetSourceType should
 * come before SetConnectionStatus(null), because the text for an unknown status depends on the
 * stored Type.
 */
using System;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Trainers;
using Sydenor.Backend.Settings;
using Sydenor.UI.Device.TireSize;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device
{
    public abstract class BaseDeviceView : UIView
    {
        /// <summary>
        /// Setting the same value does nothing, so the trainer views are toggled and a layout
        /// requested only on a real change.
        /// </summary>
        public virtual bool ShowTrainer {
            get => showTrainer;
            set
            {
                if (value == showTrainer) {
                    return;
                }

                showTrainer = value;
                ShowClassicTrainerViews(ShowTrainer);
                NeedsLayoutChildren = true;
            }
        }

        protected SignalStrength SignalStrength { get; private set; }

        /// <summary>
        /// Fixed widths in pixels, used as the sizes of the trainer and tire labels in Initialize.
        /// </summary>
        protected const int TrainerLabelWidth = 225;
        protected const int TireLabelWidth = 200;
        protected UILabel nameLabel;
        protected UILabel typeLabel;
        protected UIImage iconImage;
        protected UIImageView signalImageView;
        protected UIImageLabel connectionStatusLabel;
        protected UILabel classicTrainerLabel;
        protected UILabel tireSizeLabel;
        private bool showTrainer;
        /// <summary>
        /// Last value passed to SetSourceType; SetConnectionStatus reads it to pick the text shown
        /// when no status is known.
        /// </summary>
        protected DeviceSourceType Type;

        protected override void Initialize()
        {
            base.Initialize();

            iconImage = Create<UIImage>(transform, "iconImage");
            iconImage.Color = Colors.Black25;

            nameLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBlack);
            nameLabel.name = "nameLabel";
            nameLabel.Color = Colors.Black;
            nameLabel.Alignment = TextAnchor.MiddleLeft;

            typeLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            typeLabel.name = "typeLabel";
            typeLabel.Color = Colors.Black;
            typeLabel.Alignment = TextAnchor.MiddleLeft;

            signalImageView = Create<UIImageView>(transform, "signalImageView");
            signalImageView.name = "signalImageView";
            signalImageView.Size = new UnityEngine.Vector2(44f, 44f);
            signalImageView.Insets = new Insets(10.0f, 13.0f, 10.0f, 12.0f);
            signalImageView.BackgroundColor = Colors.Black;
            signalImageView.Color = Colors.White;
            // A maximum corner radius turns the 44 by 44 square into a circle.
            signalImageView.SetCornerRadius(float.MaxValue);
            // Stays hidden until SetSignalStrength receives a valid strength.
            signalImageView.Hidden = true;

            connectionStatusLabel = ImageLabelFactory.Create(transform, 19, FontTypeFace.Proportional);
            connectionStatusLabel.name = "connectionStatusLabel";
            connectionStatusLabel.Label.Color = Colors.Black;
            connectionStatusLabel.Label.Alignment = TextAnchor.MiddleLeft;

            classicTrainerLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            classicTrainerLabel.name = "classicTrainerLabel";
            classicTrainerLabel.Size = new UnityEngine.Vector2(TrainerLabelWidth, 30);
            classicTrainerLabel.Alignment = TextAnchor.MiddleLeft;
            classicTrainerLabel.Color = Colors.Black;

            tireSizeLabel = LabelFactory.Create(transform, 14, FontTypeFace.Proportional);
            tireSizeLabel.name = "tireSizeLabel";
            tireSizeLabel.Size = new UnityEngine.Vector2(TireLabelWidth, 20);
            tireSizeLabel.Alignment = TextAnchor.MiddleLeft;
            tireSizeLabel.Color = Colors.Black;
        }


        /// <summary>
        /// Resets name, status and signal: the status falls back to the type-based text and the
        /// signal image is hidden.
        /// </summary>
        public virtual void Clear()
        {
            SetName(null);
            SetConnectionStatus(null);
            SetSignalStrength(null);
        }

        public virtual void SetName(string value)
        {
            // Null becomes an empty string, so the label is blanked rather than left showing old
            // text.
            nameLabel.Text = value ?? "";
        }

        public virtual void SetConnectionStatus(DeviceConnectionStatus? value) {
            if (value.HasValue)
            {
                // A status value not listed below leaves the label text as it was.
                switch (value.Value)
                {
                    case DeviceConnectionStatus.Connected:
                        connectionStatusLabel.Text = I18n.Settings.Get("devicesConnected");
                        break;
                    case DeviceConnectionStatus.Connecting:
                        connectionStatusLabel.Text = I18n.Settings.Get("devicesConnecting");
                        break;
                    case DeviceConnectionStatus.Disconnected:
                        connectionStatusLabel.Text = I18n.Settings.Get("devicesDisconnected");
                        break;
                }
            }
            else
            {
                // With no status, heart-rate, cadence and controllable-bike rows show the
                // localized "optional" text, and every other type shows nothing.
                switch (Type)
                {
                    case DeviceSourceType.HeartRate:
                    case DeviceSourceType.CyclingCadence:
                    case DeviceSourceType.CyclingControllable:
                        connectionStatusLabel.Text = I18n.Settings.Get("optional");
                        break;
                    default:
                        connectionStatusLabel.Text = "";
                        break;
                }
            }

            NeedsLayoutChildren = true;
        }

        public virtual void SetSignalStrength(SignalStrength signalStrength)
        {
            SignalStrength = signalStrength;
            // The property is stored even when the value is invalid, so subclasses see what was
            // passed, but the image is shown only for valid strengths.
            if (!SignalStrength.IsValid(signalStrength))
            {
                signalImageView.Hidden = true;
                return;
            }
            signalImageView.Hidden = false;
            signalImageView.Sprite = signalStrength.GetSignalStrengthSprite();
        }

        public virtual void SetSourceType(DeviceSourceType value)
        {
            Type = value;
            var displayName = Type.DisplayName();
            
            iconImage.Sprite = value.IconImage();
            // The icon is drawn at a quarter of its sprite's native size; for example, a 160 by
            // 160 sprite shows as 40 by 40.
            iconImage.Size = iconImage.NativeSize / 4f;
            if (Type == DeviceSourceType.CyclingPower)
            {
                // Only the power type gets a 90-pixel, word-wrapped type label; these settings
                // stay in place if the type is later changed to another value.
                typeLabel.Height = 90;
                typeLabel.EnableWordWrapping = true;
            }
            typeLabel.Text = displayName;

            NeedsLayoutChildren = true;
        }

        public virtual void SetTrainerData(TrainerData trainer, TireSize.TireSize tireSize)
        {
            // A null trainer hides the trainer and tire labels and leaves their previous text in
            // them.
            if (trainer == null) {
                ShowTrainer = false;
                return;
            }
            
            ShowTrainer = true;
            // With a resistance level of 3 the text becomes brand, a space, name and " (3)"; with
            // no level it is just brand and name.
            var resistance = trainer.ResistanceLevel == null ? "" : "" + " (" + trainer.ResistanceLevel + ")";
            classicTrainerLabel.Text = trainer.Brand + " " + trainer.Name + resistance;
            // tireSize is dereferenced here, so it must be non-null whenever trainer is.
            tireSizeLabel.Text = tireSize.Name;
        }

        protected virtual void ShowClassicTrainerViews(bool show)
        {
            classicTrainerLabel.Active = show;
            tireSizeLabel.Active = show;
        }
    }
}
