using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Common.Misc.CustomerCare
{
    /// <summary>
    /// How to reach customer care: phone and WhatsApp numbers, and the opening days and hours.
    /// The hours are "HH:mm" in UTC.
    /// </summary>
    public class CustomerCareContactData
    {
        [DataMember(Name = "phone")]
        public List<string> Phone { get; set; } = new List<string>();

        [DataMember(Name = "whatsApp")]
        public List<string> WhatsApp { get; set; } = new List<string>();

        [DataMember(Name = "dayFrom")]
        public DayOfWeek DayFrom { get; set; }

        [DataMember(Name = "dayTo")]
        public DayOfWeek DayTo { get; set; }

        [DataMember(Name = "timeFrom")]
        public string TimeFromUtc { get; set; }

        [DataMember(Name = "timeTo")]
        public string TimeToUtc { get; set; }

        /// <summary>
        /// When the service was last fetched, UTC.
        /// </summary>
        public DateTime FetchedUtc { get; set; }

        /// <summary>
        /// Opening time today in the device's time zone; null when not given or unreadable.
        /// </summary>
        public DateTime? GetLocalTimeFrom()
        {
            return ToLocalToday(TimeFromUtc);
        }

        public DateTime? GetLocalTimeTo()
        {
            return ToLocalToday(TimeToUtc);
        }

        private static DateTime? ToLocalToday(string utcTime)
        {
            if (!TimeSpan.TryParseExact(utcTime, @"hh\:mm", CultureInfo.InvariantCulture, out var time))
            {
                return null;
            }
            return DateTime.SpecifyKind(DateTime.UtcNow.Date + time, DateTimeKind.Utc).ToLocalTime();
        }
    }
}
