using System.Globalization;
using NLog;
using PeldaRia.Logging;
using Sydenor.Backend.Logging;

namespace Sydenor.Backend.Device.Ant.Extensions
{
    /// <summary>
    /// Readable manufacturer, model and hardware revision of ANT+ model identifications.
    /// </summary>
    public static class ModelIdentificationExtensions
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger(typeof(ModelIdentificationExtensions));

        public static string Manufacturer(this ModelIdentification value) => value.RawManufacturerId.ManufacturerToString();

        /// <summary>
        /// Model name for the manufacturers whose model numbers are known, otherwise null.
        /// </summary>
        public static string Model(this ModelIdentification value)
        {
            switch (value.RawManufacturerId)
            {
                case ManufacturerId._4iiiis:
                    return Iiii.Identification.Model(value);
                default:
                    return null;
            }
        }

        public static string HwRevision(this ModelIdentification value) => value.RawHwRevision.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Warns once per app run and identification that the identification is not known.
        /// </summary>
        public static void LogOnceUnknown(this ModelIdentification value, string key)
        {
            Log.OncePerApp(key, value.RawManufacturerId, value.RawModelNumber)?.Warn($"{key}: {value}");
        }

        public static string Manufacturer(this ManufacturerIdentificationPageValue page) => ToIdentification(page).Manufacturer();

        public static string Model(this ManufacturerIdentificationPageValue page) => ToIdentification(page).Model();

        public static string HwRevision(this ManufacturerIdentificationPageValue page) => ToIdentification(page).HwRevision();

        private static ModelIdentification ToIdentification(ManufacturerIdentificationPageValue page)
        {
            return new ModelIdentification
            {
                RawManufacturerId = page.RawManufacturerId,
                RawModelNumber = page.RawModelNumber,
                RawHwRevision = page.RawHwRevision
            };
        }
    }
}
