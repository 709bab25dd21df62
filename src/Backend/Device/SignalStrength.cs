/*
 * Holds one received signal reading with its time. It maps the raw RSSI to a coarse percentage and
 * judges whether the reading is still fresh.
 */
using System;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Device
{
    public class SignalStrength
    {
        public int Value { get; }
        public int RawValue { get; }
        public TimeSpan Timestamp { get; }

        public SignalStrength(int value, TimeSpan? timestamp = null)
        {
            RawValue = value;
            Value = ConvertSignalStrengthToPercent(value);
            Timestamp = timestamp ?? Clock.Now;
        }

        public static bool IsValid(SignalStrength value, TimeSpan? currentTime = null,
            TimeSpan? validTimeSpan = null)
        {
            // Valid means not null and younger than the window. For example, with the default 10 s
            // window, a reading stamped at 100 s is valid at 109 s but not at 110 s.
            return value != null && (currentTime ?? Clock.Now) - value.Timestamp <
                   (validTimeSpan ?? DefaultValidTimeSpan);
        }

        /// <summary>
        /// This field is public and mutable, so changing it affects every IsValid call that passes
        /// no window.
        /// </summary>
        public static TimeSpan DefaultValidTimeSpan = TimeSpan.FromSeconds(10);
        
        public static int ConvertSignalStrengthToPercent(int rssi)
        {
            // Steps go from the strongest reading down. For example, -60 fails every check down to
            // -57 and matches -64, giving 60. Anything below -89 gives 0.
            if (rssi >= -20)
            {
                return 100;
            }

            if (rssi >= -40)
            {
                return 90;
            }

            if (rssi >= -51)
            {
                return 80;
            }

            if (rssi >= -57)
            {
                return 70;
            }

            if (rssi >= -64)
            {
                return 60;
            }

            if (rssi >= -70)
            {
                return 50;
            }

            if (rssi >= -75)
            {
                return 40;
            }

            if (rssi >= -85)
            {
                return 20;
            }

            if (rssi >= -89)
            {
                return 10;
            }

            return 0;
        }
    }
}
