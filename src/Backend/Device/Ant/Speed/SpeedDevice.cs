/*
 * Drives an ANT speed-only sensor. On construction it queues requests for the manufacturer and
 * product pages. ProcessPageValue turns incoming pages into speed readings, stored identity pages
 * and the battery level. The two stored pages are state shared between the request wrappers, whose
 * completion checks test them for null, and UpdateDeviceInfo, which combines whichever pages have
 * arrived into DeviceHwData. Once the manufacturer page is known, it also builds a new DeviceInfo.
 * The pages may arrive in either order, and each arrival recomputes everything.
 */
using NLog;
using PeldaRia;
using PeldaRia.Logging;
using PeldaRia.Utils;
using Sydenor.Backend.Device.Ant.Common;
using Sydenor.Backend.Device.Ant.Extensions;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Device.Ant.HwInterface;
using Sydenor.Backend.Device.Ant;

namespace Sydenor.Backend.Device.Ant.Speed
{
    public class SpeedDevice : AntDevice
    {
        /// <summary>
        /// The retry count passed to both page request wrappers.
        /// </summary>
        private const int RequestPageRetries = 5;
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        private static bool Debug => Log.IsDebugEnabled && (AppConfig.DebugDeviceAdapter || AppConfig.DebugAntAdapter);

        /// <summary>
        /// One tracker lives as long as the device, so each speed page adds to the history left by
        /// earlier pages.
        /// </summary>
        private readonly Frequency speedFrequency = new Frequency(65535, 65535, 1024);

        /// <summary>
        /// Each of these stays null until its page arrives. Being non-null also satisfies the
        /// matching request's completion check.
        /// </summary>
        private SpeedManufacturerPageValue manufacturerInfoPageValue;
        private SpeedProductInfoPageValue productInfoPageValue;

        public double Speed { get; private set; }

        public SpeedDevice(DeviceInfo info, IDeviceEnvironment settings, IAntHwInterface hwInterface, Caliburn.Micro.IEventAggregator messenger = null)
            : base(info, settings, hwInterface, messenger)
        {
            // Each wrapper gets the request command, a check that is true once ProcessPageValue
            // has stored the page, and a callback that logs only when Debug is set.
            AddPageRequestCommand(new RequestPageCommandWrapper(this,
                    CommandFactory.RequestAntPage(RequestPageDataFactory.RequestPage(SpeedPage.ManufacturerInfo0X02),
                        null), () => this.manufacturerInfoPageValue != null,
                    () =>
                    {
                        if (Debug)
                        {
                            Log.Debug($"Unable to request page: {SpeedPage.ManufacturerInfo0X02} on device {ChannelId}");
                        }
                    },
                    RequestPageRetries, true));

            AddPageRequestCommand(new RequestPageCommandWrapper(this,
                    CommandFactory.RequestAntPage(RequestPageDataFactory.RequestPage(SpeedPage.ProductInfo0X03), null),
                    () => this.productInfoPageValue != null,
                    () =>
                    {
                        if (Debug)
                        {
                            Log.Debug($"Unable to request page: {SpeedPage.ProductInfo0X03} on device {ChannelId}");
                        }
                    },
                    RequestPageRetries, true));
        }

        protected override void ProcessPageValue(BasePageValue pageValue)
        {
            if (pageValue is CommonSpeedPageValue speedPage)
            {
                this.speedFrequency.AddNew(speedPage.SpeedRevolution);
                double speedValue = this.speedFrequency.Value;
                if (!double.IsNaN(speedValue))
                {
                    // Speed is the tracker value times the wheel circumference. For example, 2.0
                    // with a circumference of 2.1 gives 4.2. A NaN value is skipped and leaves the
                    // last Speed in place.
                    this.Speed = speedValue * this.Settings.WheelCircumference;
                    RecordValue(SydenorAttribute.Speed, this.Speed);
                }
            }
            else if (pageValue is SpeedManufacturerPageValue manufacturerPageValue)
            {
                this.manufacturerInfoPageValue = manufacturerPageValue;
                UpdateDeviceInfo();
            }
            else if (pageValue is SpeedProductInfoPageValue productInfoPageValue)
            {
                this.productInfoPageValue = productInfoPageValue;
                UpdateDeviceInfo();
            }
            else if (pageValue is SpeedBatteryPageValue batteryPageValue)
            {
                // Only the battery level is copied from the battery status.
                DeviceHwData.Battery = batteryPageValue.BatteryStatus.BatteryLevel;
            }
        }

        private void UpdateDeviceInfo()
        {
            if (this.manufacturerInfoPageValue != null)
            {
                // The manufacturer text is set whenever the manufacturer page is known, even
                // before the product page.
                DeviceHwData.Manufacturer = this.manufacturerInfoPageValue.Manufacturer;

                // Serial numbers 0 and 0xFFFF leave Serial unchanged. Otherwise the serial fills
                // the high 16 bits and the device number the low ones. For example, serial 0x0001
                // with device number 0x1234 gives 0x11234, written as "70196".
                if (this.manufacturerInfoPageValue.SerialNumber != 0 && this.manufacturerInfoPageValue.SerialNumber != 0xFFFF)
                {
                    DeviceHwData.Serial = (((uint)this.manufacturerInfoPageValue.SerialNumber << 16) | this.ChannelId.DeviceNumber).ToString();
                }

                // Model and hardware revision are resolved through ModelIdentification only when
                // both pages are present.
                if (this.productInfoPageValue != null)
                {
                    ModelIdentification manfInfo = new ModelIdentification
                    {
                        RawManufacturerId = this.manufacturerInfoPageValue.RawManufacturerId,
                        RawModelNumber = this.productInfoPageValue.ProductInfo.ModelNumber,
                        RawHwRevision = this.productInfoPageValue.ProductInfo.HwNumber
                    };
                    DeviceHwData.Model = manfInfo.Model();
                    DeviceHwData.HwRevision = manfInfo.HwRevision();
                    DeviceHwData.SwRevision = this.productInfoPageValue.ProductInfo.SwNumber.ToString();
                }

                // Only this branch builds a new DeviceInfo. It composes the name from model and
                // manufacturer and carries over the attributes and source types of the previous
                // DeviceInfo.
                this.DeviceInfo = new DeviceInfo.DeviceInfoBuilder(DeviceInfo.Interface, ChannelId)
                    .Name(AntDeviceInfoHelper.ComposeName(DeviceHwData.Model, DeviceHwData.Manufacturer, ChannelId.DeviceNumber))
                    .Manufacturer(DeviceHwData.Manufacturer)
                    .AddAttributes(this.DeviceInfo.SupportedAttributes)
                    .AddSourceTypes(this.DeviceInfo.SupportedSourceTypes)
                    .Build();
            }
            else if (this.productInfoPageValue != null)
            {
                // With only the product page, the raw numbers are stored as text and DeviceInfo is
                // not rebuilt. A later manufacturer page overwrites these values through the
                // branch above.
                DeviceHwData.Model = this.productInfoPageValue.ProductInfo.ModelNumber.ToString();
                DeviceHwData.HwRevision = this.productInfoPageValue.ProductInfo.HwNumber.ToString();
                DeviceHwData.SwRevision = this.productInfoPageValue.ProductInfo.SwNumber.ToString();
            }
        }
    }
}
