/*
 * Builds ordered lists of BLE service GUIDs, one for each kind of device source: bike cadence,
 * controllable, power and speed, heart rate, and the running kinds. The static constructor reads
 * each AppConfig setting. An empty setting keeps the matching built-in default array. Otherwise
 * FromConfig parses the setting into GUIDs, using FromName for short names and
 * GetDefaultPrioritiesForType to expand the token "all". The results are fixed in get-only
 * properties that GetPrioritiesForAttribute and GetPrioritiesForSourceType return. LogPriorities
 * then writes the overridden lists to the debug log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Settings;
using Sydenor.UI.Device;
using Sydenor.Utils;
using PeldaRia.Logging;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Device.Ble
{
    public static class BleApiPriorities
    {
        /// <summary>
        /// These are the tokens FromName recognises. FromConfig and FromName trim and lower-case
        /// input before matching, so these constants must stay lower-case. "power" and "wahoo" are
        /// synonyms that both map to the cycling power service.
        /// </summary>
        private const string FtmsPriorityString = "ftms";
        private const string HrmPriorityString = "hrm";
        private const string CscPriorityString = "csc";
        private const string RscPriorityString = "rsc";
        private const string CyclingPowerPriorityString = "power";
        private const string CycleOpsPriorityString = "cycleops";
        private const string ElitePriorityString = "elite";
        private const string GymConnectPriorityString = "gymconnect";
        private const string TacxPriorityString = "tacx";
        private const string LorvaVoPriorityString = "lorvavo";
        private const string WahooPriorityString = "wahoo";
        private const string WattbikeAtomPriorityString = "atom";
        private const string WattbikeAtomXPriorityString = "atomx";
        
        /// <summary>
        /// The built-in lists are used when the matching AppConfig setting is empty, and FromConfig
        /// inserts them for the token "all". Callers receive the entries in the order written here.
        /// </summary>
        public static readonly Guid[] DefaultBikeCadencePriorities = {
            BleApi.Services.FitnessMachine,
            BleApi.Services.Csc,
            BleApi.Services.CyclingPower,
            BleApi.Services.TacxFec
        };

        /// <summary>
        /// Only GetPrioritiesForSourceType can return the effective controllable list built from
        /// this default. GetPrioritiesForAttribute has no case for it.
        /// </summary>
        public static readonly Guid[] DefaultBikeControllablePriorities = {
            BleApi.Services.LorvaVoSt,
            BleApi.Services.TacxFec,
            BleApi.Services.FitnessMachine,
            BleApi.Services.EliteTrainers,
            BleApi.Services.CycleOps,
            BleApi.Services.WattbikeAtom,
            BleApi.Services.WattbikeAtomX,
            BleApi.Services.CyclingPower,
        };

        public static readonly Guid[] DefaultBikePowerPriorities = {
            BleApi.Services.CyclingPower,
            BleApi.Services.FitnessMachine,
            BleApi.Services.TacxFec
        };

        /// <summary>
        /// Both lookup methods tie this speed list to DeviceSourceType.CyclingSpeedToPower.
        /// </summary>
        public static readonly Guid[] DefaultBikeSpeedPriorities = {
            BleApi.Services.FitnessMachine,
            BleApi.Services.TacxFec,
            BleApi.Services.Csc,
            BleApi.Services.CyclingPower
        };

        public static readonly Guid[] DefaultHeartRatePriorities = {
            BleApi.Services.HeartRate,
            BleApi.Services.FitnessMachine
        };

        public static readonly Guid[] DefaultRunCadencePriorities = {
            BleApi.Services.Rsc
        };

        public static readonly Guid[] DefaultRunSpeedPriorities = {
            BleApi.Services.Rsc
        };

        /// <summary>
        /// This list and the running-controllable list below are empty. An unset setting for either
        /// yields no services, and "all" for those types adds nothing.
        /// </summary>
        public static readonly Guid[] DefaultRunPowerPriorities = {
        };

        public static readonly Guid[] DefaultRunControllablePriorities = {
        };

        /// <summary>
        /// These are the effective lists. Each is assigned once in the static constructor and has
        /// no setter, so AppConfig changes made after type initialisation are not picked up.
        /// </summary>
        public static Guid[] BikeCadencePriorities { get; }

        public static Guid[] BikeControllablePriorities { get; }

        public static Guid[] BikePowerPriorities { get; }

        public static Guid[] BikeSpeedPriorities { get; }

        public static Guid[] HeartRatePriorities { get; }

        [ObsoleteRunningMode]
        public static Guid[] RunCadencePriorities { get; }

        [ObsoleteRunningMode]
        public static Guid[] RunControllablePriorities { get; }

        [ObsoleteRunningMode]
        public static Guid[] RunPowerPriorities { get; }

        [ObsoleteRunningMode]
        public static Guid[] RunSpeedPriorities { get; }

        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

	    /// <summary>
	    /// Debug output needs both the logger's debug level and the AppConfig.DebugBleAdapter
	    /// switch.
	    /// </summary>
	    private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugBleAdapter;


        /// <summary>
        /// Each list is resolved independently from its own setting. The speed list is parsed with
        /// CyclingSpeedToPower, so "all" there expands to DefaultBikeSpeedPriorities. LogPriorities
        /// runs last because it reads the properties assigned here.
        /// </summary>
        static BleApiPriorities()
        {
            BikeCadencePriorities = string.IsNullOrEmpty(AppConfig.BleBikeCadencePriorities)
                ? DefaultBikeCadencePriorities
                : BleApiPriorities.FromConfig(AppConfig.BleBikeCadencePriorities, DeviceSourceType.CyclingCadence);
            
            BikeControllablePriorities = string.IsNullOrEmpty(AppConfig.BleBikeControllablePriorities)
                ? DefaultBikeControllablePriorities
                : BleApiPriorities.FromConfig(AppConfig.BleBikeControllablePriorities, DeviceSourceType.CyclingControllable);            
            
            BikePowerPriorities = string.IsNullOrEmpty(AppConfig.BleBikePowerPriorities)
                ? DefaultBikePowerPriorities
                : BleApiPriorities.FromConfig(AppConfig.BleBikePowerPriorities, DeviceSourceType.CyclingPower);

            BikeSpeedPriorities = string.IsNullOrEmpty(AppConfig.BleBikeSpeedPriorities)
                ? DefaultBikeSpeedPriorities
                : BleApiPriorities.FromConfig(AppConfig.BleBikeSpeedPriorities, DeviceSourceType.CyclingSpeedToPower);

            HeartRatePriorities = string.IsNullOrEmpty(AppConfig.BleHeartRatePriorities)
                ? DefaultHeartRatePriorities
                : BleApiPriorities.FromConfig(AppConfig.BleHeartRatePriorities, DeviceSourceType.HeartRate);


            RunCadencePriorities = string.IsNullOrEmpty(AppConfig.BleRunCadencePriorities)
                ? DefaultRunCadencePriorities
                : BleApiPriorities.FromConfig(AppConfig.BleRunCadencePriorities, DeviceSourceType.RunningCadence);

            RunControllablePriorities = string.IsNullOrEmpty(AppConfig.BleRunControllablePriorities)
                ? DefaultRunControllablePriorities
                : BleApiPriorities.FromConfig(AppConfig.BleRunControllablePriorities, DeviceSourceType.RunningControllable);

            RunPowerPriorities = string.IsNullOrEmpty(AppConfig.BleRunPowerPriorities)
                ? DefaultRunPowerPriorities
                : BleApiPriorities.FromConfig(AppConfig.BleRunPowerPriorities, DeviceSourceType.RunningPower);

            RunSpeedPriorities = string.IsNullOrEmpty(AppConfig.BleRunSpeedPriorities)
                ? DefaultRunSpeedPriorities
                : BleApiPriorities.FromConfig(AppConfig.BleRunSpeedPriorities, DeviceSourceType.RunningSpeed);

            LogPriorities();
        }

        /// <summary>
        /// The config is split on semicolons, commas and spaces, and each token is trimmed and
        /// lower-cased. Empty tokens are skipped, and only the first occurrence of each GUID is
        /// kept, in input order. For example, "tacx, ftms;TACX" splits into tacx, empty, ftms and
        /// tacx, and returns [TacxFec, FitnessMachine]. A null or empty config returns a new empty
        /// array.
        /// </summary>
        public static Guid[] FromConfig(string config, DeviceSourceType? type = null)
        {
            if (string.IsNullOrEmpty(config)) return new Guid[] { };
            var result = new List<Guid>();
            var services = config.Split(';', ',', ' ').Select(s => s.Trim().ToLower());
            foreach (var service in services)
            {
                if (string.IsNullOrEmpty(service)) continue;

                // "all" appends each default for type that is not already present, then stops the
                // loop, so any later tokens are ignored. For example, "tacx all hrm" with
                // CyclingPower gives [TacxFec, CyclingPower, FitnessMachine], and hrm is never
                // read.
                if (service.Equals("all"))
                {
                    if (!type.HasValue)
                    {
                        // Without a type, the error is logged and the token falls through to the
                        // steps below. FromName returns null for "all" and the Guid constructor
                        // rejects it, so the token adds nothing.
                        Log.Error("DeviceSourceType for all not specified");
                    }
                    else
                    {
                        // GetDefaultPrioritiesForType throws ArgumentOutOfRangeException for a
                        // type it does not list, and that exception is not caught here.
                        foreach (var guid in GetDefaultPrioritiesForType(type.Value))
                        {
                            if (!result.Contains(guid))
                            {
                                result.Add(guid);
                            }
                        }

                        break;
                    }
                }

                // Short names are tried before GUID parsing, and a match skips the parse.
                var serviceGuid = FromName(service);
                if (serviceGuid != null)
                {
                    if (!result.Contains(serviceGuid.Value))
                    {
                        result.Add(serviceGuid.Value);
                    }

                    continue;
                }

                // Any other token must parse as a GUID. A token that does not parse makes the
                // constructor throw, and the empty catch drops it without logging.
                try
                {
                    serviceGuid = new Guid(service);
                    if (!result.Contains(serviceGuid.Value))
                    {
                        result.Add(serviceGuid.Value);
                    }
                }
                catch (Exception)
                {
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// The method trims and lower-cases its own input, so raw text can be passed in. Any
        /// unknown name returns null instead of throwing. Some names, such as gymconnect, map to
        /// services that no default list contains.
        /// </summary>
        public static Guid? FromName(string service)
        {
            switch (service.Trim().ToLower())
            {
                case FtmsPriorityString: return BleApi.Services.FitnessMachine;
                case CycleOpsPriorityString: return BleApi.Services.CycleOps;
                case GymConnectPriorityString: return BleApi.Services.GymConnect;
                case ElitePriorityString: return BleApi.Services.EliteTrainers;
                case TacxPriorityString: return BleApi.Services.TacxFec;
                case LorvaVoPriorityString: return BleApi.Services.LorvaVoSt;
                case WattbikeAtomPriorityString: return BleApi.Services.WattbikeAtom;
                case WattbikeAtomXPriorityString: return BleApi.Services.WattbikeAtomX;
                case HrmPriorityString: return BleApi.Services.HeartRate;
                case CscPriorityString: return BleApi.Services.Csc;
                case RscPriorityString: return BleApi.Services.Rsc;
                case CyclingPowerPriorityString:
                case WahooPriorityString:
                    return BleApi.Services.CyclingPower;
            }

            return null;
        }

        /// <summary>
        /// Only power, speed, cadence and heart rate are mapped, and always to the bike or
        /// heart-rate lists, never the running ones. Any other attribute gets a new empty array.
        /// </summary>
        public static Guid[] GetPrioritiesForAttribute(SydenorAttribute type)
        {
            switch (type)
            {
                case SydenorAttribute.Power:
                    return BikePowerPriorities;
                case SydenorAttribute.Speed:
                    return BikeSpeedPriorities;
                case SydenorAttribute.Cadence:
                    return BikeCadencePriorities;
                case SydenorAttribute.HeartRate:
                    return HeartRatePriorities;
                default:
                    return new Guid[] { };
            }
        }

        /// <summary>
        /// This returns the effective list for each of the nine source types. An unlisted type gets
        /// a new empty array, whereas GetDefaultPrioritiesForType throws for one.
        /// </summary>
        public static Guid[] GetPrioritiesForSourceType(DeviceSourceType type)
        {
            switch (type)
            {
                case DeviceSourceType.CyclingPower:
                    return BikePowerPriorities;
                case DeviceSourceType.CyclingSpeedToPower:
                    return BikeSpeedPriorities;
                case DeviceSourceType.HeartRate:
                    return HeartRatePriorities;
                case DeviceSourceType.CyclingCadence:
                    return BikeCadencePriorities;
                case DeviceSourceType.CyclingControllable:
                    return BikeControllablePriorities;
                case DeviceSourceType.RunningPower:
                    return RunPowerPriorities;
                case DeviceSourceType.RunningSpeed:
                    return RunSpeedPriorities;
                case DeviceSourceType.RunningCadence:
                    return RunCadencePriorities;
                case DeviceSourceType.RunningControllable:
                    return RunControllablePriorities;
                default:
                    return new Guid[] { };
            }
        }

        /// <summary>
        /// This returns the built-in array itself and ignores config. FromConfig uses it to expand
        /// "all".
        /// </summary>
        public static Guid[] GetDefaultPrioritiesForType(DeviceSourceType type)
        {

            switch (type)
            {
                case DeviceSourceType.CyclingPower:
                    return DefaultBikePowerPriorities;
                case DeviceSourceType.CyclingSpeedToPower:
                    return DefaultBikeSpeedPriorities;
                case DeviceSourceType.CyclingCadence:
                    return DefaultBikeCadencePriorities;
                case DeviceSourceType.CyclingControllable:
                    return DefaultBikeControllablePriorities;
                case DeviceSourceType.HeartRate:
                    return DefaultHeartRatePriorities;
                case DeviceSourceType.RunningPower:
                    return DefaultRunPowerPriorities;
                case DeviceSourceType.RunningSpeed:
                    return DefaultRunSpeedPriorities;
                case DeviceSourceType.RunningCadence:
                    return DefaultRunCadencePriorities;
                case DeviceSourceType.RunningControllable:
                    return DefaultRunControllablePriorities;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Only lists whose config setting was non-empty are logged, one GUID per line through
        /// ToLogString, so lists left at their defaults never appear. This must run after the
        /// properties are assigned.
        /// </summary>
        private static void LogPriorities()
        {
            if (Debug)
            {
                if (!string.IsNullOrEmpty(AppConfig.BleBikeControllablePriorities))
                {
                    Log.Debug($"BikeControllablePriorities:\n{string.Join("\n", BikeControllablePriorities.Select(guid => guid.ToLogString()))}");
                }
                
                if (!string.IsNullOrEmpty(AppConfig.BleBikePowerPriorities))
                {
                    Log.Debug($"BikePowerPriorities:\n{string.Join("\n", BikePowerPriorities.Select(guid => guid.ToLogString()))}");
                }

                if (!string.IsNullOrEmpty(AppConfig.BleBikeCadencePriorities))
                {
                    Log.Debug($"BikeCadencePriorities:\n{string.Join("\n", BikeCadencePriorities.Select(guid => guid.ToLogString()))}");
                }

                if (!string.IsNullOrEmpty(AppConfig.BleBikeSpeedPriorities))
                {
                    Log.Debug($"BikeSpeedPriorities:\n{string.Join("\n", BikeSpeedPriorities.Select(guid => guid.ToLogString()))}");
                }

                if (!string.IsNullOrEmpty(AppConfig.BleHeartRatePriorities))
                {
                    Log.Debug($"HeartRatePriorities:\n{string.Join("\n", HeartRatePriorities.Select(guid => guid.ToLogString()))}");
                }

                if (!string.IsNullOrEmpty(AppConfig.BleRunControllablePriorities))
                {
                    Log.Debug($"RunControllablePriorities:\n{string.Join("\n", RunControllablePriorities.Select(guid => guid.ToLogString()))}");
                }

                if (!string.IsNullOrEmpty(AppConfig.BleRunPowerPriorities))
                {
                    Log.Debug(
                        $"RunPowerPriorities:\n{string.Join("\n", RunPowerPriorities.Select(guid => guid.ToLogString()))}");
                }

                if (!string.IsNullOrEmpty(AppConfig.BleRunCadencePriorities))
                {
                    Log.Debug($"RunCadencePriorities:\n{string.Join("\n", RunCadencePriorities.Select(guid => guid.ToLogString()))}");
                }

                if (!string.IsNullOrEmpty(AppConfig.BleRunSpeedPriorities))
                {
                    Log.Debug($"RunSpeedPriorities:\n{string.Join("\n", RunSpeedPriorities.Select(guid => guid.ToLogString()))}");
                }

            }
        }
    }
}
