namespace PeldaRia.Utils.Formatters
{
    /// <summary>
    /// How <see cref="TimeFormatter"/> writes a number of seconds. Examples are for 3725.4 s
    /// (1 h 2 min 5.4 s) unless said otherwise.
    /// </summary>
    public enum TimeFormat
    {
        /// <summary>h:mm:ss, hours always shown: "1:02:05"; 125 s gives "0:02:05".</summary>
        Style1,
        /// <summary>Hours and minutes: "1 h 02 min"; under an hour only minutes: "45 min".</summary>
        Style2,
        /// <summary>m:ss, minutes not wrapped into hours: "62:05"; 434 s gives "7:14".</summary>
        Style3,
        /// <summary>Whole seconds, rounded up, for countdowns: "3726"; 4.2 s gives "5".</summary>
        Style4,
        /// <summary>m:ss.f with tenths: "62:05.4".</summary>
        Style5,
        /// <summary>Time of day HH:mm, hours not wrapped at midnight: "01:02"; 91800 s gives "25:30".</summary>
        Style6,
        /// <summary>Signed gap, m:ss with the sign always shown: "+62:05"; -5 s gives "-0:05".</summary>
        Style12,
        /// <summary>Short gap with tenths: seconds alone under a minute ("5.4"), else m:ss.f.</summary>
        Style13,
        /// <summary>Countdown with days from one day up: "01:02:05"; 2 days more gives "2d 01:02:05".</summary>
        Style14,
        /// <summary>mm:ss, minutes zero-padded and not wrapped: "62:05"; 125 s gives "02:05".</summary>
        Style15,
        /// <summary>Compact: h:mm:ss from an hour up ("1:02:05"), else m:ss ("2:05").</summary>
        Style16
    }
}
