using System.Linq;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend
{
    /// <summary>
    /// Represents fitness attribute ids from the backend
    /// </summary>
    /// <remarks>
    /// Ids in range  1 - 100 are attributes that can be forwarded to the backend
    /// others are local only
    /// </remarks>
    public enum SydenorAttribute
    {
        /// <summary>
        /// Zero lies outside 1-100, so IsLocalOnly treats None as local.
        /// </summary>
        None = 0,
        Cadence = 1,
        Speed = 2,
        Power = 3,
        HeartRate = 4,
        Distance = 5,
        
        HeartRateZone = 11,
        Latitude = 12,
        Longitude = 13,
        Altitude = 14,

        Energy = 20,
        
        TargetPower = 30,


        // Non standard ids
        PowerBalance = 101,
        /// <summary>
        /// Ids above 100, such as PowerBalance and TargetCadence, are local only.
        /// </summary>
        TargetCadence = 102,
        // App-local ids for the values the riders and trainings also track; being over 100 they
        // stay on the device.
        PowerZone = 103,
        Ftp = 104,
        WKG = 105,
        RealityLevel = 106,
        TargetSlope = 107,
        TargetPowerPerKg = 108,
        TargetFTP = 109,
    }    
}
