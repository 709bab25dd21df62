/*
 * Drives a trainer's simulation characteristic over BLE, accepting target-power and
 * simulation-slope commands and writing them as packets. Once characteristics are discovered, the
 * service looks up one required characteristic, and its presence alone decides Ready or Failed.
 * Commands are checked by the base class, mapped to that characteristic, and their payloads are
 * converted into parameter objects before being sent. Two cached fields hold the last power or
 * slope target the device confirmed, so repeated targets are answered without a write. Each
 * confirmed write clears the other cache, so only one mode is ever cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Logging;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Device.LorvaVo;
using PeldaRia.Logging;
using PeldaRia.Utils;
using CommandType = Sydenor.Backend.Device.Commands.CommandType;

namespace Sydenor.Backend.Device.Ble.LorvaVo
{
    public class LorvaVoService : BleService
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Debug logging needs both the logger's debug level and the app-level flag, so either one
        /// can silence these messages.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugBleLorvavo;

        private BleCharacteristicInfo stSimCharacteristic;
        /// <summary>
        /// Holds the power target from the last completed write, or null after a slope write has
        /// replaced it.
        /// </summary>
        private PowerParams targetPowerOnDevice;
        /// <summary>
        /// Holds the slope target from the last completed write, or null after a power write has
        /// replaced it.
        /// </summary>
        private SimModeParams targetSimModeOnDevice;

        public LorvaVoService(BleServiceInfo serviceInfo, IDeviceEnvironment settings, IBleHwInterface hwInterface, ServiceStateChanged serviceStateChanged, ServiceCapabilitiesUpdated serviceCapabilitiesUpdated) : base(serviceInfo, settings, hwInterface, serviceStateChanged, serviceCapabilitiesUpdated, FixType.None)
        {
            if (Debug)
            {
                Log.Debug(DeviceLogFormatter.Format(serviceInfo, "Initializing service"));
            }

            // Both command flags are registered in one call by combining them with a bitwise OR.
            AddSupportedCommand(CommandType.SetTargetPower | CommandType.SetSimParameters);
        }
        
        public override bool SendCommand(Command command)
        {
            if (Debug)
            {
                Log.Debug($"{DeviceLogFormatter.ToLogString(ServiceInfo)} / Send command requested: {command.Type}");
            }

            // A null result ends the request with false and nothing is sent.
            BleCharacteristicInfo characteristic = CheckServiceCanSendCommand(command);
            if (characteristic == null)
            {
                return false;
            }

            if (Debug)
            {
                Log.Debug($"{DeviceLogFormatter.ToLogString(characteristic)} / Ready to send command: {command.Type}");
            }

            switch (command.Type)
            {
                case CommandType.SetTargetPower:
                    // The int payload is wrapped in PowerParams, and SendTargetPower is passed to
                    // do the write.
                    return ProcessBasicCommand<int, PowerParams>(
                        command, 
                        characteristic, 
                        (power) => new PowerParams(power),
                        SendTargetPower);
                case CommandType.SetSimParameters:
                    // Simulation parameters are wrapped together with the device settings, and
                    // SendTargetSlope is passed to do the write.
                    return ProcessBasicCommand<SimModeParameters, SimModeParams>(
                        command, 
                        characteristic, 
                        (simParams) => new SimModeParams(simParams, settings),
                        SendTargetSlope);
            }

            // Command types not handled here fall through to the base service.
            return base.SendCommand(command);
        }

        protected override void CharacteristicsDiscovered(BleResponse<List<BleCharacteristicInfo>> response)
        {
            // Picks the first characteristic whose Id matches the simulation characteristic; null
            // if the device lacks it.
            stSimCharacteristic = response.Data.FirstOrDefault((ch) => ch.Id.Equals(BleApi.Characteristics.LorvaVoStSimulation));

            // Setting State here depends on stSimCharacteristic being assigned on the line above.
            State = CheckState() ? ServiceState.Ready : ServiceState.Failed;

            if (Debug)
            {
                Log.Debug(State == ServiceState.Ready 
                    ? $"{DeviceLogFormatter.ToLogString(ServiceInfo)} / Service ready" 
                    : $"{DeviceLogFormatter.ToLogString(ServiceInfo)} / Service failed, missing required characteristic {BleApi.Characteristics.LorvaVoStSimulation.ToLogString()}");
            }
        }

        protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
        {
            if (Debug)
            {
                Log.Debug($"{DeviceLogFormatter.ToLogString(ServiceInfo)} / Getting characteristic for command: {type}");
            }

            switch (type)
            {
                case CommandType.SetSimParameters:
                case CommandType.SetTargetPower:
                    // Power and slope commands share one characteristic, and the packet type tells
                    // them apart.
                    return stSimCharacteristic;
                default:
                    return null;
            }
        }

        protected override bool CheckState()
        {
            return stSimCharacteristic != null;
        }

        private bool SendTargetSlope(Command command, BleCharacteristicInfo characteristic, SimModeParams simModeParams)
        {
            // Compares against the confirmed slope; when no write is needed, success is reported
            // right away with the cached values.
            if (NeedsSendResistance(targetSimModeOnDevice, simModeParams))
            {
                byte[] packet = LorvaVoFactory.SetSlopePacket(simModeParams);

                if (Debug)
                {
                    Log.Debug($"{DeviceLogFormatter.ToLogString(ServiceInfo)} / Setting target slope: {packet.ToHexString()}");
                }
                
                return WriteControlResistance(characteristic, packet, (hw, info, response) =>
                {
                    if (Debug)
                    {
                        Log.Debug($"{DeviceLogFormatter.ToLogString(ServiceInfo)} / Written target slope: {response}");
                    }
                    
                    // Clearing the power cache means a later power command, even 200 W repeated
                    // after a slope change, is compared against null rather than the old 200.
                    targetPowerOnDevice = null;
                    targetSimModeOnDevice = simModeParams;
                    
                    // Success is reported only from the write callback, so the caller sees the
                    // values after the device confirmed them.
                    RemoveAndInvokeCommandSuccess(command, characteristic, SimModeParamsOnDevice());
                });          
            }
            
            RemoveAndInvokeCommandSuccess(command, characteristic, SimModeParamsOnDevice());
            return true;
        }
        
        private bool SendTargetPower(Command command, BleCharacteristicInfo characteristic, PowerParams powerParams)
        {
            if (NeedsSendResistance(targetPowerOnDevice, powerParams))
            {
                byte[] packet = LorvaVoFactory.SetPowerPacket(powerParams);
                
                if (Debug)
                {
                    Log.Debug($"{DeviceLogFormatter.ToLogString(ServiceInfo)} / Setting target power: {packet.ToHexString()}");
                }
                
                return WriteControlResistance(characteristic, packet, (hw, info, response) =>
                {
                    if (Debug)
                    {
                        Log.Debug($"{DeviceLogFormatter.ToLogString(ServiceInfo)} / Written target power: {response}");
                    }
                    
                    // Caching the power only in the callback means a failed or pending write
                    // leaves the earlier cache in place.
                    targetPowerOnDevice = powerParams;
                    targetSimModeOnDevice = null;
                    
                    RemoveAndInvokeCommandSuccess(command, characteristic, powerParams.Power);
                });
            }
    
            RemoveAndInvokeCommandSuccess(command, characteristic, powerParams.Power);
            return true;
        }

        private SimModeParameters SimModeParamsOnDevice()
        {
            // Builds a fresh public parameter object from the cached slope and wind coefficient.
            return new SimModeParameters(targetSimModeOnDevice.Slope, targetSimModeOnDevice.WindResistanceCoefficient);
        }
    }
}
