/*
 * Extension that turns a model identification into a display name for one manufacturer. A
 * different manufacturer ID logs a warning and gives null. The raw model number is cast to
 * ModelNumber, and four known values map to names; any other value is reported once through
 * LogOnceUnknown and gives null, so callers must handle a null result.
 */
using Sydenor.Backend.Device.Ant.Extensions;

namespace Sydenor.Backend.Device.Ant.Saris
{
    public static class Identification
    {
        public static string Model(this ModelIdentification value)
        {
            if (value.RawManufacturerId != ManufacturerId.saris)
            {
                Log.Warn($"Bad {nameof(value.RawManufacturerId)}: {value.RawManufacturerId}");
                return null;
            }
            switch ((ModelNumber)value.RawModelNumber)
            {
                case ModelNumber.HammerH1H2:
                    return "Hammer H1/H2";
                case ModelNumber.HammerH3:
                    return "Hammer H3";
                case ModelNumber.Magnus:
                    return "Magnus";
                case ModelNumber.MagnusM2:
                    return "Magnus M2";
                default:
                    value.LogOnceUnknown("UnknownModelNumber");
                    return null;
            }
        }

        private static readonly NLog.ILogger Log = PeldaRia.Logging.SydenorLogger.GetLogger();
    }
}
