/*
 * Runs a Tacx FE-C trainer over a pair of BLE characteristics: commands are written to one, and
 * data pages arrive as notifications on the other. After discovery it subscribes to the read side,
 * asks for the capabilities page and waits up to five seconds. The capabilities page, a failed
 * request or the timeout each mark capabilities as read, which is what readiness checks. Power and
 * simulation commands first push the user configuration when it has changed, then write only
 * values that differ from what the device is recorded as holding. Those records are updated by
 * write callbacks and by command status pages, and setting one resistance mode clears the other.
 */
using NLog;
using Sydenor.Backend.Device.Ant.FitnessEquipment;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Logging;
using Sydenor.Backend.Device.Tacx;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.Threading;
using PeldaRia.Logging;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using Sydenor.UI.Device;
using System;
using System.Linq;
using System.Threading;
using static Sydenor.Backend.Device.Ble.Extension.BleApiExtension;

namespace Sydenor.Backend.Device.Ble.Tacx
{
    public class TacxFecService : BleService
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Debug logging needs both the logger's debug level and the app setting for this trainer
        /// family.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugBleTacx;

        /// <summary>
        /// Set once capabilities are known or given up on; CheckState returns it, so the service is
        /// not ready before then.
        /// </summary>
        private bool capabilitiesRead = false;

        /// <summary>
        /// Found during discovery and null until then; it is the only characteristic
        /// GetCharacteristicForCommandType hands out.
        /// </summary>
        private BleCharacteristicInfo tacxFecWriteCharacteristic = null;

        /// <summary>
        /// The last user configuration the device acknowledged, compared against a fresh one built
        /// from settings before each command.
        /// </summary>
        private UserConfigurationParams userConfigurationOnDevice = null;

        /// <summary>
        /// At most one of this and the simulation record is non-null after any write response or
        /// status page, because every assignment to one clears the other.
        /// </summary>
        private PowerParams targetPowerOnDevice = null;

        /// <summary>
        /// Slope and wind are tracked separately, and either part may be null while the other is
        /// known.
        /// </summary>
        private ComposedParams<TrackParams, WindParams> targetSimParamsOnDevice = null;

        /// <summary>
        /// Clock time of the last user configuration write attempt, stamped before the write
        /// completes.
        /// </summary>
        private TimeSpan? lastUserConfigurationParamsSend = null;

        /// <summary>
        /// One-shot timer guarding the capabilities request; null when not armed or once
        /// capabilities are handled.
        /// </summary>
        private Timer capabilitiesReadWatchdog = null;

        /// <summary>
        /// Minimum time between user configuration writes, so a pending or failed write is not
        /// repeated on every command.
        /// </summary>
        private readonly TimeSpan commandResendMinGap = TimeSpan.FromSeconds(2);

        public TacxFecService(BleServiceInfo serviceInfo, IDeviceEnvironment settings, IBleHwInterface hwInterface, ServiceStateChanged serviceStateChanged, ServiceCapabilitiesUpdated serviceCapabilitiesUpdated) : base(serviceInfo, settings, hwInterface, serviceStateChanged, serviceCapabilitiesUpdated, FixType.None)
        {
        }

