/*
 * Turns a model identification into a display name for one manufacturer. Any other manufacturer
 * logs a warning and gives null. Model number 9 gives the trainer name, and any other number is
 * logged once as unknown and gives null.
 */
using Sydenor.Backend.Device.Ant.Extensions;

namespace Sydenor.Backend.Device.Ant.Iiii
{
    public static class Identification
    {
        public static string Model(ModelIdentification value)
        {
            if (value.RawManufacturerId != ManufacturerId._4iiiis)
            {
                Log.Warn($"Bad {nameof(value.RawManufacturerId)}: {value.RawManufacturerId}");
                return null;
            }
            switch (value.RawModelNumber)
            {
                case 9:
                    return "Fliiiight Smart Trainer";
                default:
                    value.LogOnceUnknown("UnknownModelNumber");
                    return null;
            }
        }

        private static readonly NLog.ILogger Log = PeldaRia.Logging.SydenorLogger.GetLogger();
    }
}
