/*
 * Concrete 200 by 80 live-values panel showing power, power zone, FTP or W/kg, heart rate and
 * zone, cadence and speed. Initialize builds each label and icon and registers every value label
 * in deviceSourceViews under its attribute, which is how UpdateValue in this class and the base
 * finds the label to fill. One label serves both Ftp and WKG, and the icon beside it is switched
 * by SetPowerUnit to match the mode the controller sends. LayoutChildren places everything at
 * fixed coordinates in two rows. The speed unit text is rebuilt from the unit system whenever
 * SetUnits runs.
 */
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Device;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Common.CurrentValues
{
    public class CurrentValuesView : CurrentValuesViewBase
    {
        private const string PowerIcon = "icon-power";
        private const string FtpIcon = "icon-ftp";
        private const string WpKgIcon = "icon-wpkg";
        private const string CadenceIcon = "icon-cadence";

        private UILabel powerLabel;
        private UILabel speedLabel;
        private UILabel powerUnitLabel;
        private UILabel powerZoneLabel;
        private UIImage powerIcon;
        
        private UILabel speedUnitsLabel;
        private UIImage ftpIcon;
        /// <summary>
        /// Starts at Ftp to match the FTP sprite loaded in Initialize, so a first SetPowerUnit(Ftp)
        /// correctly needs no reload.
        /// </summary>
        private PowerUnit powerUnit = PowerUnit.Ftp;

        protected override void Initialize()
        {
            base.Initialize();

            // Auto-sizing with a 40-point maximum lets longer power values shrink to fit the 88 by
            // 40 box instead of overflowing.
            powerLabel = LabelFactory.Create(this.transform, null, 40,
                typeFace: FontTypeFace.Monospaced);
            powerLabel.name = nameof(powerLabel);
            powerLabel.EnableAutoSizing = true;
            powerLabel.FontSizeMax = 40;
            powerLabel.Color = Colors.White;
            powerLabel.Size = new UnityEngine.Vector2(88, 40);
            powerLabel.Alignment = TextAnchor.MiddleRight;
            // Registering under the attribute is what lets the base GetDeviceSourceView route
            // Power updates to this label.
            deviceSourceViews.Add(UiSydenorAttribute.Power, powerLabel);

            powerZoneLabel = LabelFactory.Create(this.transform, null, 14, typeFace: FontTypeFace.Monospaced);
            powerZoneLabel.name = nameof(powerZoneLabel);
            powerZoneLabel.Color = Colors.White;
            powerZoneLabel.Size = new UnityEngine.Vector2(18, 15);
            deviceSourceViews.Add(UiSydenorAttribute.PowerZone, powerZoneLabel);

            powerIcon = UIRect.Create<UIImage>(this.transform, "powerIcon");
            powerIcon.Sprite = Resources.Load<Sprite>(string.Format(AssetsPathFormat, PowerIcon));
            powerIcon.Color = Colors.LightGray;
            // Half the sprite's native size, so a 24 by 24 sprite would be drawn at 12 by 12.
            powerIcon.Size = powerIcon.NativeSize / 2;
            
            powerUnitLabel = LabelFactory.Create(this.transform, null, 40,
                typeFace: FontTypeFace.Monospaced);
            
            powerUnitLabel.name = nameof(powerUnitLabel);
            powerUnitLabel.Color = Colors.White;
            powerUnitLabel.Size = new Vector2(76, 40);
            powerUnitLabel.Alignment = TextAnchor.MiddleRight;
            deviceSourceViews.Add(UiSydenorAttribute.Ftp, powerUnitLabel);
            // Both keys share one label; the controller sends only one of Ftp or WKG per refresh,
            // so the two never overwrite each other in the same tick.
            deviceSourceViews.Add(UiSydenorAttribute.WKG, powerUnitLabel);

            ftpIcon = UIRect.Create<UIImage>(this.transform, "ftpIcon");
            ftpIcon.Size = new Vector2(6, 25);
            ftpIcon.Sprite = Resources.Load<Sprite>(string.Format(AssetsPathFormat, FtpIcon));
            ftpIcon.Color = Colors.LightGray;

            // heartRateLabel, heartRateZoneLabel, heartRateIcon and cadenceIcon are base-class
            // fields created here; the base UpdateValue dereferences heartRateIcon and
            // cadenceIcon, so they must exist before the first update.
            heartRateLabel = LabelFactory.Create(this.transform, null, 18,
                typeFace: FontTypeFace.Monospaced);
            heartRateLabel.name = nameof(heartRateLabel);
            heartRateLabel.Color = Colors.White;
            heartRateLabel.Size = new UnityEngine.Vector2(35, 22);
            heartRateLabel.Alignment = TextAnchor.MiddleRight;
            deviceSourceViews.Add(UiSydenorAttribute.HeartRate, heartRateLabel);

            heartRateZoneLabel = LabelFactory.Create(this.transform, null, 14,
                typeFace: FontTypeFace.Monospaced);
            heartRateZoneLabel.name = nameof(heartRateZoneLabel);
            heartRateZoneLabel.Color = Colors.White;
            heartRateZoneLabel.Size = new UnityEngine.Vector2(18, 22);
            deviceSourceViews.Add(UiSydenorAttribute.HeartRateZone, heartRateZoneLabel);

            heartRateIcon = UIRect.Create<UIImage>(this.transform, "heartRateIcon");
            heartRateIcon.Sprite = Resources.Load<Sprite>(string.Format(AssetsPathFormat, HeartIcon));
            heartRateIcon.Color = Colors.LightGray;
            heartRateIcon.Size = heartRateIcon.NativeSize / 2;
            
            cadenceIcon = UIRect.Create<UIImage>(this.transform, "cadenceIcon");
            cadenceIcon.Sprite = Resources.Load<Sprite>(string.Format(AssetsPathFormat, CadenceIcon));
            cadenceIcon.Color = Colors.LightGray;
            cadenceIcon.Size = cadenceIcon.NativeSize / 2;

            speedLabel = LabelFactory.Create(this.transform, null, 18,
                typeFace: FontTypeFace.Monospaced);
            speedLabel.name = nameof(speedLabel);
            speedLabel.Color = Colors.White;
            speedLabel.Size = new UnityEngine.Vector2(40, 22);
            speedLabel.Alignment = TextAnchor.MiddleRight;
            deviceSourceViews.Add(UiSydenorAttribute.Speed, speedLabel);

            // The speed unit label is not registered in deviceSourceViews; UpdateValue shows or
            // hides it directly alongside the speed label.
            speedUnitsLabel = LabelFactory.Create(this.transform,
                fontSize: 9, 
                typeFace: FontTypeFace.Proportional);
            speedUnitsLabel.name = nameof(speedUnitsLabel);
            speedUnitsLabel.Color = Colors.White;
            speedUnitsLabel.Size = new UnityEngine.Vector2(16, 22);
            speedUnitsLabel.Alignment = TextAnchor.MiddleLeft;
            // Line spacing is tightened so the two-line unit text fits the 22-unit label height.
            speedUnitsLabel.TextComponent.lineSpacing = 0.67f;

            // Uses whatever unitSystem holds at this point; SetUnits later refreshes the text for
            // the user's actual unit system.
            SetSpeedIcon();

            ShowConnectButton(false);
            // Unity UI draws later siblings on top, so moving the overlay last keeps it above
            // every label created in this method.
            connectTrainerOverlay.SetAsLastSibling();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Fixed positions within the 200 by 80 panel: power values on the top row at y 15,
            // heart rate, cadence and speed on the bottom row at y 53.
            powerLabel.Position = new Vector2(0, 15);
            powerZoneLabel.Position = new Vector2(92, 33.0f);
            powerIcon.Position = new Vector2(94, 19);
            powerUnitLabel.Position = new Vector2(106, 15);
            ftpIcon.Position = new Vector2(185, 21);
            heartRateLabel.Position = new Vector2(12, 53);
            heartRateZoneLabel.Position = new Vector2(48, 53);
            heartRateIcon.Position = new Vector2(67, 58);
            cadenceLabel.Position = new Vector2(81, 53);
            cadenceIcon.Position = new Vector2(117, 58.0f);
            speedLabel.Position = new Vector2(131, 53);
            speedUnitsLabel.Position = new Vector2(174, 52);
        }

        public override void SetUnits(UnitSystem value)
        {
            // The base stores the new unit system first, so SetSpeedIcon reads the updated value.
            base.SetUnits(value);
            SetSpeedIcon();
        }

        public void SetPowerUnit(PowerUnit value)
        {
            // The icon is reloaded only on an actual change, so repeated calls every refresh cost
            // nothing.
            if (powerUnit != value)
            {
                powerUnit = value;
                SetPowerIcon();
            }
        }

        public override void UpdateValue(UiSydenorAttribute attribute, double value, bool support)
        {
            // The override runs after the base method on the same label, so its Active and Text
            // assignments are the ones that remain.
            base.UpdateValue(attribute, value, support);

            // Attributes without a registered label, such as Distance, stop here.
            UILabel sourceView = GetDeviceSourceView(attribute);
            if (sourceView == null)
            {
                return;
            }

            if (attribute == UiSydenorAttribute.Speed)
            {
                // The unit text follows speed support so units never appear beside an unsupported
                // speed value.
                speedUnitsLabel.Active = support;
            }
            
            if (attribute == UiSydenorAttribute.PowerZone)
            {
                // The power zone label is shown whenever a numeric value exists, regardless of the
                // support flag.
                sourceView.Active = !double.IsNaN(value);
            }
            else
            {
                sourceView.Active = support;
            }
            
            // NaN is rendered as "N/A"; any other value is formatted for the current unit system.
            sourceView.Text = double.IsNaN(value)
                ? "N/A"
                : attribute.FormatAttributeValue(value, unitSystem);
        }

        private void SetSpeedIcon()
        {
            var speedIcon = unitSystem == UnitSystem.Metric ? Unit.KilometersPerHour.FormatUnit() : Unit.MilesPerHour.FormatUnit();
            // Breaks the unit before its slash, so a unit string such as km/h becomes km on one
            // line and /h on the next.
            speedUnitsLabel.Text = speedIcon.Replace("/", "\n/");
        }

        private void SetPowerIcon()
        {
            // The sprite is picked from the current power unit: the FTP icon for Ftp, the W/kg
            // icon for any other value.
            ftpIcon.Sprite = Resources.Load<Sprite>(string.Format(AssetsPathFormat, powerUnit == PowerUnit.Ftp ? FtpIcon : WpKgIcon));
        }
    }
}
