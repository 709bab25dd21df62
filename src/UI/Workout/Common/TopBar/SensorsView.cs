/*
 * Shows the top bar's status strip: a network icon and a trainer icon, then one icon each for
 * heart rate, power and cadence, with one invisible button laid over the sensor area that opens
 * the paired-devices screen. The sibling SensorsViewController polls data and calls
 * UpdateNetworkConnection, UpdateTrainerReady and UpdateSensorIcon. Each sensor icon sits in
 * exactly one of three lists: disconnected, connected without a value, or connected with a value.
 * Moving an icon between lists requests a relayout. LayoutChildren then places the lists as groups
 * in that order, adds a separator after the disconnected group, and stretches the invisible button
 * across all groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Device;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Common.TopBar
{
    public class SensorsView : UIRect
    {
        private const int IconsSpacing = 24;
        private const int LeftOffset = 32;

        private const string NetworkConnectedIconPath = "Images/Workouts/Icons/icon-network-connected";
        private const string NetworkDisconnectedIconPath = "Images/Workouts/Icons/icon-network-disconnected";
        private const string TrainerReadyIconPath = "Images/Workouts/Icons/icon-trainer-ready";
        private const string TrainerNotReadyIconPath = "Images/Workouts/Icons/icon-trainer-not-ready";
        private const string HeartRateIconPath = "Images/Workouts/Icons/icon-hr";
        private const string CadenceIconPath = "Images/Workouts/Icons/icon-cadence";
        private const string PowerIconPath = "Images/Workouts/Icons/icon-power";
        
        /// <summary>
        /// Each sensor label is in exactly one of these three lists at any time. Its position in
        /// the list decides where it appears within its group.
        /// </summary>
        private readonly List<UIImageLabel> disconnectedDevices = new List<UIImageLabel>();
        private readonly List<UIImageLabel> connectedDevices = new List<UIImageLabel>();
        private readonly List<UIImageLabel> devicesWithValue = new List<UIImageLabel>();
        /// <summary>
        /// Maps each attribute that has an icon to its label. Only HeartRate, Power and Cadence are
        /// registered.
        /// </summary>
        private readonly Dictionary<UiSydenorAttribute, UIImageLabel> sensorLabels = new Dictionary<UiSydenorAttribute, UIImageLabel>();
        
        private UIImage networkConnectionStatusIcon;
        private UIImage trainerConnectionStatusIcon;
        private UIImageLabel heartRateLabel;
        private UIImageLabel powerLabel;
        private UIImageLabel cadenceLabel;
        private UIImage sensorsSeparator;
        private UIImage disconnectedSensorsSeparator;
        private UIButton devicesFakeButton;

        private Sprite networkConnectedSprite;
        private Sprite networkDisconnectedSprite;
        private Sprite trainerReadySprite;
        private Sprite trainerNotReadySprite;
        /// <summary>
        /// These hold the last shown states and start false, matching the disconnected and
        /// not-ready sprites set in Initialize. As a result, only real changes repaint the icons.
        /// </summary>
        private bool networkConnected;
        private bool trainerReady;
        
        private SensorsViewController controller;

        protected override void Awake()
        {
            base.Awake();

            controller = AddComponent<SensorsViewController>();
        }
        
        protected override void Initialize()
        {
            base.Initialize();
            
            networkConnectionStatusIcon = Create<UIImage>(transform);
            networkConnectionStatusIcon.name = "networkConnectionStatusIcon";
            networkConnectedSprite = Resources.Load<Sprite>(NetworkConnectedIconPath);
            networkDisconnectedSprite = Resources.Load<Sprite>(NetworkDisconnectedIconPath);
            networkConnectionStatusIcon.Sprite = networkDisconnectedSprite;
            networkConnectionStatusIcon.Size = networkConnectionStatusIcon.NativeSize / 2;
            networkConnectionStatusIcon.Color = Colors.Workouts.ImperialRed;
            
            trainerConnectionStatusIcon = Create<UIImage>(transform);
            trainerConnectionStatusIcon.name = "trainerConnectionStatusIcon";
            trainerReadySprite = Resources.Load<Sprite>(TrainerReadyIconPath);
            trainerNotReadySprite = Resources.Load<Sprite>(TrainerNotReadyIconPath);
            trainerConnectionStatusIcon.Sprite = trainerNotReadySprite;
            trainerConnectionStatusIcon.Size = trainerConnectionStatusIcon.NativeSize / 2;
            trainerConnectionStatusIcon.Color = Colors.Workouts.ImperialRed;

            // The value text stays hidden until a reading arrives. The dim White24 icon marks a
            // sensor that is disconnected.
            heartRateLabel = ImageLabelFactory.Create(transform, Resources.Load<Sprite>(HeartRateIconPath), string.Empty, 18, Fonts.Workouts.Roboto700);
            heartRateLabel.name = "heartRateLabel";
            heartRateLabel.Image.Size = heartRateLabel.Image.NativeSize / 2;
            heartRateLabel.Image.Color = Colors.Workouts.White24;
            heartRateLabel.Label.Color = Colors.Workouts.Malachite;
            heartRateLabel.Label.Hidden = true;
            
            cadenceLabel = ImageLabelFactory.Create(transform, Resources.Load<Sprite>(CadenceIconPath), string.Empty, 18, Fonts.Workouts.Roboto700);
            cadenceLabel.name = "cadenceLabel";
            cadenceLabel.Image.Size = cadenceLabel.Image.NativeSize / 2;
            cadenceLabel.Image.Color = Colors.Workouts.White24;
            cadenceLabel.Label.Color = Colors.Workouts.Malachite;
            cadenceLabel.Label.Hidden = true;

            powerLabel = ImageLabelFactory.Create(transform, Resources.Load<Sprite>(PowerIconPath), string.Empty, 18, Fonts.Workouts.Roboto700);
            powerLabel.name = "powerLabel";
            powerLabel.Image.Size = powerLabel.Image.NativeSize / 2;
            powerLabel.Image.Color = Colors.Workouts.White24;
            powerLabel.Label.Color = Colors.Workouts.Malachite;
            powerLabel.Label.Hidden = true;

            sensorLabels.Add(UiSydenorAttribute.HeartRate, heartRateLabel);
            // All sensors start in the disconnected group, in the order heart rate, power,
            // cadence. They stay there until the controller reports otherwise.
            disconnectedDevices.Add(heartRateLabel);
            
            sensorLabels.Add(UiSydenorAttribute.Power, powerLabel);
            disconnectedDevices.Add(powerLabel);
            
            sensorLabels.Add(UiSydenorAttribute.Cadence, cadenceLabel);
            disconnectedDevices.Add(cadenceLabel);

            sensorsSeparator = CreateSeparatorImage();
            disconnectedSensorsSeparator = CreateSeparatorImage();
            // This separator is shown by LayoutChildren only when the disconnected group is not
            // empty.
            disconnectedSensorsSeparator.Hidden = true;
            
            // A transparent button with no text, laid over the sensor groups. Its click opens the
            // devices screen through the controller, and it is this view's only navigation target.
            devicesFakeButton = ButtonFactory.Create(transform, string.Empty, null, ButtonSize.Plain, ButtonStyle.Plain);
            devicesFakeButton.name = "devicesFakeButton"; 
            devicesFakeButton.BackgroundColor = Colors.Clear;
            devicesFakeButton.OnClick.AddListener(controller.GoToSensorsScreen);
        }

        private UIImage CreateSeparatorImage()
        {
            UIImage result = Create<UIImage>(transform, "separator");
            result.Size = new Vector2(1, 48);
            result.Color = Colors.Workouts.White16;
            
            return result;
        }
        
        public void UpdateSensorIcon(UiSydenorAttribute attribute, bool connected, double value)
        {
            // The checks run in this order. A disconnected report wins over any value. A NaN from
            // a connected sensor means connected without a reading. Otherwise the value is shown.
            UIImageLabel label = GetSensorLabelForAttribute(attribute);
            if (label == null)   // sensor without UI
            {
                return;
            }
            
            if (!connected)
            {
                UpdateSensorIconDisconnected(label);
                return;
            }
            
            if (double.IsNaN(value))
            {
                UpdateSensorIconValueNaN(label);
                return;
            }
            
            UpdateSensorIconValueValid(attribute, value, label);
        }

        public void UpdateNetworkConnection(bool connected)
        {
            // The sprite and colour change only when the state flips, so the half-second polling
            // does not reassign them on every tick.
            if (connected != networkConnected)
            {
                networkConnectionStatusIcon.Sprite = connected ? networkConnectedSprite : networkDisconnectedSprite;
                networkConnectionStatusIcon.Color =
                    connected ? Colors.Workouts.Malachite : Colors.Workouts.ImperialRed;
                
                networkConnected = connected;
            }
        }

        public void UpdateTrainerReady(bool ready)
        {
            if (ready != trainerReady)
            {
                trainerConnectionStatusIcon.Sprite = ready ? trainerReadySprite : trainerNotReadySprite;
                trainerConnectionStatusIcon.Color = ready ? Colors.Workouts.Malachite : Colors.Workouts.ImperialRed;
                
                trainerReady = ready;
            }
        }
        
        private void UpdateSensorIconDisconnected(UIImageLabel label)
        {
            // The Contains guard makes repeated reports of the same state do nothing. Layout is
            // requested only when a label actually moves between groups.
            if (!disconnectedDevices.Contains(label))
            {
                connectedDevices.Remove(label);
                devicesWithValue.Remove(label);
                disconnectedDevices.Add(label);
                NeedsLayoutChildren = true;
                
                label.Image.Color = Colors.Workouts.White24;
                label.Text = String.Empty;
                label.Label.Hidden = true;
                // Resizes the label to its now empty text before LayoutChildren sums the group
                // widths.
                label.TrimSize();
            }
        }

        private void UpdateSensorIconValueNaN(UIImageLabel label)
        {
            // A NaN from a connected sensor moves it to the connected group. The icon turns
            // Malachite but the number stays hidden.
            if (!connectedDevices.Contains(label))
            {
                disconnectedDevices.Remove(label);
                devicesWithValue.Remove(label);
                connectedDevices.Add(label);
                NeedsLayoutChildren = true;

                label.Image.Color = Colors.Workouts.Malachite;
                label.Text = String.Empty;
                label.Label.Hidden = true;
                label.TrimSize();
            }
        }

        private void UpdateSensorIconValueValid(UiSydenorAttribute attribute, double value, UIImageLabel label)
        {
            // The group move and the relayout happen only on entry to this state. The text below
            // is refreshed on every call, because the value changes while the group does not.
            if (!devicesWithValue.Contains(label))
            {
                disconnectedDevices.Remove(label);
                connectedDevices.Remove(label);
                devicesWithValue.Add(label);
                NeedsLayoutChildren = true;
                
                label.Image.Color = Colors.Workouts.Malachite;
                label.Label.Hidden = false;
                // The label's own children need a new layout because its text part becomes
                // visible.
                label.NeedsLayoutChildren = true;
            }

            SetLabelValue(label, attribute, value);
        }
        
        private void SetLabelValue(UIImageLabel label, UiSydenorAttribute attribute, double value)
        {
            // Values are always formatted in metric. parts[0] is joined to the upper-cased
            // parts[1], so parts "142" and "bpm" would read "142 BPM".
            string[] parts = attribute.FormatAttributeParts(value, UnitSystem.Metric);
            label.Text = parts[0] + " " + parts[1].ToUpper();
            label.TrimSize();
        }

        private float GetItemsWidth(List<UIImageLabel> items)
        {
            // Sums the widths and adds one spacing between each pair of neighbours. Widths 30, 30
            // and 40 give 100 + 2 × 24 = 148, and an empty list gives 0.
            return items.Sum(i => i.Width) + (items.Count > 0 ? (items.Count - 1) * IconsSpacing : 0);
        }

        private UIImageLabel GetSensorLabelForAttribute(UiSydenorAttribute attribute)
        {
            return sensorLabels[attribute];
        }

        /// <summary>
        /// Runs the layout at once, then sets the view width to end at the invisible button's right
        /// edge. That edge covers the last group plus one trailing spacing.
        /// </summary>
        public void SetPrefferedWidth()
        {
            LayoutChildren();
            Width = devicesFakeButton.Right;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Fixed part: the network icon sits at LeftOffset. The trainer icon and the first
            // separator each sit IconsSpacing further right.
            networkConnectionStatusIcon.Left = LeftOffset;
            networkConnectionStatusIcon.CenterY = CenterY;

            trainerConnectionStatusIcon.Left = networkConnectionStatusIcon.Right + IconsSpacing;
            trainerConnectionStatusIcon.CenterY = CenterY;
            
            sensorsSeparator.CenterY = CenterY;
            sensorsSeparator.Left = trainerConnectionStatusIcon.Right + IconsSpacing;

            devicesFakeButton.Height = Height;
            // The button starts at the first separator, so it covers every sensor group but not
            // the status icons.
            devicesFakeButton.Left = sensorsSeparator.Right;
            
            // left is the running x where the next group starts. Example: the separator's right
            // edge is at 120 and there are two disconnected icons of width 20. The width is then
            // 64 and the group starts at 144. The second separator is placed at 144 + 64 + 24 =
            // 232, and left moves to its right edge plus 24.
            float left = sensorsSeparator.Right + IconsSpacing;
            float width = GetItemsWidth(disconnectedDevices);
            HorizontalLayout.LayoutGroup(disconnectedDevices, new Rect(left, 0, width, Height), IconsSpacing);
            if (disconnectedDevices.Count > 0)
            {
                disconnectedSensorsSeparator.Active = true;
                disconnectedSensorsSeparator.CenterY = CenterY;
                disconnectedSensorsSeparator.Left = left + width + IconsSpacing;
                left = disconnectedSensorsSeparator.Right + IconsSpacing;
            }
            else
            {
                disconnectedSensorsSeparator.Hidden = true;
            }
            
            width = GetItemsWidth(connectedDevices);
            HorizontalLayout.LayoutGroup(connectedDevices, new Rect(left, 0, width, Height), IconsSpacing);
            // An empty group adds no spacing, so the next group starts where this one would have
            // started.
            if (connectedDevices.Count > 0)
            {
                left += width + IconsSpacing;
            }
            
            width = GetItemsWidth(devicesWithValue);
            HorizontalLayout.LayoutGroup(devicesWithValue, new Rect(left, 0, width, Height), IconsSpacing);   
            if (devicesWithValue.Count > 0)
            {
                left += width + IconsSpacing;
            }

            // The button's width runs from its left edge to just past the last non-empty group,
            // including one trailing spacing.
            devicesFakeButton.Width = left - devicesFakeButton.Left;
        }
        
        public Node Navigation(UINavigation navigation)
        {
            // Only the invisible button is registered, so the whole sensor area acts as a single
            // navigation node.
            return navigation.Add(devicesFakeButton.ButtonComponent, null);
        }
    }
}
