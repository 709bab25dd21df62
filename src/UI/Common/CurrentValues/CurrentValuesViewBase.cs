/*
 * Abstract base for the live-values panels: a 200 by 80 black rounded button whose click runs
 * ConnectTrainerAction. It adds a CurrentValuesViewController to the same object in Awake, and
 * that controller later pushes values into UpdateValue. Initialize creates a translucent overlay
 * carrying a connect-trainer button, plus the cadence label. deviceSourceViews maps each attribute
 * to its label, and UpdateValue uses it to toggle visibility and set text. Subclasses must create
 * heartRateIcon and cadenceIcon because UpdateValue uses both.
 */
using System;
using System.Collections.Generic;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Device;
using Sydenor.UI.Factories;
using Sydenor.UI.Training.Extensions;
using UnityEngine;

namespace Sydenor.UI.Common.CurrentValues
{
    public abstract class CurrentValuesViewBase : UIButton
    {
        private const int ViewWidth = 200;
        private const int ViewHeight = 80;

        protected const string AssetsPathFormat = "Images/Icons/{0}";
        protected const string HeartIcon = "icon-heart";

        /// <summary>
        /// Attributes with no entry are ignored by UpdateValue because GetDeviceSourceView returns
        /// null for them.
        /// </summary>
        protected readonly Dictionary<UiSydenorAttribute, UILabel> deviceSourceViews = new Dictionary<UiSydenorAttribute, UILabel>();

        protected UILabel heartRateLabel;
        protected UILabel heartRateZoneLabel;
        protected UIImage heartRateIcon;
        protected UIView connectTrainerOverlay;

        protected UILabel cadenceLabel;
        protected UIImage cadenceIcon;
        /// <summary>
        /// Set through SetUnits and used whenever values are formatted.
        /// </summary>
        protected UnitSystem unitSystem;

        public CurrentValuesViewController Controller { get; set; }
        public UIButton ConnectTrainerButton { get; private set; }

        /// <summary>
        /// The getter is private so only the panel's own click listener can invoke the action.
        /// </summary>
        public Action ConnectTrainerAction { private get; set; }

        protected override void Awake()
        {
            base.Awake();
            
            // The controller is added in Awake and looks this view up with GetComponent in its
            // Start, which works because both live on the same object.
            Controller = this.AddComponent<CurrentValuesViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            Size = new UnityEngine.Vector2(ViewWidth, ViewHeight);
            BackgroundColor = Colors.Black;
            SetCornerRadius(16);
            // The null-conditional call makes a click do nothing while no action is assigned.
            OnClick.AddListener(() => { ConnectTrainerAction?.Invoke(); });

            connectTrainerOverlay = UIRect.Create<UIView>(this.transform, "connectTrainerOverlay");
            // Panel size is set above, so the overlay covers exactly the panel area.
            connectTrainerOverlay.Size = Size;
            connectTrainerOverlay.BackgroundColor = Colors.Black80;
            connectTrainerOverlay.SetCornerRadius(16);

            ConnectTrainerButton = ButtonFactory.CreateOrange(this.connectTrainerOverlay.transform,
                I18n.Other.Get("connectTrainerButton"),
                null,
                ButtonSize.Plain,
                ButtonStyle.Plain);
            ConnectTrainerButton.name = "ConnectTrainerButton";
            ConnectTrainerButton.ButtonComponent.interactable = false;
            // This button neither reacts nor receives pointer hits; the only click handler wired
            // here is the panel's OnClick.
            ConnectTrainerButton.RaycastTarget = false;

            cadenceLabel = LabelFactory.Create(this.transform, null, 18,
                typeFace: FontTypeFace.Monospaced);
            cadenceLabel.name = nameof(cadenceLabel);
            cadenceLabel.Color = Colors.White;
            cadenceLabel.Size = new UnityEngine.Vector2(35, 22);
            cadenceLabel.Alignment = TextAnchor.MiddleRight;
            deviceSourceViews.Add(UiSydenorAttribute.Cadence, cadenceLabel);

            this.AddComponent<MouseOverPointer>();
        }

        public virtual void UpdateValue(UiSydenorAttribute attribute, double value, bool support)
        {
            UILabel sourceView = GetDeviceSourceView(attribute);
            if (sourceView == null)
            {
                return;
            }

            // Icon visibility follows the support flag; the heart icon is tied to HeartRateZone
            // updates, not HeartRate updates.
            if (attribute == UiSydenorAttribute.HeartRateZone)
            {
                heartRateIcon.Active = support;
            }
            else if (attribute == UiSydenorAttribute.Cadence)
            {
                cadenceIcon.Active = support;
            }

            // Zone labels are shown whenever the value is a number, independent of the support
            // flag.
            if (attribute == UiSydenorAttribute.HeartRateZone)
            {
                sourceView.Active = !double.IsNaN(value);
            }
            else if (attribute == UiSydenorAttribute.PowerZone)
            {
                sourceView.Active = !double.IsNaN(value);
            }
            else
            {
                sourceView.Active = support;
            }
            
            // The text is written even when the label is hidden, so it is already current when the
            // label becomes visible.
            sourceView.Text = double.IsNaN(value)
                ? "N/A"
                : attribute.FormatAttributeValue(value, unitSystem);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            ConnectTrainerButton.Layout(0.5f, 0.5f, 0.5f, 0.5f);
        }

        public void ShowConnectButton(bool visible = true)
        {
            // The default argument means ShowConnectButton() with no argument shows the overlay.
            connectTrainerOverlay.Hidden = !visible;
        }

        protected UILabel GetDeviceSourceView(UiSydenorAttribute attribute)
        {
            // Dictionary GetValueOrDefault returns null for any attribute with no registered
            // label.
            return deviceSourceViews.GetValueOrDefault(attribute);
        }

        public virtual void SetUnits(UnitSystem unitSystem)
        {
            this.unitSystem = unitSystem;
        }
    }
}