        /// <summary>
        /// The watchdog is disposed here as well, so a pending capabilities timeout cannot fire
        /// after release.
        /// </summary>
        public override void Release()
        {
            base.Release();
            DisposeWatchdog();
        }
        /// <summary>
        /// A null characteristic ends the call with false. Otherwise a changed user configuration
        /// is written in place of the command, and that write's callback takes the pending command
        /// back and runs it through this method again.
        /// </summary>
        public override bool SendCommand(Device.Commands.Command command)
        {
            BleCharacteristicInfo characteristic = CheckServiceCanSendCommand(command);

            if (characteristic == null) return false;

            bool sendUserConfigurationParams = NeedSendUserConfigurationParams();

            // Example: a SetTargetPower of 250 W with changed settings first writes the
            // configuration; once it is acknowledged the stored configuration matches, so the
            // re-sent command takes the power path.
            if (sendUserConfigurationParams == true)
            {
                return ProcessBasicCommand(command, characteristic, CreateUserConfigurationParams, SendUserConfigurationParams);
            }

            switch (command.Type)
            {
                case CommandType.SetTargetPower:
                    // The power is wrapped so it can be compared with the power recorded on the
                    // device.
                    return ProcessBasicCommand<int, PowerParams>(command, characteristic,
                                               (power) => new PowerParams(power),
                                               SendTargetPower);
                case CommandType.SetSimParameters:
                    // Simulation parameters are split into a track part (slope) and a wind part,
                    // each built with the current settings, so they can be written and matched
                    // separately.
                    return ProcessBasicCommand<SimModeParameters, ComposedParams<TrackParams, WindParams>>(command, characteristic,
                                               (simParams) => new ComposedParams<TrackParams, WindParams>(
                                                   new TrackParams(simParams, settings),
                                                   new WindParams(simParams, settings)), SendSimParams);
            }

            // Other command types go to the base service unchanged.
            return base.SendCommand(command);
        }

        /// <summary>
        /// Only power and simulation commands map to a characteristic, both to the FE-C write one;
        /// every other type gets null.
        /// </summary>
        protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
        {
            switch (type)
            {
                case CommandType.SetTargetPower:
                case CommandType.SetSimParameters:
                    return tacxFecWriteCharacteristic;
            }

            return null;
        }

        protected override void CharacteristicsDiscovered(BleResponse<System.Collections.Generic.List<BleCharacteristicInfo>> response)
        {
            // Both characteristics are required; if either is missing the service is marked failed
            // and setup stops.
            tacxFecWriteCharacteristic = response.Data.FirstOrDefault(ch => ch.MatchGuid(BleApi.Characteristics.TacxFecWrite));

            if (tacxFecWriteCharacteristic == null)
            {
                if (Debug)
                    Log.Debug(DeviceLogFormatter.Format(ServiceInfo, $"Missing required TACX FEC write characteristics"));

                State = ServiceState.Failed;

                return;
            }

            BleCharacteristicInfo tacxFecReadCharacteristic = response.Data.FirstOrDefault(ch => ch.MatchGuid(BleApi.Characteristics.TacxFecRead));

            if (tacxFecReadCharacteristic == null)
            {
                if (Debug)
                    Log.Debug(DeviceLogFormatter.Format(ServiceInfo, $"Missing required TACX FEC read characteristics"));

                State = ServiceState.Failed;

                return;
            }

            // The capabilities request is sent only from this subscription's callback, so it
            // cannot go out before notifications are flowing.
            SubscribeCharacteristic(tacxFecReadCharacteristic,
                                    TacxFecReadCharacteristicSubscribed,
                                    TacxFecReadCharacteristicRead,
                                    required: true);
        }

        protected override bool CheckState()
        {
            return capabilitiesRead;
        }

        /// <summary>
        /// Writes the power only when it differs from the recorded target; otherwise the command
        /// completes at once with the recorded power.
        /// </summary>
        private bool SendTargetPower(Device.Commands.Command command, BleCharacteristicInfo characteristic, PowerParams powerParams)
        {
            if (NeedsSendResistance(targetPowerOnDevice, powerParams))
            {
                return WriteControlResistance(characteristic, TacxFactory.SetPowerPacket(powerParams), (hw, info, response) =>
                {
                    // On the write response the new power becomes the recorded target and
                    // simulation state is dropped, since the two modes are tracked as exclusive.
                    targetPowerOnDevice = powerParams;
                    targetSimParamsOnDevice = null;
                    // The pending command is removed before its success action runs.
                    GetAndRemoveCommand(characteristic, command.Type);
                    command.InvokeSuccessAction(targetPowerOnDevice?.Power);
                });
            }
            else
            {
                GetAndRemoveCommand(characteristic, command.Type);
                command.InvokeSuccessAction(targetPowerOnDevice?.Power);
                return true;
            }
        }

