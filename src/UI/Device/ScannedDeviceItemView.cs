/*
 * Builds and fills the rows of the scan list. ScannedDevicesDataSource exposes the scanned
 * DeviceInfo list as one section of fixed-height rows. GetItem reuses or creates a
 * ScannedDeviceItemView and sets only what depends on the interface and source type. UpdateItem
 * fills in name, manufacturer, signal strength and selection colour for rows that are still
 * visible. The item view places an icon, two labels, a signal badge and an interface badge, and
 * moves the name label when the manufacturer label is shown or hidden.
 */
using System.Collections.Generic;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Ble;
using Sydenor.Backend.Device.Ant;
using Sydenor.Backend.Device.Ant.HwInterface;
using Sydenor.Backend.Logging;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using Sydenor.UI.Common;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.UI.Device
{
    /// <summary>
    /// One row: source-type icon on the left, name and manufacturer labels beside it, and signal
    /// and interface badges toward the right edge.
    /// </summary>
    public class ScannedDeviceItemView : UIListViewItem
    {
        private UILabel nameLabel;
        private UILabel manufacturerLabel;
        private UIImageView signalImageView;
        private UIImage interfaceImageView;

        private UIImage IconImage { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.White;

            IconImage = Create<UIImage>(transform, "IconImage");
            IconImage.Color = Colors.Black;

            nameLabel = Sydenor.UI.Factories.LabelFactory.Create(transform, 25, FontTypeFace.Proportional);
            nameLabel.name = "nameLabel";
            nameLabel.Color = Colors.Black;
            nameLabel.Width = 260;
            nameLabel.Height = 30;
            nameLabel.Alignment = TextAnchor.MiddleLeft;

            manufacturerLabel = Sydenor.UI.Factories.LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            manufacturerLabel.name = "manufacturerLabel";
            manufacturerLabel.Color = Colors.Black;
            manufacturerLabel.Width = 260;
            manufacturerLabel.Height = 30;
            manufacturerLabel.Alignment = TextAnchor.MiddleLeft;

            signalImageView = Create<UIImageView>(transform, "signalImageView");
            signalImageView.Size = new Vector2(44, 44);
            signalImageView.Insets = new Insets(10, 13, 10, 12);
            signalImageView.BackgroundColor = Colors.Black;
            signalImageView.SetCornerRadius(float.MaxValue);
            // Stays hidden until SetSignalStrength receives a valid strength.
            signalImageView.Hidden = true;

            interfaceImageView = Create<UIImage>(transform, "interfaceImageView");
            interfaceImageView.Color = Colors.Black;

            AddComponent<Sydenor.UI.Common.MouseOverPointer>();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            IconImage.Left = 25;
            IconImage.CenterY = Height * 0.5f;

            nameLabel.Left = 89/*25 + 44 + 20*/;

            // With no manufacturer the name is centred vertically. Otherwise the name at y 36 and
            // the manufacturer at y 65 form two lines within the row.
            if (manufacturerLabel.Hidden)
            {
                nameLabel.CenterY = Height * 0.5f;
            }
            else
            {
                nameLabel.CenterY = 36;
            }

            // The manufacturer is indented 2 units past the name, at x 91.
            manufacturerLabel.Left = nameLabel.Left + 2;
            manufacturerLabel.CenterY = 65;

            // Both badges are placed from the right edge. For example, in a 400-wide row the
            // signal badge's right side is at 325 and the interface badge is centred at 360.
            signalImageView.Right = Width - 75;
            signalImageView.CenterY = Height * 0.5f;

            interfaceImageView.CenterX = Width - 40;
            interfaceImageView.CenterY = Height * 0.5f;
        }

        public void SetName(string value)
        {
            // A null value becomes empty label text.
            nameLabel.Text = value ?? "";
        }

        public void SetManufacturer(string value)
        {
            manufacturerLabel.Text = value ?? "";

            // NeedsLayoutChildren is raised only when the hidden state actually flips, because
            // LayoutChildren moves the name label based on it. Setting a non-empty value on an
            // already visible label requests no layout.
            if(string.IsNullOrEmpty(value))
            {
                NeedsLayoutChildren |= !manufacturerLabel.Hidden;
                manufacturerLabel.Hidden = true;
            }
            else
            {
                NeedsLayoutChildren |= manufacturerLabel.Hidden;
                manufacturerLabel.Hidden = false;
            }
        }

        public void SetSignalStrength(SignalStrength signalStrength)
        {
            // An invalid strength hides the badge rather than leaving an earlier sprite visible.
            if (!SignalStrength.IsValid(signalStrength))
            {
                signalImageView.Hidden = true;
                return;
            }

            signalImageView.Hidden = false;
            signalImageView.Sprite = Utils.GetSignalStrengthSprite(signalStrength);
            signalImageView.Image.PreserveAspect = true;
        }

        /// <summary>
        /// Format for Resources.Load paths; for example, "bluetooth" becomes
        /// Images/Icons/bluetooth.
        /// </summary>
        private const string IconsPathFormat = "Images/Icons/{0}";

        public void SetSourceType(DeviceSourceType value)
        {
            // The icon shows the list's source type, which is the same for every row, not the
            // device's own type.
            IconImage.Sprite = value.IconImage();
            IconImage.Size = new Vector2(44, 38);
        }

        public void SetInterface(DeviceInfo info)
        {
            // Every branch sizes the badge to half its sprite's native size.
            switch (info.Interface)
            {
                case ConnectionInterface.Simulator:
                    // Simulator and LorvaVo rows use the Bluetooth icon, the same as BLE.
                    interfaceImageView.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "bluetooth"));
                    interfaceImageView.Color = Colors.Black;
                    interfaceImageView.Size = interfaceImageView.NativeSize * 0.50f;
                    break;
                case ConnectionInterface.LorvaVo:
                    interfaceImageView.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "bluetooth"));
                    interfaceImageView.Color = Colors.Black;
                    interfaceImageView.Size = interfaceImageView.NativeSize * 0.50f;
                    break;
                case ConnectionInterface.BLE:
                    interfaceImageView.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "bluetooth"));
                    interfaceImageView.Color = Colors.Black;
                    interfaceImageView.Size = interfaceImageView.NativeSize * 0.50f;
                    break;
                case ConnectionInterface.ANT:
                    // The ANT address is parsed into a channel id, and its device type chooses the
                    // badge. Specific profiles get a white badge; hub, remote, PowerBeam and
                    // unknown types get the black generic ANT+ icon.
                    AntChannelId antId = AntChannelId.FromString(info.Address);
                    switch (antId.DeviceTypeId)
                    {
                        case AntDeviceType.BikePower:
                            interfaceImageView.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "Ant/ANT_PWR"));
                            interfaceImageView.Color = Colors.White;
                            break;
                        case AntDeviceType.FitnessEquipment:
                            interfaceImageView.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "Ant/ANT_FE-C"));
                            interfaceImageView.Color = Colors.White;
                            break;
                        case AntDeviceType.HeartRate:
                            interfaceImageView.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "Ant/ANT_HR"));
                            interfaceImageView.Color = Colors.White;
                            break;
                        case AntDeviceType.SpeedAndCadence:
                            interfaceImageView.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "Ant/ANT_SC"));
                            interfaceImageView.Color = Colors.White;
                            break;
                        case AntDeviceType.CadenceOnly:
                            interfaceImageView.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "Ant/ANT_CAD"));
                            interfaceImageView.Color = Colors.White;
                            break;
                        case AntDeviceType.SpeedOnly:
                            interfaceImageView.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "Ant/ANT_SPD"));
                            interfaceImageView.Color = Colors.White;
                            break;
                        case AntDeviceType.StrideSpeedAndDistance:
                            interfaceImageView.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "Ant/ANT_FSPD"));
                            interfaceImageView.Color = Colors.White;
                            break;
                        case AntDeviceType.Hub:
                        case AntDeviceType.RemoteControl:
                        case AntDeviceType.PowerBeam:
                            interfaceImageView.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "antplus"));
                            interfaceImageView.Color = Colors.Black;
                            break;
                        default:
                            // The warning goes through OncePerApp keyed by the type id, so binding
                            // many rows of the same unknown type does not repeat it.
                            log.OncePerApp("ScannedDeviceItemView.UnknownConnectionInterface", antId.DeviceTypeId)?.Warn($"Unknown ANT device type: {antId.DeviceTypeId}");
                            interfaceImageView.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "antplus"));
                            interfaceImageView.Color = Colors.Black;
                            break;
                    }
                    interfaceImageView.Size = interfaceImageView.NativeSize * 0.50f;
                    break;
                default:
                    // Any other interface throws, so a new interface needs its own branch here.
                    throw new System.ArgumentOutOfRangeException(nameof(info.Interface), info.Interface, null);
            }
        }

        public void SetSelected(bool selected = true)
        {
            // Selection is shown only through the background colour.
            BackgroundColor = selected ? Colors.Yellow : Colors.White;
        }
    }

    /// <summary>
    /// Adapter between the scanned DeviceInfo list and UIListView. The controller edits Data
    /// directly and calls ReloadData on the view.
    /// </summary>
    public class ScannedDevicesDataSource : IListViewDataSource
    {
        /// <summary>
        /// All rows share one recycle id, so any recycled row can be reused for any device.
        /// </summary>
        private const string RecycleId = nameof(ScannedDeviceItemView);

        private readonly DeviceSourceType type;
        private readonly IDeviceAdapter mainDeviceAdapter;

        public readonly IList<DeviceInfo> Data = new List<DeviceInfo>();

        public ScannedDevicesDataSource(DeviceSourceType type)
        {
            this.type = type;
            // Signal strength is read from this MainDeviceAdapter, resolved once from IoC.
            mainDeviceAdapter = Caliburn.Micro.IoC.Get<MainDeviceAdapter>();
        }

        public int GetSectionCount(UIListView listView) => 1;
        public int GetRowCount(UIListView listView, int section) => Data.Count;

        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            var info = Data[row];

            // A recycled item keeps its earlier content. Here only the interface badge and icon
            // are reset; the remaining fields are left to UpdateItem.
            var item = (ScannedDeviceItemView)listView.GetRecycledItem(RecycleId);
            if (item == null)
            {
                item = UIRect.Create<ScannedDeviceItemView>(listView.transform);
                item.RecycleId = RecycleId;
            }
            item.name = $"ScannedDeviceItemView[{row}]";

            item.SetInterface(info);
            item.SetSourceType(type);

            return item;
        }

        public void UpdateItem(UIListView listView, int section, int row)
        {
            ScannedDeviceItemView item = listView.GetVisibleItem(new ListViewPath(section, row)) as ScannedDeviceItemView;
            if (item == null)
            {
                // Item has already been recycled
                return;
            }

            var info = Data[row];

            item.SetName(info.Name);
            item.SetManufacturer(info.Manufacturer);
            // Strength is looked up by address on each update, so it follows the adapter's current
            // reading.
            item.SetSignalStrength(mainDeviceAdapter.SignalStrength(info.Address));
            item.SetSelected(listView.IsItemSelected(new ListViewPath(section, row)));
        }

        /// <summary>
        /// Fixed row height that the label offsets of 36 and 65 in LayoutChildren are laid out
        /// against.
        /// </summary>
        public float GetItemHeight(UIListView listView, int section, int row) => 99;

        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            // No section header: null is returned with zero header height.
            autoDestroy = true;
            return null;
        }
        public float GetHeaderHeight(UIListView listView, int section) => 0;
    }
}
