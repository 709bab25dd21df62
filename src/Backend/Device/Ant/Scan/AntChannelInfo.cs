/*
 * Describes one ANT channel seen during a scan. The constructor takes a channel id, one received
 * data page and an optional RSSI. It fills attributes and source types from the device type, then
 * refines them and the identity fields from the parsed page, and finally builds a model
 * identification and a display name. One page rarely carries everything, so Merge folds a later
 * advertisement for the same channel into a new instance. That instance unions the capabilities of
 * both and keeps the newest known identity values. CreateDeviceInfo hands the gathered result to
 * AntDeviceInfoHelper.
 */
using Sydenor.Backend.Device.Ant.BikePower;
using Sydenor.Backend.Device.Ant.BikePower.Ctf;
using Sydenor.Backend.Device.Ant.Cadence;
using Sydenor.Backend.Device.Ant.Extensions;
using Sydenor.Backend.Device.Ant.FitnessEquipment;
using Sydenor.Backend.Device.Ant.HeartRate;
using Sydenor.Backend.Device.Ant.HwInterface;
using Sydenor.Backend.Device.Ant.Speed;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Scan;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Settings;
using PeldaRia.Scripts.Utils;
using Sydenor.UI.Device;
using NLog;
using PeldaRia.Logging;
using PeldaRia.Utils;
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Device.Ant.Scan
{
    public class AntChannelInfo : IAdvertisementInfo
    {
    private static readonly ILogger Log = SydenorLogger.GetLogger();
    /// <summary>
    /// True only when debug logging is on and either adapter debug setting is set.
    /// GetAttributesAndSourceTypes uses it to choose between warning on every unknown device type
    /// and warning once per app.
    /// </summary>
    private static bool Debug => Log.IsDebugEnabled && (AppConfig.DebugDeviceAdapter || AppConfig.DebugAntAdapter);

        /// <summary>
        /// Filled from the channel type, then from page parsing, and in a merge as the union of
        /// both inputs. The set drops duplicates, so adding Cadence from the channel type and again
        /// from a page leaves one entry.
        /// </summary>
        public readonly HashSet<SydenorAttribute> SupportedAttributes = new HashSet<SydenorAttribute>();

        public AntChannelInfo(AntChannelId channelId, byte[] data, Rssi? rssi)
        {
            this.ChannelId = channelId;
            // A missing RSSI is stored as 0.
            this.Rssi = rssi?.Value ?? 0;

            // This must run before ParseData, because it assigns SupportedDeviceSourceTypes
            // outright while ParseData ORs flags into it. In the other order the flags from the
            // page would be overwritten.
            AddSupportedAttributesByChannelId();
            ParseData(data);

            // SetModelIdentification reads the three fields set by ParseData. UpdateName reads
            // ModelIdentification, so these two steps must keep this order.
            SetModelIdentification();

            UpdateName();
        }

        private AntChannelInfo(AntChannelInfo oldInfo, AntChannelInfo newInfo)
        {
            // Merge does not compare channels itself, so merging infos from two different channels
            // fails here with InvalidOperationException.
            if (!oldInfo.ChannelId.Equals(newInfo.ChannelId))
            {
                throw new InvalidOperationException(
                    $"To be able to merge {nameof(AntChannelInfo)}, both object must have same {nameof(oldInfo.ChannelId)} property");
            }

            this.ChannelId = newInfo.ChannelId;
            // RSSI always comes from the newer info, not from whichever is stronger.
            this.Rssi = newInfo.Rssi;
            // Flags are ORed so a capability learned from either page is kept. For example,
            // SetTargetPower from the old info and SetSimParameters from the new one give both.
            this.SupportedCommands = oldInfo.SupportedCommands | newInfo.SupportedCommands;
            this.SupportedDeviceSourceTypes = oldInfo.SupportedDeviceSourceTypes | newInfo.SupportedDeviceSourceTypes;

            // The newer value wins when it is non-null, otherwise the older one is kept. For
            // example, old Manufacturer plus new ModelNumber and HwNumber give all three.
            this.Manufacturer = newInfo.Manufacturer ?? oldInfo.Manufacturer;
            this.ModelNumber = newInfo.ModelNumber ?? oldInfo.ModelNumber;
            this.HwNumber = newInfo.HwNumber ?? oldInfo.HwNumber;

            foreach (SydenorAttribute attribute in oldInfo.SupportedAttributes)
            {
                this.SupportedAttributes.Add(attribute);
            }
            foreach (SydenorAttribute attribute in newInfo.SupportedAttributes)
            {
                this.SupportedAttributes.Add(attribute);
            }

            // This can produce an identification that neither input had alone, once the three
            // identity fields have come from different pages.
            SetModelIdentification();

            UpdateName();
        }

        public AntChannelId ChannelId { get; }
        public string Name { get; private set; }
        public int Rssi { get; }
        public ManufacturerId? Manufacturer { get; private set; }
        public ushort? ModelNumber { get; private set; }
        public byte? HwNumber { get; private set; }
        public ModelIdentification? ModelIdentification { get; private set; }
        public DeviceSourceType SupportedDeviceSourceTypes { get; private set; }
        public CommandType SupportedCommands { get; private set; }

        public override string ToString()
        {
            // Lists the attributes joined by commas, or "None" when the set is empty, followed by
            // the RSSI.
            return $"{(SupportedAttributes.IsNullOrEmpty() ? "None" : string.Join(",", SupportedAttributes))}" + $", rssi: {Rssi}";
        }

        public IAdvertisementInfo Merge(IAdvertisementInfo newInfo)
        {
            // A null update leaves this instance as it is.
            if (newInfo == null)
            {
                return this;
            }

            if (newInfo is AntChannelInfo newAntInfo)
            {
                // Returns a new object and changes neither input.
                return new AntChannelInfo(this, newAntInfo);
            }

            // An advertisement of another type is logged and ignored, and the current info is
            // kept.
            Log.Warn($"{nameof(IAdvertisementInfo)} bad type, should be {nameof(AntChannelInfo)}");
            return this;
        }

        public DeviceInfo CreateDeviceInfo() => AntDeviceInfoHelper.CreateFromAdvInfo(this);

        private void AddSupportedAttributesByChannelId()
        {
            (IEnumerable<SydenorAttribute>, DeviceSourceType) attributesAndType = GetAttributesAndSourceTypes(ChannelId);
            // Item1 is null for an unknown device type, and then no attributes are added.
            if (attributesAndType.Item1 != null)
            {
                foreach (SydenorAttribute att in attributesAndType.Item1)
                {
                    SupportedAttributes.Add(att);
                }
            }

            // This is a plain assignment, not an OR, which is why this method must run before
            // ParseData.
            SupportedDeviceSourceTypes = attributesAndType.Item2;
        }

        private void SetModelIdentification()
        {
            // All three fields are needed. If any is missing, ModelIdentification keeps its
            // previous value, which is null in a fresh instance.
            if (Manufacturer != null && ModelNumber != null && HwNumber != null)
            {
                ModelIdentification = new ModelIdentification
                {
                    RawManufacturerId = (ManufacturerId)Manufacturer,
                    RawModelNumber = (ushort)ModelNumber,
                    RawHwRevision = (byte)HwNumber
                };
            }
        }

        private void UpdateName()
        {
            // Both values are null when there is no model identification yet, so the name may be
            // composed without a model.
            string modelName = this.ModelIdentification?.Model();
            string manufacturer = this.ModelIdentification?.Manufacturer();
            // The manufacturer name falls back from the identification, to the raw manufacturer
            // id's text, to "Ant".
            if (manufacturer == null)
            {
                manufacturer = Manufacturer?.ManufacturerToString() ?? "Ant";
            }

            Name = AntDeviceInfoHelper.ComposeName(modelName, manufacturer, ChannelId.DeviceNumber);
        }

        private static (IEnumerable<SydenorAttribute>, DeviceSourceType) GetAttributesAndSourceTypes
            (AntChannelId id)
        {
            switch (id.DeviceTypeId)
            {
                case AntDeviceType.HeartRate:
                    return (new[] { SydenorAttribute.HeartRate }, DeviceSourceType.HeartRate);
                case AntDeviceType.FitnessEquipment:
                    // Fitness equipment starts with no source types. They are added in ParseData
                    // from the FE data pages that are actually received.
                    return (new[] { SydenorAttribute.Power, SydenorAttribute.Speed }, 0);
                case AntDeviceType.SpeedOnly:
                    return (new[] { SydenorAttribute.Speed }, DeviceSourceType.CyclingSpeedToPower);
                case AntDeviceType.CadenceOnly:
                    return (new[] { SydenorAttribute.Cadence }, DeviceSourceType.CyclingCadence);
                case AntDeviceType.SpeedAndCadence:
                    return (new[] { SydenorAttribute.Cadence, SydenorAttribute.Speed },
                        DeviceSourceType.CyclingCadence | DeviceSourceType.CyclingSpeedToPower);
                case AntDeviceType.BikePower:
                    return (new[] { SydenorAttribute.Power }, DeviceSourceType.CyclingPower);
                case AntDeviceType.StrideSpeedAndDistance:
                    return (new[] { SydenorAttribute.Cadence, SydenorAttribute.Speed },
                        DeviceSourceType.RunningSpeed | DeviceSourceType.RunningCadence);
                default:
                    // In debug mode every unknown type is warned about. Otherwise OncePerApp is
                    // keyed on the type, and the null-conditional call writes nothing when it
                    // returns null.
                    if (Debug)
                    {
                        Log.Warn($"Unknown ANT device type: {id.DeviceTypeId}");
                    }
                    else
                    {
                        Log.OncePerApp("UnknownAntDeviceType", id.DeviceTypeId)
                            ?.Warn($"Unknown ANT device type: {id.DeviceTypeId}");
                    }
                    // A null attribute list and zero source types;
                    // AddSupportedAttributesByChannelId checks for the null.
                    return (null, 0);
            }
        }

        private void ParseData(byte[] data)
        {
            BasePageValue pageValue;
            // ArgumentOutOfRangeException derives from ArgumentException, so it is caught here
            // too. On failure the method returns early and only the channel-type defaults remain.
            try
            {
                pageValue = AntPlusPageFactory.ParsePage(ChannelId.DeviceTypeId, data);
            }
            catch (ArgumentException exception)
            {
                // The once-per-app key includes the message, channel and manufacturer, so each
                // distinct failure per device is logged once together with the raw bytes in hex.
                Log.OncePerApp("AntPlusPageFactory", exception.Message, this.ChannelId, this.Manufacturer)?.Warn(exception, $"Device {ChannelId}, {Manufacturer}: {exception.Message}, {data.ToHexString()}");
                return;
            }

            // Each instance parses a single page, so at most one branch runs per construction.
            // Capabilities from several pages build up only through Merge.
            switch (pageValue)
            {
                case HeartRateManufacturerPageValue manPage:
                    this.Manufacturer = manPage.RawManufacturerId;
                    break;
                case HeartRateProductInfoPageValue prodPage:
                    this.ModelNumber = prodPage.ProductInfo.ModelNumber;
                    this.HwNumber = prodPage.ProductInfo.HwNumber;
                    break;
                case GeneralFeDataPageValue generalFePage:
                    // Heart rate is added only when the FE page actually reports a value.
                    if (generalFePage.HeartRate != null)
                    {
                        SupportedAttributes.Add(SydenorAttribute.HeartRate);
                        SupportedDeviceSourceTypes |= DeviceSourceType.HeartRate;
                    }
                    break;
                // Stationary-bike and trainer pages mark power and controllable support whether or
                // not cadence is present. Only cadence depends on the page content.
                case LegacyStationaryBikeFePageValue stationaryFePage:
                    if (stationaryFePage.Cadence != null)
                    {
                        SupportedAttributes.Add(SydenorAttribute.Cadence);
                        SupportedDeviceSourceTypes |= DeviceSourceType.CyclingCadence;
                    }
                    SupportedDeviceSourceTypes |= DeviceSourceType.CyclingPower;
                    SupportedDeviceSourceTypes |= DeviceSourceType.CyclingControllable;
                    break;
                case BikeTrainerFePageValue trainerFePage:
                    if (trainerFePage.Cadence != null)
                    {
                        SupportedAttributes.Add(SydenorAttribute.Cadence);
                        SupportedDeviceSourceTypes |= DeviceSourceType.CyclingCadence;
                    }
                    SupportedDeviceSourceTypes |= DeviceSourceType.CyclingPower;
                    SupportedDeviceSourceTypes |= DeviceSourceType.CyclingControllable;
                    break;
                // The capabilities page changes only the supported commands, never attributes or
                // source types.
                case FeCapabilitiesPageValue capabilitiesFePage:
                    if (capabilitiesFePage.Capabilities.Has(FeCapabilitiesFlags.TargetPowerSupport))
                    {
                        SupportedCommands |= CommandType.SetTargetPower;
                    }
                    if (capabilitiesFePage.Capabilities.Has(FeCapabilitiesFlags.SimulationModeSupport))
                    {
                        SupportedCommands |= CommandType.SetSimParameters;
                    }
                    break;
                case PowerOnlyMainDataPageValue powerFePage:
                    if (powerFePage.Cadence != null)
                    {
                        SupportedAttributes.Add(SydenorAttribute.Cadence);
                        SupportedDeviceSourceTypes |= DeviceSourceType.CyclingCadence;
                    }
                    SupportedDeviceSourceTypes |= DeviceSourceType.CyclingPower;
                    break;
                case WheelTorqueMainDataPageValue wheelTorqueFePage:
                    if (wheelTorqueFePage.Cadence != null)
                    {
                        SupportedAttributes.Add(SydenorAttribute.Cadence);
                        SupportedDeviceSourceTypes |= DeviceSourceType.CyclingCadence;
                    }
                    SupportedDeviceSourceTypes |= DeviceSourceType.CyclingPower;
                    // The wheel-torque page also adds the Speed attribute, but no speed source
                    // type.
                    SupportedAttributes.Add(SydenorAttribute.Speed);
                    break;
                case CrankTorqueMainDataPageValue crankTorqueFePage:
                    if (crankTorqueFePage.Cadence != null)
                    {
                        SupportedAttributes.Add(SydenorAttribute.Cadence);
                        SupportedDeviceSourceTypes |= DeviceSourceType.CyclingCadence;
                    }
                    SupportedDeviceSourceTypes |= DeviceSourceType.CyclingPower;
                    break;
                // The CTF page adds cadence without checking the page content.
                case CtfMainDataPageValue ctfPage:
                    SupportedAttributes.Add(SydenorAttribute.Cadence);
                    SupportedDeviceSourceTypes |= DeviceSourceType.CyclingPower | DeviceSourceType.CyclingCadence;
                    break;
                case CadenceManufacturerPageValue manCadencePage:
                    this.Manufacturer = manCadencePage.RawManufacturerId;
                    break;
                case CadenceProductInfoPageValue prodCadencePage:
                    this.ModelNumber = prodCadencePage.ProductInfo.ModelNumber;
                    this.HwNumber = prodCadencePage.ProductInfo.HwNumber;
                    break;
                case SpeedManufacturerPageValue manSpeedPage:
                    this.Manufacturer = manSpeedPage.RawManufacturerId;
                    break;
                case SpeedProductInfoPageValue prodSpeedPage:
                    this.ModelNumber = prodSpeedPage.ProductInfo.ModelNumber;
                    this.HwNumber = prodSpeedPage.ProductInfo.HwNumber;
                    break;
                // This page sets all three identity fields at once, so one such page is enough for
                // SetModelIdentification to succeed.
                case ManufacturerIdentificationPageValue prodIdPage:
                    this.Manufacturer = prodIdPage.RawManufacturerId;
                    this.ModelNumber = prodIdPage.RawModelNumber;
                    this.HwNumber = prodIdPage.RawHwRevision;
                    break;
                // Other page types add nothing beyond the channel-type defaults.
                default:
                    break;
            }
        }
    }
}