        /// <summary>
        /// Built fresh from settings each time, so a settings change shows up as a difference from
        /// the acknowledged configuration.
        /// </summary>
        private UserConfigurationParams CreateUserConfigurationParams()
        {
            return new UserConfigurationParams(settings);
        }

        /// <summary>
        /// Writes with response; only the response callback records the configuration as on the
        /// device.
        /// </summary>
        private bool SendUserConfigurationParams(Device.Commands.Command command, BleCharacteristicInfo characteristic, UserConfigurationParams userConfigurationParams)
        {
            byte[] bytes = TacxFactory.SetUserConfigurationPacket(userConfigurationParams);

            if (Debug)
                Log.Debug(DeviceLogFormatter.Format(characteristic, $"Sending user configuration: {bytes.ToHexString()}"));

            // Stamped before the write, so the two-second gap holds even if the write never
            // completes.
            lastUserConfigurationParamsSend = Clock.Now;

            return WriteCharacteristic(characteristic, bytes, BleCharacteristicWriteType.WriteWithResponse,
            (hw, info, response) =>
            {
                // A new configuration clears both resistance records, so later commands are not
                // matched against values set under the old configuration.
                userConfigurationOnDevice = userConfigurationParams;
                targetPowerOnDevice = null;
                targetSimParamsOnDevice = null;
                SendCommand(GetAndRemoveCommand(characteristic, command.Type)?.Command);
            });
        }

        /// <summary>
        /// Sends at most one packet per call, slope first and then wind. Each write's callback
        /// calls this method again until both recorded parts match the request, and only then is
        /// the command completed. Example: with nothing recorded, a 4% slope request writes the
        /// track page, then the wind page, then reports success.
        /// </summary>
        private bool SendSimParams(Device.Commands.Command command, BleCharacteristicInfo characteristic, ComposedParams<TrackParams, WindParams> simModeParams)
        {
            TrackParams slopeParams = simModeParams.Param1;
            WindParams windParams = simModeParams.Param2;

            if (NeedsSendResistance(targetSimParamsOnDevice?.Param1, slopeParams))
            {
                byte[] packet = TacxFactory.SetSlopePacket(slopeParams);

                if (Debug)
                    Log.Debug(DeviceLogFormatter.Format(characteristic, $"Sending slope params: {packet.ToHexString()}"));

                return WriteControlResistance(characteristic, packet, (hw, info, response) =>
                {
                    targetPowerOnDevice = null;
                    // The wind part already recorded is kept while only the slope is replaced.
                    targetSimParamsOnDevice = new ComposedParams<TrackParams, WindParams>(slopeParams, targetSimParamsOnDevice?.Param2);

                    SendSimParams(command, characteristic, simModeParams);
                });
            }
            else if (NeedsSendResistance(targetSimParamsOnDevice.Param2, windParams))
            {
                byte[] packet = TacxFactory.SetWindPacket(windParams);

                if (Debug)
                    Log.Debug(DeviceLogFormatter.Format(characteristic, $"Sending simulation params: {packet.ToHexString()}"));

                return WriteControlResistance(characteristic, packet, (hw, info, response) =>
                {
                    targetPowerOnDevice = null;
                    targetSimParamsOnDevice = new ComposedParams<TrackParams, WindParams>(
                    targetSimParamsOnDevice?.Param1, windParams);

                    SendSimParams(command, characteristic, simModeParams);
                });
            }
            else
            {
                // Success reports the recorded values, which came from write responses or status
                // pages, not the requested ones.
                RemoveAndInvokeCommandSuccess(command, characteristic, new SimModeParameters(targetSimParamsOnDevice.Param1.Slope, targetSimParamsOnDevice.Param2.Cw));

                return true;
            }
        }

