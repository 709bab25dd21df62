/*
 * Drives an ANT+ fitness equipment trainer. It requests the capabilities page at construction,
 * records speed, power, cadence and heart rate from incoming pages, and sends target-power and
 * simulation commands. Capabilities decide which commands are enabled and whether the device
 * counts as connected; if the page never arrives, a fallback enables both commands. Writes are
 * chained through callbacks: a simulation command may first send the user configuration, then the
 * slope, then the wind, and each callback calls back into the send path until the cached on-device
 * values match. Speed and power derived from wheel torque take precedence over the general, legacy
 * and trainer page values.
 */
using System;
using NLog.Fluent;
using Sydenor.Backend.Device.Ant.Common;
using Sydenor.Backend.Device.Ant.HwInterface;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.Settings;
using Sydenor.UI.Device;
using PeldaRia.Logging;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using DeviceInfo = Sydenor.Backend.Device.DeviceInfo;
using ILogger = NLog.ILogger;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    public class FecDevice : AntDevice
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
            
        /// <summary>
        /// Set either by the capabilities page or by the request fallback. CheckConnectedState
        /// stays false until it is set.
        /// </summary>
        private bool capabilitiesRead = false;

        /// <summary>
        /// Last user configuration the device acknowledged. It is compared with a freshly built
        /// configuration to decide whether to send again.
        /// </summary>
        private UserConfigurationParams userConfigurationOnDevice = null;

        /// <summary>
        /// Last acknowledged target power and slope/wind pair. Each new request is passed to
        /// NeedsSendResistance together with these, so an unchanged value can be answered without a
        /// write.
        /// </summary>
        private PowerParams targetPowerOnDevice = null;
        private ComposedParams<TrackParams, WindParams> targetSimParamsOnDevice = null;

        /// <summary>
        /// Clock time of the last user configuration write attempt. It is set before the write, so
        /// a failed write also starts the resend gap.
        /// </summary>
        private TimeSpan? lastUserConfigurationParamsSend = null;

        /// <summary>
        /// Minimum gap before the user configuration is sent again. It also stops the write
        /// callback's re-entry into SendCommand from sending the configuration a second time.
        /// </summary>
        private readonly TimeSpan commandResendMinGap = TimeSpan.FromSeconds(2);
        
        /// <summary>
        /// True only when debug logging is enabled and either device or ANT adapter debugging is
        /// configured. It guards every detailed log in this class.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled 
                                     && (AppConfig.DebugDeviceAdapter || AppConfig.DebugAntAdapter);

        /// <summary>
        /// Fed the accumulated power sample of every trainer page. Its Power is recorded only when
        /// wheel torque has no power.
        /// </summary>
        private readonly AccumulatedPowerComputation accPower = new AccumulatedPowerComputation();
        /// <summary>
        /// While its Speed and Power have values, they take precedence over the general, legacy and
        /// trainer page values.
        /// </summary>
        private readonly WheelTorqueComputation wheelTorque;
        
        public FecDevice(DeviceInfo info, IDeviceEnvironment settings, IAntHwInterface hwInterface, Caliburn.Micro.IEventAggregator messenger = null) 
            : base(info, settings, hwInterface, messenger)
        {
            wheelTorque = new WheelTorqueComputation(settings);
            
            // Requests the capabilities page with 6 retries and without requiring a connection.
            // The request counts as done once capabilitiesRead is true.
            AddPageRequestCommand(new RequestPageCommandWrapper(
                this, 
                CommandFactory.RequestAntPage(RequestPageDataFactory.RequestPage(FePage.FeCapabilitiesPage0X36)),
                () => capabilitiesRead,
                () =>
                {
                    // Once the retries are spent, the device is reported as being in a wrong
                    // state, but both control commands are enabled and capabilitiesRead is set, so
                    // the device can still connect and accept commands.
                    Log.Warn($"Unable to request page {FePage.FeCapabilitiesPage0X36} on {ChannelId},");
                    
                    Publish(new DeviceInWrongStateMessage(DeviceInfo, WrongStateType.UnableToGetCapabilitiesCorrect));
                    supportedCommands |= CommandType.SetTargetPower
                                        | CommandType.SetSimParameters;
                    capabilitiesRead = true;
                },
                retriesCount: 6,
                mustBeConnected: false));
        }

        public override bool SendCommand(Backend.Device.Commands.Command command)
        {
            // A command the device cannot send returns false before any write is made.
            if(!CheckDeviceCanSendCommand(command)) return false;
            
            switch (command.Type)
            {
#region TargetPower
                
                case CommandType.SetTargetPower:
                {
                    // The int payload becomes PowerParams, which is handed to SendTargetPower.
                    return ProcessBasicCommand<int, PowerParams>(
                        command,
                        (power) => new PowerParams(power),
                        SendTargetPower);
                }
                
#endregion
#region SimModeParameters

                case CommandType.SetSimParameters:
                {
                    // First set params of user to make correct calculations
                    if (NeedSendUserConfigurationParams())
                    {
                        // The callback of the user configuration write calls SendCommand again
                        // with the same command. Because the send time is recorded before the
                        // write, that second pass skips this branch for two seconds and goes on to
                        // the sim parameters.
                        return ProcessBasicCommand<UserConfigurationParams>(
                            command,
                            CreateUserConfigurationParams,
                            SendUserConfigurationParams);
                    }
                    
                    // Slope and wind parameters are both built from the same SimModeParameters and
                    // settings, and they are sent as one pair.
                    return ProcessBasicCommand<SimModeParameters, ComposedParams<TrackParams, WindParams>>(
                        command,
                        (simParams) => new ComposedParams<TrackParams, WindParams>(
                            new TrackParams(simParams, Settings),
                            new WindParams(simParams, Settings)),
                        SendSimParams);
                }
                
#endregion
                
                default:
                    // Other command types fall through to the base device.
                    return base.SendCommand(command);
            }
        }

        protected override void ProcessPageValue(BasePageValue pageValue)
        {
            // General settings and command status pages are accepted with no action here; page
            // types not listed go to the base class.
            switch (pageValue)
            {
                case GeneralFeDataPageValue generalFePageValue:
                    ProcessGeneralFeDataPage(generalFePageValue);
                    break;
                case GeneralSettingsFePageValue _:
                    break;
                case LegacyStationaryBikeFePageValue legacyStationaryBikeFePageValue: 
                    ProcessLegacyStationaryBikeDataPage(legacyStationaryBikeFePageValue);
                    break;
                case BikeTrainerFePageValue bikeTrainerFePageValue:
                    ProcessBikeTrainerDataPage(bikeTrainerFePageValue);
                    break;
                case TrainerTorqueFePageValue trainerTorqueFePageValue:
                    ProcessTrainerTorquePage(trainerTorqueFePageValue);
                    break;
                case FeCapabilitiesPageValue feCapabilitiesPageValue:
                    ProcessFeCapabilitiesDataPage(feCapabilitiesPageValue);
                    break;
                case CommandStatusFePageValue _:
                    break;
                default:
                    base.ProcessPageValue(pageValue);
                    break;
            }   
        }

        private void ProcessGeneralFeDataPage(GeneralFeDataPageValue generalFePageValue)
        {
            // Do not record if we have better data
            if (!wheelTorque.Speed.HasValue)
            {
                if (generalFePageValue.Speed.HasValue)
                {
                    RecordValue(SydenorAttribute.Speed, generalFePageValue.Speed.Value);
                }   
            }

            // Heart rate is recorded whenever the page carries one, because it has no competing
            // source.
            if (generalFePageValue.HeartRate.HasValue)
            {
                RecordValue(SydenorAttribute.HeartRate, generalFePageValue.HeartRate.Value);
            }
        }

        private void ProcessLegacyStationaryBikeDataPage(LegacyStationaryBikeFePageValue legacyStationaryBikeFePageValue)
        {
            if (legacyStationaryBikeFePageValue.Cadence.HasValue)
            {
                RecordValue(SydenorAttribute.Cadence, legacyStationaryBikeFePageValue.Cadence.Value);
            }

            // Do not record if we have better data
            if (!wheelTorque.Power.HasValue)
            {
                if (legacyStationaryBikeFePageValue.InstantPower.HasValue)
                {
                    RecordValue(SydenorAttribute.Power, legacyStationaryBikeFePageValue.InstantPower.Value);
                }   
            }
        }

        private void ProcessBikeTrainerDataPage(BikeTrainerFePageValue bikeTrainerFePageValue)
        {
            if (bikeTrainerFePageValue.Cadence.HasValue)
            {
                RecordValue(SydenorAttribute.Cadence, bikeTrainerFePageValue.Cadence.Value);
            }
            
            // Process runs on every trainer page, before the wheel torque check. A power is
            // recorded only when Process returns true and accPower.Power has a value.
            var power = accPower.Process(bikeTrainerFePageValue.AccumulatedPower);

            // Do not record if we have better data
            if (!wheelTorque.Power.HasValue && power)
            {
                if (accPower.Power.HasValue)
                {
                    RecordValue(SydenorAttribute.Power, accPower.Power.Value);
                }   
            }
        }

        private void ProcessTrainerTorquePage(TrainerTorqueFePageValue trainerTorqueFePageValue)
        {
            // A torque sample that Process rejects records nothing. Otherwise the derived speed
            // and power are recorded, and while they have values they suppress the page-based
            // ones.
            if (!wheelTorque.Process(trainerTorqueFePageValue.WheelTorque))
            {
                return;
            }

            if (wheelTorque.Speed.HasValue)
            {
                RecordValue(SydenorAttribute.Speed, wheelTorque.Speed.Value);
            }
            if (wheelTorque.Power.HasValue)
            {
                RecordValue(SydenorAttribute.Power, wheelTorque.Power.Value);
            }
        }

        private void ProcessFeCapabilitiesDataPage(FeCapabilitiesPageValue feCapabilitiesPageValue)
        {
            // Each capability flag sets or clears its command bit, so a later capabilities page
            // overrides a fallback that enabled both commands.
            capabilitiesRead = true;
            if (feCapabilitiesPageValue.Capabilities.HasFlag(FeCapabilitiesFlags.TargetPowerSupport))
            {
                supportedCommands |= CommandType.SetTargetPower;
            }
            else
            {
                supportedCommands &= ~CommandType.SetTargetPower;
            }
            
            if (feCapabilitiesPageValue.Capabilities.HasFlag(FeCapabilitiesFlags.SimulationModeSupport))
            {
                supportedCommands |= CommandType.SetSimParameters;
            }
            else
            {
                supportedCommands &= ~CommandType.SetSimParameters;
            }

            if (Debug)
            {
                Log.Debug($"Capabilities: {feCapabilitiesPageValue.Capabilities}, " +
                          $"0x{feCapabilitiesPageValue.RawData.ToHexString()}, supported commands: {supportedCommands}");
            }

            // DeviceInfo is rebuilt from its current values because only the controllable source
            // type changes: it is added when simulation is supported and removed otherwise.
            var builder = new DeviceInfo.DeviceInfoBuilder(DeviceInfo.Interface, ChannelId)
                .Name(DeviceInfo.Name)
                .Manufacturer(DeviceInfo.Manufacturer)
                .AddAttributes(DeviceInfo.SupportedAttributes)
                .AddSourceTypes(DeviceInfo.SupportedSourceTypes);

            // Ant fe reports capability of trainer
            if (supportedCommands.HasFlag(CommandType.SetSimParameters))
            {
                builder.AddSourceTypes(DeviceSourceType.CyclingControllable);
            }
            else
            {
                builder.RemoveSourceTypes(DeviceSourceType.CyclingControllable);
            }

            DeviceInfo = builder.Build();
        }

        protected override bool CheckConnectedState()
            => base.CheckConnectedState()
               && capabilitiesRead;

        private bool NeedSendUserConfigurationParams()
        {
            // Nothing is sent within two seconds of the last attempt, whatever has changed; for
            // example, an attempt at 10.0 s blocks a resend until 12.0 s.
            if (lastUserConfigurationParamsSend.HasValue 
                && Clock.Now - lastUserConfigurationParamsSend.Value < commandResendMinGap)
            {
                return false;
            }
            // After the gap, the configuration is sent when the one built from the current
            // settings differs from the last acknowledged one.
            return !CreateUserConfigurationParams().Equals(userConfigurationOnDevice);
        }

        private UserConfigurationParams CreateUserConfigurationParams() 
            => new UserConfigurationParams(Settings, null);

        private bool SendUserConfigurationParams(Backend.Device.Commands.Command command, UserConfigurationParams userConfigurationParams)
        {
            var bytes = FeFactory.SetUserConfigurationPacket(userConfigurationParams);
            if (Debug)
            {
                Log.Debug($"Sending user configuration: {userConfigurationParams.ToLogString()}" +
                          $" [{bytes.ToHexString()}]");
            }

            lastUserConfigurationParamsSend = Clock.Now;

            // The callback resends the original command whether or not the write succeeded. Only a
            // successful write updates userConfigurationOnDevice.
            return WriteData(bytes, (source, config, success) =>
            {
                if (success)
                {
                    userConfigurationOnDevice = userConfigurationParams;
                }
                SendCommand(command);
            });
        }
        
        private bool SendTargetPower(Backend.Device.Commands.Command command, PowerParams powerParams)
        {
            // When NeedsSendResistance reports no need, the write is skipped and the command
            // succeeds at once with the cached power.
            if (NeedsSendResistance(targetPowerOnDevice, powerParams))
            {
                if (Debug)
                {
                    Log.Debug($"Power write: {powerParams.Power}, 0x{powerParams.ByteData.ToHexString()}");
                }

                // The command resolves in the write callback. A failure reports OperationFailed; a
                // success caches the params and reports their power.
                return WriteControlResistance(FeFactory.SetPowerPacket(powerParams), (source, config, success) =>
                {
                    if (!success)
                    {
                        command.InvokeAction(CommandResponseCode.OperationFailed, null);
                        return;
                    }

                    targetPowerOnDevice = powerParams;
                    command.InvokeSuccessAction(targetPowerOnDevice?.Power);
                });
            }

            RemoveAndInvokeCommandSuccess(command, targetPowerOnDevice?.Power);
            return true;
        }

        private bool SendSimParams(
            Backend.Device.Commands.Command command, 
            ComposedParams<TrackParams, WindParams> simModeParams)
        {
            // Start with slope because it has priority. If we would try to start with wind then in case if we already
            // have compatible Power value it would make slope/wind command handled first. However since slope has 
            // priority we want to send it first. 
            var slopeParams = simModeParams.Param1;
            var windParams = simModeParams.Param2;
            // Each successful write updates one half of the cached pair and calls SendSimParams
            // again. So each call writes at most one packet, and the recursion ends when both
            // halves need no send.
            if (NeedsSendResistance(targetSimParamsOnDevice?.Param1, slopeParams))
            {
                var data = FeFactory.SetSlopePacket(slopeParams);
                if (Debug)
                {
                    Log.Debug($"Sending slope params: {data.ToHexString()}");
                }

                return WriteControlResistance(data, (source, config, success) =>
                {
                    if (!success)
                    {
                        command.InvokeAction(CommandResponseCode.OperationFailed, null);
                        return;
                    }

                    targetPowerOnDevice = null; // Same meaning as NoOp -> invalidate to force command retry
                    // Only the slope half is replaced; the cached wind half is kept.
                    targetSimParamsOnDevice = new ComposedParams<TrackParams, WindParams>(
                        slopeParams,
                        targetSimParamsOnDevice?.Param2);

                    SendSimParams(command, simModeParams);
                });
            }
            // This check is reached directly only when the slope needs no send, or in the callback
            // pass after the slope write.
            if (NeedsSendResistance(targetSimParamsOnDevice.Param2, windParams))
            {
                var data = FeFactory.SetWindPacket(windParams);
                if (Debug)
                {
                    Log.Debug($"Sending simulation params: {data.ToHexString()}");
                }

                return WriteControlResistance(data, (source, config, success) =>
                {
                    if (!success)
                    {
                        command.InvokeAction(CommandResponseCode.OperationFailed, null);
                        return;
                    }

                    targetPowerOnDevice = null; // Same meaning as NoOp -> invalidate to force command retry
                    targetSimParamsOnDevice = new ComposedParams<TrackParams, WindParams>(
                        targetSimParamsOnDevice?.Param1,
                        windParams);

                    SendSimParams(command, simModeParams);
                });
            }

            // Neither half needs sending here, so success reports the cached slope and wind
            // coefficient as SimModeParameters.
            RemoveAndInvokeCommandSuccess(command, new SimModeParameters(
                    targetSimParamsOnDevice.Param1.Slope,
                    targetSimParamsOnDevice.Param2.Cw));
            return true;
        }
    }
}
