/*
 * Drives an ANT+ heart rate sensor. Every page with a heart rate value is recorded, battery pages
 * update the battery level, and manufacturer and product pages are stored and merged into the
 * device's hardware data and identity. Both info pages are requested at construction with five
 * retries each. A request counts as done once its page has been stored, and a failed request only
 * logs.
 */
using NLog.Fluent;
using Sydenor.Backend.Device.Ant.Extensions;
using Sydenor.Backend.Device.Ant.HwInterface;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using PeldaRia.Utils;
using Sydenor.Backend;
using Sydenor.Backend.Device;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Device.Ant.HeartRate
{
    public class HeartRateDevice : AntDevice
    {
        private const int RequestPageRetries = 5;

        /// <summary>
        /// Latest stored info pages. UpdateDeviceInfo merges whichever ones are present, so the
        /// pages may arrive in either order.
        /// </summary>
        private HeartRateManufacturerPageValue manufacturerInfoPageValue;
        private HeartRateProductInfoPageValue productInfoPageValue;
        
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        private static bool Debug => Log.IsDebugEnabled 
                                     && (AppConfig.DebugDeviceAdapter || AppConfig.DebugAntAdapter);

        public HeartRateDevice(DeviceInfo info, IDeviceEnvironment settings, IAntHwInterface hwInterface, Caliburn.Micro.IEventAggregator messenger = null) 
            : base(info, settings, hwInterface, messenger)
        {
            AddPageRequestCommand(new RequestPageCommandWrapper(
                this, 
                CommandFactory.RequestAntPage(RequestPageDataFactory.RequestPage(HeartRatePage.ManufacturerInfo0X02)),
                () => manufacturerInfoPageValue != null,
                () =>
                {
                    if (Debug)
                    {
                        Log.Debug($"Unable to request page: {HeartRatePage.ManufacturerInfo0X02} on device {this.ChannelId}");
                    }
                },
                RequestPageRetries));

            AddPageRequestCommand( new RequestPageCommandWrapper(
                this,
                CommandFactory.RequestAntPage(RequestPageDataFactory.RequestPage(HeartRatePage.ProductInfo0X03)),
                () => productInfoPageValue != null,
                () =>
                {
                    if (Debug)
                    {
                        Log.Debug($"Unable to request page: {HeartRatePage.ProductInfo0X03} on device {this.ChannelId}");
                    }
                },
                RequestPageRetries));
        }

        protected override void ProcessPageValue(BasePageValue value)
        {
            // This check runs for every page before the type dispatch, so info and battery pages
            // that carry a heart rate still record it.
            if (value is BaseHeartRatePageValue basePageValue && basePageValue.HeartRate.HasValue)
            {
                RecordValue(SydenorAttribute.HeartRate, basePageValue.HeartRate.Value);
            }

            if (value is HeartRateBatteryPageValue batteryPageValue)
            {
                // A missing battery level clears the stored level instead of keeping the old one.
                DeviceHwData.Battery = batteryPageValue.BatteryStatus.BatteryLevel.HasValue
                    ? (int?) batteryPageValue.BatteryStatus.BatteryLevel.Value
                    : null;
            }
            else if (value is HeartRateManufacturerPageValue manufacturerPageValue)
            {
                this.manufacturerInfoPageValue = manufacturerPageValue;
                UpdateDeviceInfo();
            }
            else if(value is HeartRateProductInfoPageValue productInfoPageValue)
            {
                this.productInfoPageValue = productInfoPageValue;
                UpdateDeviceInfo();
            }
        }

        private void UpdateDeviceInfo()
        {
            if (manufacturerInfoPageValue != null)
            {
                DeviceHwData.Manufacturer = manufacturerInfoPageValue.Manufacturer;

                // Serial numbers 0x0000 and 0xFFFF are skipped, which leaves any earlier Serial in
                // place.
                if (manufacturerInfoPageValue.SerialNumber != 0x0000 && 
                    manufacturerInfoPageValue.SerialNumber != 0xFFFF)
                {
                    // The serial number fills the upper 16 bits and the channel's device number
                    // fills the lower bits; for example, serial 0x0001 with device number 0x1234
                    // gives 0x00011234, stored as "70196".
                    DeviceHwData.Serial = ((((uint) manufacturerInfoPageValue.SerialNumber) << 16) | ChannelId.DeviceNumber)
                        .ToString();
                }

                if (productInfoPageValue != null)
                {
                    // Model and hardware revision are resolved only when both pages are present,
                    // because the identification combines the manufacturer id with the product
                    // numbers.
                    var identification = new ModelIdentification
                    {
                        RawManufacturerId = manufacturerInfoPageValue.RawManufacturerId,
                        RawModelNumber = productInfoPageValue.ProductInfo.ModelNumber,
                        RawHwRevision = productInfoPageValue.ProductInfo.HwNumber
                    };

                    DeviceHwData.Model = identification.Model();
                    DeviceHwData.HwRevision = identification.HwRevision();
                    DeviceHwData.SwRevision = productInfoPageValue.ProductInfo.SwNumber.ToString();
                }
                    
                // The name is rebuilt from the model, manufacturer and device number, and the
                // existing attributes and source types are kept.
                DeviceInfo = new DeviceInfo.DeviceInfoBuilder(DeviceInfo.Interface, ChannelId)
                    .Name(AntDeviceInfoHelper.ComposeName(DeviceHwData.Model, DeviceHwData.Manufacturer, ChannelId.DeviceNumber))
                    .Manufacturer(DeviceHwData.Manufacturer)
                    .AddAttributes(DeviceInfo.SupportedAttributes)
                    .AddSourceTypes(DeviceInfo.SupportedSourceTypes).Build();
            }
            else if(productInfoPageValue != null)
            {
                // Without a manufacturer page, the raw product numbers are stored as text and
                // DeviceInfo is left unchanged.
                DeviceHwData.Model = productInfoPageValue.ProductInfo.ModelNumber.ToString();
                DeviceHwData.HwRevision = productInfoPageValue.ProductInfo.HwNumber.ToString();
                DeviceHwData.SwRevision = productInfoPageValue.ProductInfo.SwNumber.ToString();
            }
        }
    }
}
