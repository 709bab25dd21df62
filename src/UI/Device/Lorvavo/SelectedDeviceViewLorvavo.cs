/*
 * Presents a Lorvavo controllable trainer as a rounded grey card. It holds a centred logo, a
 * divider, the connection status badge, and a row of four value-and-unit pairs separated by thin
 * dividers, with the hardware info panel at the bottom. The crank, calibration, gearing and
 * trainer sections are switched off by properties that always read false, and the source type,
 * name and signal strength setters do nothing. Initialize creates and styles the extra labels and
 * dividers, LayoutChildren stacks them from top to bottom, and SetConnectionStatus recolours the
 * badge and requests a new layout.
 */
using Sydenor.Backend.Device;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device.Lorvavo
{
    public class SelectedDeviceViewLorvavo : SelectedDeviceViewBase
    {
        /// <summary>
        /// Resources path of the logo sprite.
        /// </summary>
        private const string TgIconFile = "Images/Icons/logo-tg";
        
        /// <summary>
        /// Four fixed slots, matching the bounds check in SetValueUnits and the four layout
        /// columns.
        /// </summary>
        private readonly UILabel[] valueLabels = new UILabel[4];
        private readonly UILabel[] unitLabels = new UILabel[4];

        private UIView dividerH1, dividerH2, dividerH3, dividerV1, dividerV2, dividerV3;
        /// <summary>
        /// Last status applied; it is nullable so that a null status can be stored and compared.
        /// </summary>
        private DeviceConnectionStatus? deviceConnectionStatus;

        protected override int TopMargin => 25;
        protected override int BottomMargin => 25;

        /// <summary>
        /// Always false, and the empty setter discards assignments, so this section stays off. The
        /// same holds for the three properties below.
        /// </summary>
        public override bool ShowCrank
        {
            get { return false; }
            set { }
        }

        public override bool ShowCalibration
        {
            get { return false; }
            set { }
        }

        public override bool ShowDebugSupportsGearing
        {
            get { return false; }
            set { }
        }

        public override bool ShowTrainer
        {
            get { return false; }
            set { }
        }

        protected override void Initialize()
        {
            base.Initialize();

            SetCornerRadius(8);

            BackgroundColor = Colors.LorvavoGrayBackground;

            nameLabel.Color = Colors.White;
            nameLabel.Text = "Lorvavo Controllable";
            nameLabel.EnableAutoSizing = false;
            nameLabel.FontSize = 16;
            // The name label is styled but kept hidden; layout still uses its bottom edge to place
            // the second divider.
            nameLabel.Hidden = true;

            iconImage.Sprite = Resources.Load<Sprite>(TgIconFile);
            // Sized to the sprite's own size, so the layout below depends on the image asset.
            iconImage.Size = iconImage.NativeSize;
            iconImage.Color = Colors.White;

            connectionStatusLabel.Label.FontSize = 16;
            connectionStatusLabel.SetCornerRadius(4);

            typeLabel.Hidden = true;
            signalImageView.Hidden = true;
            batteryValueLabel.Hidden = true;
            batteryLabel.Hidden = true;
            // The base value view is hidden; the four label pairs created below take its place.
            valuesView.Hidden = true;


            // The field initializers only make empty arrays, so the slots are filled here before
            // the loops below style them.
            for (int i = 0; i < 4; i++)
            {
                valueLabels[i] = UIRect.Create<UILabel>(this.transform, "valueLabel" + i);
                unitLabels[i] = UIRect.Create<UILabel>(this.transform, "unitLabel" + i);
            }

            foreach (UILabel valueLabel in valueLabels)
            {
                valueLabel.Color = Colors.White;
                valueLabel.FontSize = 19;
                // With a monospaced font, changing digits keep the same width.
                valueLabel.Font = Fonts.GetFont(19, FontTypeFace.Monospaced);
            }

            foreach (UILabel unitLabel in unitLabels)
            {
                unitLabel.Color = Colors.White;
                unitLabel.FontSize = 19;
                // Units are left-aligned so they start just right of each column centre.
                unitLabel.Alignment = TextAnchor.MiddleLeft;
                unitLabel.Font = Fonts.GetFont(19, FontTypeFace.Monospaced);
            }

            // The card offers no disconnect button.
            DisconnectButton.Hidden = true;

            dividerH1 = UIRect.Create<UIView>(this.transform, "dividerH1");
            dividerH1.Height = 1;
            // Horizontal dividers are 1 unit tall; their widths are set in LayoutChildren.
            dividerH1.BackgroundColor = Colors.White15;

            dividerH2 = UIRect.Create<UIView>(this.transform, "dividerH2");
            dividerH2.Height = 1;
            dividerH2.BackgroundColor = Colors.White15;

            dividerH3 = UIRect.Create<UIView>(this.transform, "dividerH3");
            dividerH3.Height = 1;
            dividerH3.BackgroundColor = Colors.White15;

            dividerV1 = UIRect.Create<UIView>(this.transform, "dividerV1");
            dividerV1.Width = 1;
            // Vertical dividers are 1 unit wide; their heights are set in LayoutChildren.
            dividerV1.BackgroundColor = Colors.White15;

            dividerV2 = UIRect.Create<UIView>(this.transform, "dividerV2");
            dividerV2.Width = 1;
            dividerV2.BackgroundColor = Colors.White15;

            dividerV3 = UIRect.Create<UIView>(this.transform, "dividerV3");
            dividerV3.Width = 1;
            dividerV3.BackgroundColor = Colors.White15;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            iconImage.Top = TopMargin;
            iconImage.CenterX = Width * 0.5f;

            // Dividers span the width between the side margins and are centred.
            dividerH1.Width = Width - SideMargin * 2;
            dividerH1.CenterX = Width * 0.5f;
            // The first divider sits 25 below the logo.
            dividerH1.CenterY = iconImage.Bottom + 25;

            float verticalOffset = 16;

            nameLabel.Height = 24;
            nameLabel.Left = SideMargin;
            nameLabel.Top = dividerH1.Bottom + verticalOffset;

            connectionStatusLabel.TrimSize();
            // The badge is trimmed to its text and then given 16 more width, so the rounded
            // background has room around the text.
            connectionStatusLabel.Width += 16;
            connectionStatusLabel.Height = 24;
            connectionStatusLabel.Right = Width - SideMargin;
            connectionStatusLabel.Top = dividerH1.Bottom + verticalOffset;

            dividerH2.Width = Width - SideMargin * 2;
            dividerH2.CenterX = Width * 0.5f;
            dividerH2.CenterY = nameLabel.Bottom + verticalOffset;


            // Top edge of the value row.
            float values = dividerH2.Bottom + verticalOffset;

            // Four equal columns between the side margins. With Width 640 and SideMargin 20, xStep
            // is 150 and the column centres are 95, 245, 395 and 545.
            float xStep = (Width - 2 * SideMargin) / 4;

            for (int i = 0; i < 4; i++)
            {
                float xCenter = SideMargin + (i + 0.5f) * xStep;
                // The value is right-aligned and the unit left-aligned around the column centre,
                // with a 4-unit gap between them.
                valueLabels[i].Right = xCenter - 2;
                valueLabels[i].Top = values;

                unitLabels[i].Left = xCenter + 2;
                unitLabels[i].Top = values;
            }

            dividerH3.Width = Width - 2 * SideMargin;
            dividerH3.CenterX = Width * 0.5f;
            // The row height is taken from the first unit label.
            dividerH3.CenterY = unitLabels[0].Bottom + verticalOffset;

            // Vertical dividers fill the gap between the second and third horizontal dividers.
            // They sit on the column boundaries at 1, 2 and 3 times xStep.
            float dividerHeight = dividerH3.Top - dividerH2.Bottom;
            float dividersVerticalCenter = (dividerH3.Top + dividerH2.Bottom) * 0.5f;

            dividerV1.Height = dividerHeight;
            dividerV1.CenterX = SideMargin + xStep * 1;
            dividerV1.CenterY = dividersVerticalCenter;

            dividerV2.Height = dividerHeight;
            dividerV2.CenterX = SideMargin + xStep * 2;
            dividerV2.CenterY = dividersVerticalCenter;

            dividerV3.Height = dividerHeight;
            dividerV3.CenterX = SideMargin + xStep * 3;
            dividerV3.CenterY = dividersVerticalCenter;

            // The info view is placed only while it is still a child of this card; otherwise it is
            // left alone.
            if (InfoView.Parent == transform)
            {
                // 75 tall, pinned to the bottom margin.
                InfoView.Size = new Vector2(Width - 2 * SideMargin, 75);
                InfoView.Bottom = Height - BottomMargin;
            }
        }

        public override void SetConnectionStatus(DeviceConnectionStatus? value)
        {
            // A repeated status does nothing, so the badge is not restyled or laid out again.
            if (deviceConnectionStatus == value)
                return;

            deviceConnectionStatus = value;

            // Each of the three known statuses sets text, colours and a layout request, then
            // returns. Null or any other value falls through to the source-type styling below.
            if (value != null)
                switch (value)
                {
                    case DeviceConnectionStatus.Connected:
                        // Status texts come from localisation and are upper-cased.
                        connectionStatusLabel.Text = I18n.Settings.Get("devicesConnected").ToUpper();
                        connectionStatusLabel.BackgroundColor = Colors.LorvavoGreen;
                        connectionStatusLabel.Label.Color = Colors.LorvavoGrayBackground;
                        NeedsLayoutChildren = true;
                        return;

                    case DeviceConnectionStatus.Connecting:
                        connectionStatusLabel.Text = I18n.Settings.Get("devicesConnecting").ToUpper();
                        connectionStatusLabel.BackgroundColor = Colors.LorvavoGrayBackground;
                        connectionStatusLabel.Label.Color = Colors.LorvavoGreen;
                        NeedsLayoutChildren = true;
                        return;

                    case DeviceConnectionStatus.Disconnected:
                        connectionStatusLabel.Text = I18n.Settings.Get("devicesDisconnected").ToUpper();
                        connectionStatusLabel.BackgroundColor = Colors.LorvavoRed;
                        connectionStatusLabel.Label.Color = Colors.LorvavoGrayBackground;
                        NeedsLayoutChildren = true;
                        return;
                }

            // The listed source types show an "optional" hint in black on a clear badge; any other
            // type blanks the badge into the background colour.
            switch (Type)
            {
                case DeviceSourceType.HeartRate: // fall through
                case DeviceSourceType.CyclingCadence: // fall through
                case DeviceSourceType.CyclingControllable:
                    connectionStatusLabel.Text = I18n.Settings.Get("optional");
                    connectionStatusLabel.Label.Color = Colors.Black;
                    connectionStatusLabel.BackgroundColor = Colors.Clear;
                    break;

                default:
                    connectionStatusLabel.Text = "";
                    connectionStatusLabel.BackgroundColor = Colors.LorvavoGrayBackground;
                    connectionStatusLabel.Label.Color = Colors.LorvavoGrayBackground;
                    break;
            }

            // The badge width depends on its text, so layout is requested to trim it again.
            NeedsLayoutChildren = true;
        }

        public override void SetValueUnits(int index, string[] valueUnit)
        {
            // Element 0 is the value and element 1 the unit. A null array passes null for both,
            // which the overload turns into empty texts.
            SetValueUnits(index, valueUnit?[0], valueUnit?[1]);
        }

        public override void SetValueUnits(int index, string value, string units)
        {
            // An index outside 0 to 3 is logged and ignored rather than thrown.
            if (index < 0 || index >= 4)
            {
                log.Warn($"Index {index} out of bounds, should be <0;{4}), ignoring");
                return;
            }

            valueLabels[index].Text = value ?? "";
            // Units are shown upper-case; null becomes empty.
            unitLabels[index].Text = units?.ToUpper() ?? "";
        }

        public override void SetSignalStrength(SignalStrength signalStrength)
        {
            // for LorvaVo no not show Signal strength
        }

        public override void SetSourceType(DeviceSourceType value)
        {
            // do not set Source type
        }

        public override void SetName(string value)
        {
            // change name is prohibited
        }
    }
}
