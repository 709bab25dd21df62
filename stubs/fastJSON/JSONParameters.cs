// Stand-in for fastJSON's JSONParameters (the switches of the fastJSON serializer).
using System;
using System.Collections.Generic;

namespace fastJSON
{
    /// <summary>
    /// Switches of <see cref="JSON"/>. A new instance holds fastJSON's defaults.
    /// </summary>
    public sealed class JSONParameters
    {
        /// <summary>
        /// Writes properties and fields whose value is null (default true); when false they are left out.
        /// </summary>
        public bool SerializeNullValues = true;

        /// <summary>
        /// Writes dates as UTC with a trailing Z and reads them as UTC (default true); when false
        /// dates are written and read as they are, with no zone.
        /// </summary>
        public bool UseUTCDateTime = true;

        /// <summary>
        /// Writes dates with milliseconds (default false).
        /// </summary>
        public bool DateTimeMilliseconds;

        /// <summary>
        /// Writes properties that have no public setter (default false).
        /// </summary>
        public bool ShowReadOnlyProperties;

        /// <summary>
        /// The "$type" extensions of fastJSON (default true). This serializer writes no type
        /// extensions, which is what every caller asks for by setting it to false.
        /// </summary>
        public bool UseExtensions = true;

        /// <summary>
        /// Writes characters outside ASCII as \uXXXX escapes (default true).
        /// </summary>
        public bool UseEscapedUnicode = true;

        /// <summary>
        /// Writes enums as numbers (default false); when false they are written by name.
        /// </summary>
        public bool UseValuesOfEnums;

        /// <summary>
        /// fastJSON's switch for taking enum names from [EnumMember(Value = ...)] (default false).
        /// This serializer always takes them from there when it writes enums by name, which is
        /// what every caller asks for by setting it to true.
        /// </summary>
        public bool UseEnumsMemberAttributeNames;

        /// <summary>
        /// Indentation of ToNiceJSON (default 3).
        /// </summary>
        public byte FormatterIndentSpaces = 3;

        /// <summary>
        /// Members carrying one of these attributes are neither written nor read.
        /// </summary>
        public List<Type> IgnoreAttributes = new List<Type>
        {
            typeof(System.Xml.Serialization.XmlIgnoreAttribute),
            typeof(NonSerializedAttribute)
        };

        /// <summary>
        /// A copy whose changes leave this instance as it is.
        /// </summary>
        public JSONParameters MakeCopy()
        {
            var copy = (JSONParameters)MemberwiseClone();
            copy.IgnoreAttributes = new List<Type>(IgnoreAttributes);
            return copy;
        }
    }
}