        /// <summary>
        /// Within the gap after a configuration write this returns false even if settings differ,
        /// so commands go ahead. Example: written at 10.0 s, a command at 11.5 s skips the
        /// comparison, and one at 12.5 s compares again.
        /// </summary>
        private bool NeedSendUserConfigurationParams()
        {
            if (lastUserConfigurationParamsSend != null && Clock.Now - lastUserConfigurationParamsSend.Value < commandResendMinGap) return false;

            return !CreateUserConfigurationParams().Equals(userConfigurationOnDevice);
        }

        /// <summary>
        /// Requests the capabilities page through the write characteristic. If the write is
        /// accepted, a five-second one-shot watchdog is armed; otherwise capabilities fail at once.
        /// </summary>
        private void TacxFecReadCharacteristicSubscribed(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse response)
        {
            if (WriteCharacteristicRaw(tacxFecWriteCharacteristic, TacxFactory.RequestPagePacket(FePage.FeCapabilitiesPage0X36), BleCharacteristicWriteType.WriteWithResponse,
                                       RequestCapabilitiesCallback))
            {
                capabilitiesReadWatchdog = new Timer(new UITimerCallbackMonitor(o =>
                {
                    // A null field means capabilities were already handled and the timer disposed,
                    // so a late firing does nothing.
                    if (capabilitiesReadWatchdog == null) return;
                    TacxFecCapabilitiesFailed("Read timer elapsed");
                }), null, TimeSpan.FromSeconds(5), Timeout.InfiniteTimeSpan);
            }
            else
            {
                TacxFecCapabilitiesFailed("Send command failed");
            }
        }

        /// <summary>
        /// Only a failed write is handled here; on success the capabilities page arrives later as a
        /// notification.
        /// </summary>
        private void RequestCapabilitiesCallback(IBleHwInterface hw, BleCharacteristicInfo info, BleResponse<BleCharacteristicWriteType> bleResponse)
        {
            if (!CheckCharacteristicWroteResponse(info, bleResponse))
            {
                TacxFecCapabilitiesFailed(bleResponse.Error.ToString());
            }
        }

        /// <summary>
        /// Failure is not fatal: both power and simulation commands are added as supported, and the
        /// service can still become ready.
        /// </summary>
        private void TacxFecCapabilitiesFailed(string errorMessage)
        {
            Log.Warn(DeviceLogFormatter.Format(ServiceInfo, $"Read capabilities failed: {errorMessage}"));

            SetCapabilitiesRead(CommandType.SetTargetPower | CommandType.SetSimParameters);

            return;
        }

        /// <summary>
        /// Decodes each notification into a TacxValue, publishes it, then acts on its page; a
        /// response that does not check out ends the handler before anything is published.
        /// </summary>
        private void TacxFecReadCharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            if (CheckCharacteristicResponse(characteristic, response, (info, bleResponse) => new TacxValue(bleResponse.Data), out TacxValue value) != CommandResponseCode.Success) return;

            InvokeCharacteristicChanged(value);

