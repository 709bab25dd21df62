/*
 * Maps DeviceSourceType values to the strings, localized labels, backend attributes and icon
 * sprites that device screens and analytics use. ToSingleValueList splits a combined value into
 * its individual set members. The analytics helpers run each member through
 * ToSingleAnalyticsValue, then either join the results with commas or return them as a list. The
 * display and icon helpers handle one member at a time. The text helpers return null for values
 * they do not map, while RequiredAttribute and GetIconFilename throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Sydenor.Backend;

using PeldaRia.UI.Util;
using PeldaRia.Utils;

using TMPro;

using UnityEngine;

namespace Sydenor.UI.Device
{
    public static class DeviceSourceTypeExtension
    {
        // Next constants strings as is readed by ga code.
        internal const string DeviceSourceTypeCyclingCadenceGaName = "cycling-cadence";

        internal const string DeviceSourceTypeHeartRateGaName = "heart-rate";

        internal const string DeviceSourceTypeCyclingPowerGaName = "cycling-power";

        internal const string DeviceSourceTypeCyclingSpeedToPowerGaName = "cycling-speed-to-power";

        internal const string DeviceSourceTypeCyclingControllableGaName = "cycling-controllable";

        /// <summary>
        /// Format for Resources paths; GetIconFilename supplies the file name, so CyclingPower
        /// loads "Images/Icons/sensor-power".
        /// </summary>
        private const string IconsPathFormat = "Images/Icons/{0}";
        private const string SensorPowerIconFile = "sensor-power";
        private const string SensorSpeedIconFile = "sensor-speed";
        private const string SensorHeartRateIconFile = "sensor-heartrate";
        private const string SensorCadenceIconFile = "sensor-cadence";
        private const string SensorControllableIconFile = "sensor-controllable";

        internal static string ToAnalyticsValue(this DeviceSourceType thiz)
        {
            // Unlike ToAnalyticsValueList, this keeps empty strings from unmapped members, so such
            // a member still adds an empty comma-separated entry; members appear in the order the
            // value list yields them.
            return string.Join(",",
                ToSingleValueList(thiz)
                    .Select(st => ToSingleAnalyticsValue(st)));
        }

        /// <summary>
        /// Keeps each enumerated value that HasFlag finds set in thiz, and drops None explicitly so
        /// it never appears as a member. A value combining HeartRate and CyclingPower yields those
        /// two members, and None alone yields an empty list. ToList fixes the result once instead
        /// of re-filtering on every enumeration.
        /// </summary>
        internal static IEnumerable<DeviceSourceType> ToSingleValueList(this DeviceSourceType thiz) =>
            EnumUtils<DeviceSourceType>.GetValues()
                .Where(eValue => thiz.HasFlag(eValue) && eValue != DeviceSourceType.None)
                .ToList();

        /// <summary>
        /// Same split as ToAnalyticsValue, but members without an analytics name are dropped
        /// instead of becoming empty entries.
        /// </summary>
        internal static IEnumerable<string> ToAnalyticsValueList(this DeviceSourceType value)
            => ToSingleValueList(value)
                .Select(st => ToSingleAnalyticsValue(st))
                .Where(s => !string.IsNullOrEmpty(s))
                .ToList();

        /// <summary>
        /// Only the five named members map to a name; None, combined values and anything else
        /// return an empty string, which ToAnalyticsValueList filters out.
        /// </summary>
        internal static string ToSingleAnalyticsValue(this DeviceSourceType type)
        {
            string value;
            switch (type)
            {
                case DeviceSourceType.CyclingCadence:
                    value = DeviceSourceTypeCyclingCadenceGaName;
                    break;
                case DeviceSourceType.HeartRate:
                    value = DeviceSourceTypeHeartRateGaName;
                    break;
                case DeviceSourceType.CyclingPower:
                    value = DeviceSourceTypeCyclingPowerGaName;
                    break;
                case DeviceSourceType.CyclingSpeedToPower:
                    value = DeviceSourceTypeCyclingSpeedToPowerGaName;
                    break;
                case DeviceSourceType.CyclingControllable:
                    value = DeviceSourceTypeCyclingControllableGaName;
                    break;
                default:
                    value = string.Empty;
                    break;
            }

            return value;
        }

        public static string DisplayName(this DeviceSourceType type)
        {
            switch (type)
            {
                case DeviceSourceType.CyclingCadence:
                    return I18n.Settings.Get("devicesCadenceSourceLabel");
                case DeviceSourceType.HeartRate:
                    return I18n.Settings.Get("devicesHeartRateSourceLabel");
                case DeviceSourceType.CyclingPower:
                    // The power source is labelled one way on Android and another way on every
                    // other platform.
                    return UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android
                        ? I18n.Settings.Get("smartTrainerPowerMeterOneLine")
                        : I18n.Settings.Get("smartTrainerBikePowerMeterOneLine");
                case DeviceSourceType.CyclingSpeedToPower:
                    return I18n.Settings.Get("classicTrainer");
                case DeviceSourceType.CyclingControllable:
                    return I18n.Settings.Get("devicesControllableSourceLabel");
            }

            // Reached by None, combined values or any other unmapped value, so callers must cope
            // with null text.
            return null;
        }

        public static string DisplayButtonText(this DeviceSourceType type)
        {
            // Heart rate and cadence get the add-sensor label; the three trainer-style sources get
            // the add-trainer label.
            switch (type)
            {
                case DeviceSourceType.HeartRate:
                case DeviceSourceType.CyclingCadence:
                    return I18n.Settings.Get("addSensor");
                case DeviceSourceType.CyclingPower:
                case DeviceSourceType.CyclingSpeedToPower:
                case DeviceSourceType.CyclingControllable:
                    return I18n.Settings.Get("addTrainer");
            }

            // Unmapped values return null, which DeviceSourceViewBase.Clear passes to
            // SetConnectButton, hiding the change button.
            return null;
        }

        public static SydenorAttribute RequiredAttribute(this DeviceSourceType type)
        {
            switch (type)
            {
                case DeviceSourceType.CyclingPower:
                    return SydenorAttribute.Power;

                case DeviceSourceType.CyclingSpeedToPower:
                    return SydenorAttribute.Speed;

                case DeviceSourceType.HeartRate:
                    return SydenorAttribute.HeartRate;

                case DeviceSourceType.CyclingCadence:
                    return SydenorAttribute.Cadence;

                // Controllable sources map to SydenorAttribute.None instead of throwing.
                case DeviceSourceType.CyclingControllable:
                    return SydenorAttribute.None;

                // None and combined values throw instead of mapping to an attribute.
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        public static Sprite IconImage(this DeviceSourceType type)
        {
            var name = GetIconFilename(type);
            // GetIconFilename throws for unmapped types before any load is attempted;
            // Resources.Load returns null if no sprite exists at the path.
            return Resources.Load<Sprite>(string.Format(IconsPathFormat, name));
        }

        private static string GetIconFilename(DeviceSourceType type)
        {
            switch (type)
            {
                case DeviceSourceType.CyclingPower:
                    return SensorPowerIconFile;

                case DeviceSourceType.CyclingSpeedToPower:
                    return SensorSpeedIconFile;

                case DeviceSourceType.HeartRate:
                    return SensorHeartRateIconFile;

                case DeviceSourceType.CyclingCadence:
                    return SensorCadenceIconFile;
                
                case DeviceSourceType.CyclingControllable:
                    return SensorControllableIconFile;
            }

            // Reached for None, combined values or any unmapped value.
            throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }
    }
}
