/*
 * Connects to a BLE fitness machine and drives it. Characteristic discovery starts the feature
 * read and the status and indoor bike data subscriptions. The feature result advertises
 * capabilities and supported commands, then subscribes the control point. Power and simulation
 * commands become control point writes, preceded by a control request and, when required, a start
 * or resume. The control point response handler re-sends the pending command after each of these
 * preliminary steps. The device's current target power or slope is cached from control point
 * responses and status notifications, and an update to one mode clears the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Logging;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.IO;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    /// <summary>
    /// Service for one fitness machine, with state that only grows through asynchronous BLE
    /// callbacks until CheckState reports ready.
    /// </summary>
    public class FtmsService : BleService
    {
        private static readonly NLog.ILogger Log = PeldaRia.Logging.SydenorLogger.GetLogger();

        /// <summary>
        /// Stays null when the device does not expose a control point; CheckState then does not
        /// wait for its subscription.
        /// </summary>
        private BleCharacteristicInfo controlPointCharacteristic;
        /// <summary>
        /// Optional like the control point; when present, readiness waits for its subscription.
        /// </summary>
        private BleCharacteristicInfo statusCharacteristic;

        /// <summary>
        /// Set only after the feature read succeeds; readiness requires it.
        /// </summary>
        private bool featureRead;
        private bool indoorBikeDataSubscribed;
        private bool controlPointSubscribed;
        private bool statusSubscribed;

        /// <summary>
        /// Set by a successful RequestControl response and cleared by a ControlPermissionLost
        /// status, so the next power or simulation command requests control again.
        /// </summary>
        private bool resistanceControlGranted;
        /// <summary>
        /// Consulted only when RequiresStartTrainingSession is true; set by any StartOrResume
        /// response, even a failed one, and cleared when control is lost.
        /// </summary>
        private bool trainingSessionStarted;

        /// <summary>
        /// Last target power known to be on the device; compared with new params to skip redundant
        /// writes, and nulled whenever a slope target is recorded.
        /// </summary>
        private PowerParams targetPowerOnDevice;
        /// <summary>
        /// Last slope target known to be on the device; nulled whenever a power target is recorded.
        /// </summary>
        private SlopeParams targetSlopeOnDevice;

        /// <summary>
        /// Starts as write-with-response and switches permanently to write-without-response after
        /// the first failed RequestControl write; later control point writes use the new type too.
        /// </summary>
        private BleCharacteristicWriteType controlPointWriteType = BleCharacteristicWriteType.WriteWithResponse;

        /// <summary>
        /// Verbose FTMS logging needs both the logger's debug level and the app setting.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugBleFtms;

        internal FtmsService(BleServiceInfo service, IDeviceEnvironment settings, IBleHwInterface hwInterface, ServiceStateChanged serviceStateChanged, ServiceCapabilitiesUpdated serviceCapabilitiesUpdated, FixType fixesToApply)
            : base(service, settings, hwInterface, serviceStateChanged, serviceCapabilitiesUpdated, fixesToApply)
        {
        }

        /// <summary>
        /// Ready once features are read and bike data is subscribed; status and control point
        /// subscriptions count only when those characteristics exist.
        /// </summary>
        protected override bool CheckState()
        {
            return featureRead && indoorBikeDataSubscribed
                && (statusCharacteristic == null || statusSubscribed)
                && (controlPointCharacteristic == null || controlPointSubscribed);
        }

        /// <summary>
        /// When true, simulation commands send StartOrResume once before the first slope write
        /// after control is granted.
        /// </summary>
        internal bool RequiresStartTrainingSession { get; set; }

        /// <summary>
        /// Each call sends at most one step. For SetSimParameters without control: RequestControl
        /// goes out, its granted response re-sends the command, StartOrResume goes out if required,
        /// its response re-sends it again, and only then the slope packet is written.
        /// </summary>
        public override bool SendCommand(Command command)
        {
            // Null means the command cannot go out now, and false is returned without sending
            // anything.
            var characteristic = CheckServiceCanSendCommand(command);
            if (characteristic == null)
            {
                return false;
            }

            switch (command.Type)
            {
                case CommandType.SetTargetPower:
                    if (!resistanceControlGranted)
                    {
                        // The power command is not written yet; CheckControlGrantedResponse
                        // re-sends it once the device grants control.
                        return ProcessBasicCommand(command, characteristic, SendRequestControl);
                    }

                    return ProcessBasicCommand<int, PowerParams>(command, characteristic, power => new PowerParams(power), SendTargetPower);

                case CommandType.SetSimParameters:
                    if (!resistanceControlGranted)
                    {
                        return ProcessBasicCommand(command, characteristic, SendRequestControl);
                    }

                    // Control is already granted here, so a start or resume is the only remaining
                    // preliminary step.
                    if (RequiresStartTrainingSession && !trainingSessionStarted)
                    {
                        return ProcessBasicCommand(command, characteristic, SendStartOrResume);
                    }

                    // The command's SimModeParameters are turned into SlopeParams using the device
                    // settings before the slope write.
                    return ProcessBasicCommand<SimModeParameters, SlopeParams>(command, characteristic, simParams => new SlopeParams(simParams, settings), SendTargetSlope);


                case CommandType.RequestFtmsControl:
                    if (!resistanceControlGranted)
                    {
                        // A RequestFtmsControl command completes in CheckControlGrantedResponse
                        // with a success action instead of being re-sent.
                        return ProcessBasicCommand(command, characteristic, SendRequestControl);
                    }

                    // Ignore received commands when control is granted
                    return false;
            }

            // Types not handled above, such as SetCircumference and SetTargetInclination, go to
            // the base implementation.
            return base.SendCommand(command);
        }

        /// <summary>
        /// All FTMS commands share the control point; other types get null.
        /// </summary>
        protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
        {
            switch (type)
            {
                case CommandType.SetTargetPower:
                case CommandType.SetSimParameters:
                case CommandType.SetCircumference:
                case CommandType.RequestFtmsControl:
                    return controlPointCharacteristic;
            }

            return null;
        }

        /// <summary>
        /// Without indoor bike data the service is marked Failed and nothing is read or subscribed.
        /// </summary>
        protected override void CharacteristicsDiscovered(BleResponse<List<BleCharacteristicInfo>> response)
        {
            if (!response.Data.Any(ch => ch.MatchGuid(BleApi.Characteristics.IndoorBikeData)))
            {
                State = ServiceState.Failed;
                return;
            }

            response.Data.ForEach(characteristic =>
            {
                if (characteristic.MatchGuid(BleApi.Characteristics.FitnessMachineFeature))
                {
                    // The feature read also triggers the control point subscription, so command
                    // support is known before commands can flow.
                    ReadCharacteristic(characteristic, FeatureCharacteristicRead);
                }
                else if (characteristic.MatchGuid(BleApi.Characteristics.FitnessMachineControlPoint))
                {
                    // Only stored here; its subscription waits for FeatureCharacteristicRead.
                    controlPointCharacteristic = characteristic;
                }
                else if (characteristic.MatchGuid(BleApi.Characteristics.FitnessMachineStatus))
                {
                    statusCharacteristic = characteristic;
                    SubscribeCharacteristic(characteristic, StatusCharacteristicSubscribed, StatusCharacteristicRead, true);
                }
                else if (characteristic.MatchGuid(BleApi.Characteristics.IndoorBikeData))
                {
                    SubscribeCharacteristic(characteristic, IndoorBikeDataCharacteristicSubscribed, BikeDataCharacteristicRead, true);
                }
            });
        }

        /// <summary>
        /// Writes the one-byte RequestControl opcode; the grant or denial arrives later as a
        /// control point indication.
        /// </summary>
        private bool SendRequestControl(BleCharacteristicInfo characteristic)
        {
            var writer = new MemoryStreamWriter();
            writer.Write((byte)ControlPointOpCode.RequestControl);

            return WriteCharacteristicRaw(characteristic, writer.GetBytes(), controlPointWriteType,
                delegate(IBleHwInterface source, BleCharacteristicInfo info, BleResponse<BleCharacteristicWriteType> response)
                {
                    if (!response.IsSuccess)
                    {
                        // Only the first failure switches the write type; later failures keep
                        // write-without-response and are only logged.
                        if (controlPointWriteType == BleCharacteristicWriteType.WriteWithResponse)
                        {
                            Log.Info(DeviceLogFormatter.Format(ServiceInfo, "Try to switch to write without response"));
                            controlPointWriteType = BleCharacteristicWriteType.WriteWithoutResponse;
                        }

                        // Logs the error at most once per app for each combination of service,
                        // write type and error.
                        Log.OncePerApp(ServiceInfo, controlPointWriteType, response.Error)
                            ?.Error(DeviceLogFormatter.Format(ServiceInfo, response.Error.ToString()));
                    }
                });
        }

        /// <summary>
        /// Writes the one-byte StartOrResume opcode without a write callback; its result arrives
        /// through ControlPointCharacteristicRead.
        /// </summary>
        private bool SendStartOrResume(BleCharacteristicInfo characteristic)
        {
            var writer = new MemoryStreamWriter();
            writer.Write((byte)ControlPointOpCode.StartOrResume);

            return WriteCharacteristic(characteristic, writer.GetBytes(), controlPointWriteType, null);
        }

        /// <summary>
        /// When NeedsSendResistance reports no change from the device's current target, nothing is
        /// written. The pending command is removed here, because no response will arrive, and it
        /// succeeds with the cached power, which may be null.
        /// </summary>
        private bool SendTargetPower(Command command, BleCharacteristicInfo characteristic, PowerParams powerParams)
        {
            if (this.NeedsSendResistance(targetPowerOnDevice, powerParams))
            {
                return WriteControlResistance(characteristic, FtmsFactory.SetPowerPacket(powerParams), controlPointWriteType);
            }

            GetAndRemoveCommand(characteristic, command.Type);
            command.InvokeSuccessAction(targetPowerOnDevice?.Power);

            return true;
        }

        /// <summary>
        /// Same skip logic as SendTargetPower. On a skip, success reports the slope and wind
        /// coefficient already on the device.
        /// </summary>
        private bool SendTargetSlope(Command command, BleCharacteristicInfo characteristic, SlopeParams slopeParams)
        {
            if (this.NeedsSendResistance(targetSlopeOnDevice, slopeParams))
            {
                return WriteControlResistance(characteristic, FtmsFactory.SetSlopePacket(slopeParams), controlPointWriteType);
            }

            GetAndRemoveCommand(characteristic, command.Type);
            command.InvokeSuccessAction(SimModeParamsOnDevice());

            return true;
        }

        /// <summary>
        /// Each subscription callback sets its flag and re-evaluates readiness; the response itself
        /// is not inspected.
        /// </summary>
        private void ControlPointCharacteristicSubscribed(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse response)
        {
            controlPointSubscribed = true;
            CheckAndSetState();
        }

        private void StatusCharacteristicSubscribed(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse response)
        {
            statusSubscribed = true;
            CheckAndSetState();
        }

        private void IndoorBikeDataCharacteristicSubscribed(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse response)
        {
            indoorBikeDataSubscribed = true;
            CheckAndSetState();
        }

        /// <summary>
        /// A failed read or decode marks the service Failed. On success it registers capabilities
        /// and supported commands, sets featureRead, and only then subscribes the control point.
        /// </summary>
        private void FeatureCharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            if (CheckCharacteristicResponse(characteristic, response, (info, bleResponse) => new FeatureValue(response.Data), out var feature)
                != CommandResponseCode.Success)
            {
                State = ServiceState.Failed;
                return;
            }

            // Speed is registered whatever the feature bits say; bike data can still register it
            // later.
            CheckAndAddCapabilities(SydenorAttribute.Speed, DeviceSourceType.CyclingSpeedToPower, false);

            if (feature.SupportsPower)
            {
                CheckAndAddCapabilities(SydenorAttribute.Power, DeviceSourceType.CyclingPower, false);
            }

            if (feature.SupportsCadence)
            {
                CheckAndAddCapabilities(SydenorAttribute.Cadence, DeviceSourceType.CyclingCadence, false);
            }

            if (feature.SupportsHeartRate)
            {
                CheckAndAddCapabilities(SydenorAttribute.HeartRate, DeviceSourceType.HeartRate, false);
            }

            // Flags accumulate by OR; a device supporting target power and simulation gets
            // SetTargetPower | SetSimParameters.
            var command = CommandType.None;

            if (feature.SupportsSetWheelCircumference)
            {
                command |= CommandType.SetCircumference;
            }

            if (feature.SupportsTargetPower)
            {
                command |= CommandType.SetTargetPower;
            }

            if (feature.SupportsBikeSimulation)
            {
                command |= CommandType.SetSimParameters;
            }

            if (feature.SupportsInclination)
            {
                command |= CommandType.SetTargetInclination;
            }

            // Warns when exactly one of power or simulation mode is supported.
            if (feature.SupportsTargetPower != feature.SupportsBikeSimulation)
            {
                Log.WarnOncePerAppOrDebug(null, Debug, () =>
                       DeviceLogFormatter.Format(
                           characteristic,
                           $"Supports power: {feature.SupportsTargetPower}, " +
                           $"slope: {feature.SupportsBikeSimulation}"),
                       characteristic, "SupportsOnlyPowerOrSlopeMode");
            }

            // Capabilities and commands are registered before featureRead is set and before
            // readiness is rechecked.
            AddSupportedCommand(command);
            InvokeCharacteristicChanged(feature);
            featureRead = true;

            if (controlPointCharacteristic != null)
            {
                SubscribeCharacteristic(controlPointCharacteristic, ControlPointCharacteristicSubscribed, ControlPointCharacteristicRead, true);
            }

            CheckAndSetState();
        }

        /// <summary>
        /// Each notification is decoded with speed in meters per second. Failed decodes are dropped
        /// silently, and each present field registers its capability on first sight before its
        /// value is recorded.
        /// </summary>
        private void BikeDataCharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            if (CheckCharacteristicResponse(characteristic, response,
                    (info, bleResponse) => new IndoorBikeDataValue(bleResponse.Data, PeldaRia.Utils.Units.Unit.MetersPerSecond), out var bikeData)
                !=
                CommandResponseCode.Success)
            {
                return;
            }

            if (bikeData.InstantPower.HasValue)
            {
                CheckAndAddCapabilities(SydenorAttribute.Power, DeviceSourceType.CyclingPower);
                RecordValue(SydenorAttribute.Power, bikeData.InstantPower.Value);
            }

            if (bikeData.InstantSpeed.HasValue)
            {
                CheckAndAddCapabilities(SydenorAttribute.Speed, DeviceSourceType.CyclingSpeedToPower);
                RecordValue(SydenorAttribute.Speed, bikeData.InstantSpeed.Value);
            }

            if (bikeData.InstantCadence.HasValue)
            {
                CheckAndAddCapabilities(SydenorAttribute.Cadence, DeviceSourceType.CyclingCadence);
                RecordValue(SydenorAttribute.Cadence, bikeData.InstantCadence.Value);
            }

            if (bikeData.HeartRate.HasValue)
            {
                CheckAndAddCapabilities(SydenorAttribute.HeartRate, DeviceSourceType.HeartRate);
                RecordValue(SydenorAttribute.HeartRate, bikeData.HeartRate.Value);
            }

            // The decoded record is forwarded whole after the individual values are recorded.
            InvokeCharacteristicChanged(bikeData);
        }

        /// <summary>
        /// Indications are matched to the pending control point command; if none is pending, the
        /// indication is ignored. Control grants are checked first, then errors, then the
        /// per-command result.
        /// </summary>
        private void ControlPointCharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            var wrapper = GetAndRemoveCommand(characteristic);
            var command = wrapper?.Command;
            if (command == null)
            {
                return;
            }

            // The decoded value is used below only when responseType is Success, apart from the
            // null-checked StartOrResume case.
            var responseType = CheckCharacteristicResponse(characteristic, response, (info, bleResponse) => new ControlPointValue(bleResponse.Data), out var value);
            if (CheckControlGrantedResponse(characteristic, command, responseType, value))
            {
                return;
            }

            if (responseType != CommandResponseCode.Success)
            {
                // A failed start still marks the session started, so the next simulation command
                // goes straight to the slope write instead of starting again.
                if (RequiresStartTrainingSession && value != null && value.RequestCode == ControlPointOpCode.StartOrResume)
                {
                    trainingSessionStarted = true;
                }

                InvokeError(wrapper, responseType);

                return;
            }

            switch (command.Type)
            {
                case CommandType.SetTargetPower:
                    // Prefers the power echoed in the response and falls back to the params that
                    // were sent with the command.
                    if (value.PowerParams != null)
                    {
                        targetPowerOnDevice = value.PowerParams;
                    }
                    else
                    {
                        if (wrapper.Params is PowerParams powerParams)
                        {
                            targetPowerOnDevice = powerParams;
                        }
                        else
                        {
                            Log.Warn(DeviceLogFormatter.Format(characteristic, $"Command returned with no value: {command.Type}"));
                        }
                    }

                    // Power mode replaces slope mode, so the cached slope no longer describes the
                    // device.
                    targetSlopeOnDevice = null;

                    if (targetPowerOnDevice == null)
                    {
                        Log.Warn(DeviceLogFormatter.Format(characteristic, "Null targetPowerOnDevice"));
                        return;
                    }

                    command.InvokeSuccessAction(targetPowerOnDevice.Power);
                    break;

                case CommandType.SetSimParameters:
                    // A successful start re-sends the simulation command, which now reaches the
                    // slope write.
                    if (value.RequestCode == ControlPointOpCode.StartOrResume)
                    {
                        trainingSessionStarted = true;
                        SendCommand(command);
                        break;
                    }

                    // Responses to other opcodes end the command without invoking any action.
                    if (value.RequestCode != ControlPointOpCode.IndoorBikeSimulationParameter)
                    {
                        break;
                    }

                    // Prefers the slope echoed in the response and falls back to the params that
                    // were sent.
                    if (value.SlopeParams != null)
                    {
                        targetSlopeOnDevice = value.SlopeParams;
                    }
                    else
                    {
                        if (wrapper.Params is SlopeParams slopeParams)
                        {
                            targetSlopeOnDevice = slopeParams;
                        }
                        else
                        {
                            Log.Warn(DeviceLogFormatter.Format(characteristic, $"Command returned with no value: {command.Type}"));
                        }
                    }

                    // Slope mode replaces power mode, so the cached power is cleared.
                    targetPowerOnDevice = null;

                    if (targetSlopeOnDevice == null)
                    {
                        Log.Warn(DeviceLogFormatter.Format(characteristic, "Null targetSlopeOnDevice"));
                        return;
                    }

                    command.InvokeSuccessAction(SimModeParamsOnDevice());
                    break;

                case CommandType.SetCircumference:
                    // Reports the circumference carried in the response value.
                    command.InvokeSuccessAction(value.Circumference);
                    break;
            }
        }

        /// <summary>
        /// Returns true when the indication answered a RequestControl and has been handled here,
        /// false so the caller keeps processing. A denial returns true without invoking the
        /// command's action.
        /// </summary>
        private bool CheckControlGrantedResponse(BleCharacteristicInfo characteristic, Command command, CommandResponseCode responseType, ControlPointValue value)
        {
            // The responseType check comes first, so value is dereferenced only after a successful
            // decode.
            if (responseType != CommandResponseCode.Success || value.RequestCode != ControlPointOpCode.RequestControl)
            {
                return false;
            }

            if (value.Result == ControlPointResponseValue.Success)
            {
                if (Debug)
                {
                    Log.Debug(DeviceLogFormatter.Format(characteristic, "Control granted"));
                }

                resistanceControlGranted = true;

                if (command != null)
                {
                    if (command.Type != CommandType.RequestFtmsControl)
                    {
                        // Re-sends the command that triggered the request; with control now
                        // granted, it moves to its next step.
                        SendCommand(command);
                    }
                    else
                    {
                        command.InvokeAction(CommandResponseCode.Success, null);
                    }
                }
            }
            else
            {
                Log.Warn(DeviceLogFormatter.Format(characteristic, "Control NOT granted"));
            }

            return true;
        }

        /// <summary>
        /// Applies changes reported by the device itself, keeping the target cache and control
        /// flags in line with what the machine actually does.
        /// </summary>
        private void StatusCharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            var responseType = CheckCharacteristicResponse(characteristic, response, (info, bleResponse) => new StatusValue(bleResponse.Data), out var value);
            if (responseType != CommandResponseCode.Success)
            {
                Log.Warn(DeviceLogFormatter.Format(characteristic, $"Read failed, response type: {responseType}."));
                return;
            }

            if (Debug)
            {
                Log.Debug(DeviceLogFormatter.Format(characteristic, "Status changes: " + value.StatusCode));
            }

            switch (value.StatusCode)
            {
                case StatusOpCode.TargetPowerChanged:
                    // A notification without parameters leaves the cache untouched.
                    if (value.PowerParams != null)
                    {
                        targetPowerOnDevice = value.PowerParams;
                        targetSlopeOnDevice = null;
                    }

                    break;

                case StatusOpCode.IndoorBikeSimulationParametersChanged:
                    if (value.SlopeParams != null)
                    {
                        targetPowerOnDevice = null;
                        targetSlopeOnDevice = value.SlopeParams;
                    }

                    break;

                // Resetting both flags makes the next resistance command request control, and
                // start the session again if required.
                case StatusOpCode.ControlPermissionLost:
                    Log.Warn(DeviceLogFormatter.Format(characteristic, "Control lost!"));
                    resistanceControlGranted = false;
                    trainingSessionStarted = false;
                    break;
            }
        }

        /// <summary>
        /// Requires targetSlopeOnDevice to be non-null; the control point path checks this before
        /// calling.
        /// </summary>
        private SimModeParameters SimModeParamsOnDevice()
        {
            return new SimModeParameters(targetSlopeOnDevice.Slope, targetSlopeOnDevice.WindResistanceCoefficient);
        }
    }
}
