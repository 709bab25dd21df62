/*
 * Turns one stored PersonalRecordData into a display item by parsing its root id into a record
 * type and its day range into a period, copying the name and value across.
 */
using System;
using Sydenor.Backend.PersonalRecords.Model.DataContainer;

namespace Sydenor.Backend.PersonalRecords.Model
{
    public class PersonalRecordItem
    {
        public PersonalRecordType Type { get; set; }
        public string RootName { get; }
        public Uri IconUri { get; }
        public double Value { get; }
        public PersonalRecordPeriod Period { get; }

        public PersonalRecordItem(PersonalRecordData container)
        {
            // A null container or a missing record throws ArgumentException, the same exception
            // type both Parse calls throw, so callers catch a single type.
            if (container?.Record == null)
                throw new ArgumentException("Couldn't create PersonalRecordItem object, data object contains no record!");

            this.Type = PersonalRecordTypeExtension.Parse(container.RootId);
            this.RootName = container.RootName;
            // An invalid or relative URL leaves IconUri null instead of failing construction.
            if (Uri.TryCreate(container.IconUrl, UriKind.Absolute, out var uri))
            {
                IconUri = uri;
            }

            this.Value = container.Record.Value;
            this.Period = PersonalRecordPeriodExtension.Parse(container.TimeRangeDays);
        }
    }
}