            switch (value.FePageValue)
            {
                // Heart rate and speed are recorded only when present, and each recorded value
                // first registers its attribute and source as a capability.
                case GeneralFeDataPageValue general:
                    if (general.HeartRate != null)
                    {
                        CheckAndAddCapabilities(SydenorAttribute.HeartRate, DeviceSourceType.HeartRate);
                        RecordValue(SydenorAttribute.HeartRate, general.HeartRate.Value);
                    }

                    if (general.Speed != null)
                    {
                        CheckAndAddCapabilities(SydenorAttribute.Speed, DeviceSourceType.CyclingSpeedToPower);
                        RecordValue(SydenorAttribute.Speed, general.Speed.Value);
                    }

                    break;
                // Each support flag adds one command; SetCapabilitiesRead marks the service ready
                // even when neither flag is set.
                case FeCapabilitiesPageValue capabilities:
                    CommandType newCommands = CommandType.None;

                    if (capabilities.Capabilities.HasFlag(FeCapabilitiesFlags.TargetPowerSupport))
                        newCommands |= CommandType.SetTargetPower;

                    if (capabilities.Capabilities.HasFlag(FeCapabilitiesFlags.SimulationModeSupport))
                        newCommands |= CommandType.SetSimParameters;

                    SetCapabilitiesRead(newCommands);

                    break;
                // Command status pages update what the device is recorded as holding.
                case CommandStatusFePageValue commandStatus:
                    HandleCommandStatusResponse(commandStatus);
                    break;
                // Legacy bike and trainer pages feed power and cadence the same way.
                case LegacyStationaryBikeFePageValue legacyStationaryBike:
                    if (legacyStationaryBike.InstantPower != null)
                    {
                        CheckAndAddCapabilities(SydenorAttribute.Power, DeviceSourceType.CyclingPower);
                        RecordValue(SydenorAttribute.Power, legacyStationaryBike.InstantPower.Value);
                    }

                    if (legacyStationaryBike.Cadence != null)
                    {
                        CheckAndAddCapabilities(SydenorAttribute.Cadence, DeviceSourceType.CyclingCadence);
                        RecordValue(SydenorAttribute.Cadence, legacyStationaryBike.Cadence.Value);
                    }

                    break;
                case BikeTrainerFePageValue bikeTrainer:
                    if (bikeTrainer.InstantPower != null)
                    {
                        CheckAndAddCapabilities(SydenorAttribute.Power, DeviceSourceType.CyclingPower);
                        RecordValue(SydenorAttribute.Power, bikeTrainer.InstantPower.Value);
                    }

                    if (bikeTrainer.Cadence != null)
                    {
                        CheckAndAddCapabilities(SydenorAttribute.Cadence, DeviceSourceType.CyclingCadence);
                        RecordValue(SydenorAttribute.Cadence, bikeTrainer.Cadence.Value);
                    }

                    break;
                // These pages are recognised but not used.
                case GeneralSettingsFePageValue generalSettings:
                    break;

                case TrainerTorqueFePageValue trainerTorque:
                    break;

                case ManufacturerIdentificationPageValue manufacturerIdentification:
                    break;

                case ProductInformationPageValue productInformation:
                    break;

                // A null page value is ignored quietly; only non-null unrecognised pages are
                // logged.
                case null:
                    break;
                default:
                    if (Debug)
                        Log.Debug(DeviceLogFormatter.Format(characteristic, $"Unknown page: {value.FePageValue.Page}"));
                    break;
            }
        }

        /// <summary>
        /// Commands are added and the flag is set before the state is re-evaluated, since
        /// CheckState reads the flag. The watchdog is no longer needed once this runs.
        /// </summary>
        private void SetCapabilitiesRead(CommandType newCommands)
        {
            AddSupportedCommand(newCommands);

            capabilitiesRead = true;

            DisposeWatchdog();

            CheckAndSetState();
        }

        private void DisposeWatchdog()
        {
            capabilitiesReadWatchdog?.Dispose();
            capabilitiesReadWatchdog = null;
        }

        /// <summary>
        /// Only a Pass status changes state. The echoed last command decides which record takes the
        /// device's reported values, and each case clears the other mode as the write callbacks do.
        /// </summary>
        private void HandleCommandStatusResponse(CommandStatusFePageValue value)
        {
            if (value.CommandStatus == CommandStatus.Pass)
            {
                switch (value.LastCommandId)
                {
                    case FePage.TargetPowerControlPage0X31:
                        targetPowerOnDevice = value.TargetPower;
                        targetSimParamsOnDevice = null;
                        break;
                    case FePage.WindResistanceControlPage0X32:
                        targetPowerOnDevice = null;
                        targetSimParamsOnDevice = new ComposedParams<TrackParams, WindParams>(targetSimParamsOnDevice?.Param1, value.WindParams);
                        break;
                    case FePage.TrackResistanceControlPage0X33:
                        targetPowerOnDevice = null;
                        targetSimParamsOnDevice = new ComposedParams<TrackParams, WindParams>(value.TargetTrack, targetSimParamsOnDevice?.Param2);
                        break;
                }
            }
        }
    }
}
