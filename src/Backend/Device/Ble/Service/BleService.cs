/*
 * Wraps one BLE GATT service: it discovers the service's characteristics, tracks its readiness,
 * records attribute samples and sends one command at a time per characteristic. Discovery goes
 * through CheckCharacteristicDiscoveredResponse, which stores the characteristics, calls the
 * subclass hook CharacteristicsDiscovered and then CheckAndSetState; the service becomes Ready
 * once the subclass's CheckState agrees. Commands added before Ready wait in tempCommands and are
 * published when the state turns Ready. A send normally runs through CheckServiceCanSendCommand,
 * then ProcessBasicCommand, which stores a CommandWrapper before writing. Response handlers later
 * remove that wrapper with GetAndRemoveCommand and invoke the command's success or error action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Commands.Extensions;
using Sydenor.Backend.Device.Logging;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Sample;
using Sydenor.UI.Device;
using PeldaRia.Logging;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using ILogger = NLog.ILogger;

namespace Sydenor.Backend.Device.Ble.Service
{
    public abstract class BleService : IDeviceCommandProcessor
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        private List<BleCharacteristicInfo> characteristics;

        /// <summary>
        /// Holds at most one pending command per characteristic, because AddCommand overwrites the
        /// key. Entries leave on a matched response, on a failed write, or when
        /// CheckServiceCanSendCommand purges expired ones.
        /// </summary>
        private readonly Dictionary<BleCharacteristicInfo, CommandWrapper> commands = new Dictionary<BleCharacteristicInfo, CommandWrapper>();
        /// <summary>
        /// Latest sample per attribute; each RecordValue replaces the previous one.
        /// </summary>
        private readonly Dictionary<SydenorAttribute, TrainingSample> values = new Dictionary<SydenorAttribute, TrainingSample>();
        /// <summary>
        /// Only grows: attributes are added by CheckAndAddCapabilities and never removed.
        /// </summary>
        private readonly HashSet<SydenorAttribute> supportedAttributes = new HashSet<SydenorAttribute>();

        /// <summary>
        /// Keyed by characteristic Id. Filled after a successful subscription and read by
        /// CharacteristicReadMainCallback to route incoming reads.
        /// </summary>
        private readonly Dictionary<Guid, CharacteristicReadCallback> registeredCharacteristicReadEvents = new Dictionary<Guid, CharacteristicReadCallback>();
        /// <summary>
        /// Time of the last accepted resistance write; null until the first one succeeds.
        /// </summary>
        private TimeSpan? lastResistanceSend;

        private WeakEvent<EventHandler<TrainingSample>> sampleChanged;
        private WeakEvent<CharacteristicChanged> characteristicChanged;

        private ServiceState state;

        private readonly ServiceStateChanged serviceStateChanged;
        private readonly ServiceCapabilitiesUpdated serviceCapabilitiesUpdated;
        private readonly IBleHwInterface hwInterface;

        /// <summary>
        /// Only gains flags, through the SupportedCommands setter.
        /// </summary>
        private CommandType supportedCommands;
        /// <summary>
        /// Collects commands added while the service is not yet Ready; they are merged into
        /// SupportedCommands on the Ready transition.
        /// </summary>
        private CommandType tempCommands;
        /// <summary>
        /// Passed to BleServiceFix.Fix before every response is parsed in
        /// CheckCharacteristicResponse.
        /// </summary>
        private readonly FixType fixesToApply;
        protected readonly IDeviceEnvironment settings;

        protected BleService(BleServiceInfo serviceInfo, IDeviceEnvironment settings, IBleHwInterface hwInterface, ServiceStateChanged serviceStateChanged, ServiceCapabilitiesUpdated serviceCapabilitiesUpdated, FixType fixesToApply = FixType.None)
        {
            ServiceInfo = serviceInfo;
            this.settings = settings;
            this.hwInterface = hwInterface;
            // Both callbacks are invoked later without null checks, so they are required here.
            this.serviceStateChanged = serviceStateChanged ?? throw new ArgumentException("serviceStateChanged cannot be null");
            this.serviceCapabilitiesUpdated = serviceCapabilitiesUpdated ?? throw new ArgumentException("serviceCapabilitiesUpdated cannot be null");
            this.fixesToApply = fixesToApply;

            // The handler is attached to the whole hardware interface, so it can receive reads
            // that belong to other services; CharacteristicReadMainCallback filters them.
            this.hwInterface.CharacteristicReadEvent += CharacteristicReadMainCallback;
        }

        /// <summary>
        /// With no argument, asks the hardware to discover the characteristics and handles the
        /// answer asynchronously. With an existing response, it processes that result at once
        /// through the same check.
        /// </summary>
        public void DiscoverCharacteristics(BleResponse<List<BleCharacteristicInfo>> scanCharacteristicsResponse = null)
        {
            if (scanCharacteristicsResponse == null)
            {
                hwInterface.DiscoverCharacteristic(ServiceInfo, CheckCharacteristicDiscoveredResponse);
                return;
            }

            CheckCharacteristicDiscoveredResponse(hwInterface, ServiceInfo, scanCharacteristicsResponse);
        }

        public event EventHandler<TrainingSample> SampleChanged
        {
            add { sampleChanged += value; }
            remove { sampleChanged -= value; }
        }

        public event Device.Ble.Service.CharacteristicChanged CharacteristicChanged
        {
            add { characteristicChanged += value; }
            remove { characteristicChanged -= value; }
        }

        public ServiceState State
        {
            get => state;
            // Failed is terminal: once the state is Failed, every later assignment is ignored,
            // Ready included. Assigning the current value again raises no notification.
            protected set
            {
                if (state == value || state == ServiceState.Failed)
                {
                    return;
                }

                state = value;
                if (value == ServiceState.Ready)
                {
                    if (Debug)
                    {
                        Log.Debug(DeviceLogFormatter.Format(ServiceInfo, "Service ready"));
                    }

                    // The setter raises serviceCapabilitiesUpdated only if tempCommands adds flags
                    // not yet present. tempCommands itself is not cleared.
                    SupportedCommands = tempCommands;
                }
                else if (value == ServiceState.Failed)
                {
                    Log.Warn(DeviceLogFormatter.Format(ServiceInfo, "Service failed"));
                }

                // Raised after the new state is stored, so handlers that read State see the new
                // value.
                serviceStateChanged.Invoke(this, state);
            }
        }

        public CommandType SupportedCommands
        {
            get => supportedCommands;
            private set
            {
                // HasFlag is true when every bit of value is already set, so nothing changes. For
                // example, with A|B supported, value B returns here, while value C gives A|B|C
                // plus a notification. A zero value always returns here.
                if (supportedCommands.HasFlag(value))
                {
                    return;
                }

                supportedCommands |= value;

                if (Debug)
                {
                    Log.Debug(DeviceLogFormatter.Format(ServiceInfo, $"Supported commands changed: {supportedCommands}"));
                }

                serviceCapabilitiesUpdated.Invoke(this);
            }
        }

        protected void AddSupportedCommand(CommandType newCommands)
        {
            if (state == ServiceState.Ready)
            {
                // Reads the current flags, ORs in the new ones and passes the union to the setter,
                // which notifies only if something is actually new.
                SupportedCommands |= newCommands;
            }
            else
            {
                tempCommands |= newCommands;
            }

            // Sim-parameter control makes the service a controllable trainer. The attribute is
            // None, so only the source type changes.
            if (newCommands.HasFlag(CommandType.SetSimParameters))
            {
                CheckAndAddCapabilities(SydenorAttribute.None, DeviceSourceType.CyclingControllable);
            }
        }

        /// <summary>
        /// Debug logging needs both the NLog debug level and the app config switch.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugBleService;

        public BleServiceInfo ServiceInfo { get; }
        public IReadOnlyList<BleCharacteristicInfo> Characteristics => characteristics;

        /// <summary>
        /// Pending commands are dropped without their actions being invoked, and every event
        /// subscriber is removed.
        /// </summary>
        public virtual void Release()
        {
            commands.Clear();
            sampleChanged?.RemoveAllHandlers();
            characteristicChanged?.RemoveAllHandlers();
        }

        public bool SupportsCommands(CommandType flags)
        {
            return SupportedCommands.HasFlag(flags);
        }

        /// <summary>
        /// The base class accepts no commands; subclasses override this to route commands to their
        /// characteristics.
        /// </summary>
        public virtual bool SendCommand(Command command)
        {
            return false;
        }

        public bool SupportsAttribute(SydenorAttribute attribute)
        {
            return supportedAttributes.Contains(attribute);
        }

        public DeviceSourceType SupportedSourceTypes { get; private set; }

        protected virtual TimeSpan PreventIdleTimeSpan => TimeSpan.FromSeconds(10);

        public TrainingSample CurrentValue(SydenorAttribute attribute)
        {
            // Returns the type's default when the attribute has never been recorded.
            return values.GetValueOrDefault(attribute);
        }

        public bool MatchGuid(BleService other)
        {
            // False when other is null or has no ServiceInfo. Otherwise compares this service's
            // info with the other's id.
            return other?.ServiceInfo != null && ServiceInfo.MatchGuid(other.ServiceInfo.Id);
        }

        /// <summary>
        /// Adds an attribute and/or source type and notifies listeners only if something actually
        /// changed. Before Ready, changes are stored silently by TryTriggerCapabilitiesUpdated.
        /// </summary>
        protected void CheckAndAddCapabilities(SydenorAttribute attribute, DeviceSourceType type, bool warnMismatch = false)
        {
            var capabilitiesAdded = false;

            if (attribute != SydenorAttribute.None && !SupportsAttribute(attribute))
            {
                supportedAttributes.Add(attribute);
                capabilitiesAdded = true;
                if (warnMismatch)
                {
                    WarnFeatureVsDataMismatch(attribute);
                }
            }

            var prevType = SupportedSourceTypes;

            SupportedSourceTypes |= type;

            // HasFlag on the combined mask needs both bits set; measured power then replaces
            // speed-derived power. For example, with CyclingSpeedToPower held, adding CyclingPower
            // leaves only CyclingPower, a change. Adding CyclingSpeedToPower when CyclingPower is
            // held ends equal to the previous value, so it is no change.
            if (SupportedSourceTypes.HasFlag(DeviceSourceType.CyclingPower | DeviceSourceType.CyclingSpeedToPower))
            {
                SupportedSourceTypes &= ~DeviceSourceType.CyclingSpeedToPower;
            }

            // Any newly added attribute or any net change in source types counts as a capability
            // update.
            capabilitiesAdded |= !SupportedSourceTypes.Equals(prevType);

            if (capabilitiesAdded)
            {
                TryTriggerCapabilitiesUpdated();
            }
        }

        protected void RecordValue(SydenorAttribute type, double value)
        {
            // An attribute reported without being declared first is warned about once, then
            // registered with no source type so later calls skip this branch.
            if (!supportedAttributes.Contains(type))
            {
                Log.Once(ServiceInfo, type, nameof(RecordValue))?
                    .Warn(DeviceLogFormatter.Format(ServiceInfo, $"Attribute not registered: {type}"));
               
                CheckAndAddCapabilities(type, DeviceSourceType.None);
            }

            var now = Clock.Now;
            var sample = new TrainingSample(type, value, now);
            // Stored before the event is raised, so handlers calling CurrentValue see this sample.
            this.values[type] = sample;
            sampleChanged?.Call(this, sample);
        }

        protected void AddCommand(BleCharacteristicInfo characteristic, Command command, BaseParams baseParams = null)
        {
            // Replaces any command already pending on this characteristic. The wrapper keeps the
            // time it was queued.
            commands[characteristic] = new CommandWrapper(command, Clock.Now, baseParams);
        }

        /// <summary>
        /// Returns null when the characteristic is null or has no entry, or when no pending command
        /// has the given type; otherwise removes and returns the characteristic's entry.
        /// </summary>
        protected CommandWrapper GetAndRemoveCommand(BleCharacteristicInfo characteristic, CommandType commandType)
        {
            if (characteristic == null)
            {
                return null;
            }

            if (!ContainsCommand(characteristic, commandType))
            {
                return null;
            }

            return RemoveCommandInternal(characteristic);
        }

        /// <summary>
        /// Same as the typed overload, but with no type test.
        /// </summary>
        protected CommandWrapper GetAndRemoveCommand(BleCharacteristicInfo characteristic)
        {
            if (characteristic == null)
            {
                return null;
            }

            if (!ContainsCommand(characteristic))
            {
                return null;
            }

            return RemoveCommandInternal(characteristic);
        }

        /// <summary>
        /// Returns the characteristic to write to, or null after logging why the command cannot be
        /// sent. The checks run in order: ready state, supported type, no pending command of the
        /// same type, a mapped characteristic, then a free characteristic.
        /// </summary>
        protected BleCharacteristicInfo CheckServiceCanSendCommand(Command command)
        {
            var type = command.Type;

            // Expired entries are purged first, so a stale command does not block the checks
            // below.
            InvalidateCommands();

            if (State != ServiceState.Ready)
            {
                Log.Warn(DeviceLogFormatter.Format(ServiceInfo, $"Unable to send command: {type}. " +
                                                                 $"Service not ready. Service state: {State}"));
                return null;
            }

            if (!SupportsCommands(type))
            {
                Log.Warn(DeviceLogFormatter.Format(ServiceInfo, $"Unable to send command: {type}. " +
                                                                 $"Command not supported. Supported commands: {SupportedCommands.ToLogString()}"));
                return null;
            }

            // Only one command of each type may be pending across the whole service.
            if (ContainsCommand(type))
            {
                if (Debug)
                {
                    Log.Debug(DeviceLogFormatter.Format(ServiceInfo, $"Unable to send command: {type}. " +
                                                                      "Command of this type is being sent right now."));
                }

                return null;
            }

            var characteristic = GetCharacteristicForCommandType(type);

            if (characteristic == null)
            {
                Log.Warn(DeviceLogFormatter.Format(ServiceInfo, $"Unable to send command: {type}. " +
                                                                 "No matching characteristic."));
                return null;
            }
            // A characteristic carries one command at a time, even of a different type.
            if (ContainsCommand(characteristic))
            {
                if (Debug)
                {
                    Log.Debug(DeviceLogFormatter.Format(ServiceInfo, $"Unable to send command: {type}. " +
                                                          "Other command is being sent on this characteristic right now. Characteristic: " +
                                                          characteristic.ToLogString()));
                }

                return null;
            }

            return characteristic;
        }

        private void TryTriggerCapabilitiesUpdated()
        {
            // Capability changes made before Ready are not announced here.
            if (state != ServiceState.Ready)
            {
                return;
            }

            serviceCapabilitiesUpdated.Invoke(this);
        }

        private bool ContainsCommand(CommandType commandType)
        {
            return commands.Values.Any(c=>c.Command.Type == commandType);
        }

        private bool ContainsCommand(BleCharacteristicInfo characteristic, CommandType commandType)
        {
            // True when the characteristic has an entry and any pending command, on any
            // characteristic, has the type.
            return commands.ContainsKey(characteristic) && commands.Values.Any(c=>c.Command.Type == commandType);
        }

        private bool ContainsCommand(BleCharacteristicInfo characteristic)
        {
            return commands.ContainsKey(characteristic);
        }

        /// <summary>
        /// Called after Characteristics is populated and before CheckAndSetState.
        /// </summary>
        protected abstract void CharacteristicsDiscovered(BleResponse<List<BleCharacteristicInfo>> response);
        protected abstract BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type);
        /// <summary>
        /// Decides readiness; it is evaluated by CheckAndSetState only while the state is not
        /// Ready.
        /// </summary>
        protected abstract bool CheckState();

        /// <summary>
        /// The result goes straight to the callback through the hardware interface, not through
        /// registeredCharacteristicReadEvents.
        /// </summary>
        protected void ReadCharacteristic(BleCharacteristicInfo characteristic, CharacteristicReadCallback callback)
        {
            hwInterface.ReadCharacteristic(characteristic, callback);
        }

        protected void SubscribeCharacteristic(BleCharacteristicInfo characteristic, CharacteristicNotificationEnabledCallback notificationEnabledCallback, CharacteristicReadCallback readCallback, bool required = true)
        {
            // A failed required subscription fails the whole service; a failed optional one is
            // only logged. The read callback is registered only after a successful subscription
            // and replaces any earlier one for the same Id.
            hwInterface.SubscribeCharacteristic(characteristic, (hw, info, response) =>
            {
                if (!CheckCharacteristicSubscribedResponse(characteristic, response))
                {
                    if (required)
                    {
                        State = ServiceState.Failed;
                    }

                    return;
                }

                if (readCallback != null)
                {
                    registeredCharacteristicReadEvents[characteristic.Id] = readCallback;
                }

                notificationEnabledCallback?.Invoke(hw, info, response); 
            });
        }

        private void CharacteristicReadMainCallback(IBleHwInterface hw, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            // Ignores reads with no registered callback and reads whose characteristic belongs to
            // another service.
            if (!registeredCharacteristicReadEvents.ContainsKey(characteristic.Id) || !characteristic.Service.Equals(ServiceInfo))
            {
                return;
            }

            registeredCharacteristicReadEvents[characteristic.Id].Invoke(hw, characteristic, response);
        }

        /// <summary>
        /// The return value is the hardware interface's answer to issuing the write. A failed write
        /// response also fails the command pending on that characteristic, and the callback runs
        /// only on success.
        /// </summary>
        protected bool WriteCharacteristic(BleCharacteristicInfo characteristic, byte[] data, BleCharacteristicWriteType writeType,
            CharacteristicWroteCallback callback = null)
        {
            if (Debug)
            {
                Log.Debug(DeviceLogFormatter.Format(characteristic, $"Write: {data.ToHexString()}"));
            }

            return hwInterface.WriteCharacteristic(characteristic, data, writeType, (hw, info, response) =>
            {
                if (!CheckCharacteristicWroteResponse(characteristic, response, true))
                {
                    return;
                }

                callback?.Invoke(hw, info, response);
            });
        }

        /// <summary>
        /// Unlike WriteCharacteristic, the callback receives every response, failures included, and
        /// pending commands are left untouched.
        /// </summary>
        protected bool WriteCharacteristicRaw(BleCharacteristicInfo characteristic, byte[] data, BleCharacteristicWriteType writeType,
            CharacteristicWroteCallback callback = null)
        {
            if (Debug)
            {
                Log.Debug(DeviceLogFormatter.Format(characteristic, $"Write raw: {data.ToHexString()}"));
            }

            return hwInterface.WriteCharacteristic(characteristic, data, writeType, callback);
        }

        protected void UnregisterCharacteristicReadEvent(BleCharacteristicInfo characteristic)
        {
            // Later reads for this Id are dropped by CharacteristicReadMainCallback.
            registeredCharacteristicReadEvents.Remove(characteristic.Id);
        }
        
        private void CheckCharacteristicDiscoveredResponse(IBleHwInterface hwInterface, BleServiceInfo service, 
            BleResponse<List<BleCharacteristicInfo>> response)
        {
            // Responses for other services arrive here too when discovery is shared, so they are
            // ignored.
            if (!Equals(service, ServiceInfo))
            {
                return;
            }

            if (!response.IsSuccess)
            {
                // Logged once per service and error value.
                Log.Once(service, response.Error)?.Warn(DeviceLogFormatter.Format(service, $"Characteristics discovery failed: {response.Error}"));
                State = ServiceState.Failed;
                return;
            }

            if (response.Data.IsNullOrEmpty())
            {
                Log.Once(service)?.Warn(DeviceLogFormatter.Format(service, "Characteristics discovery failed: Null or empty data"));
                State = ServiceState.Failed;
                return;
            }

            // Stored before the subclass hook so that it can use Characteristics.
            characteristics = response.Data;

            if (Debug)
            {
                Log.Debug(DeviceLogFormatter.Format(service, "Characteristics discovered: " + string.Join(", ", response.Data.Select(info => info.ToLogString()))));
            }

            CharacteristicsDiscovered(response);
            CheckAndSetState();
        }

        /// <summary>
        /// Converts a read response into a typed value and a response code. The value is set only
        /// when parsing succeeds; a transport error, null data or a parse exception returns early
        /// with value left at default.
        /// </summary>
        protected CommandResponseCode CheckCharacteristicResponse<TResponseValue>(BleCharacteristicInfo characteristic, BleResponse<byte[]> response, 
            Func<BleCharacteristicInfo, BleResponse<byte[]>, TResponseValue> valueCreator, out TResponseValue value)
            where TResponseValue : Characteristic.BaseCharacteristicValue
        {
            value = default;

            if (!response.IsSuccess)
            {
                if (Debug)
                {
                    Log.Debug(DeviceLogFormatter.Format(characteristic, $"Read failed: {response.Error}; {response.Data?.ToHexString()}"));
                }
                return response.Error.ToDeviceCommandResponseType();
            }

            if (response.Data == null)
            {
                Log.WarnOncePerAppOrDebug(null, Debug, () => DeviceLogFormatter.Format(characteristic, "Read failed: null data"), characteristic, "Read failed: null data");
                return CommandResponseCode.UnexpectedResult;
            }

            if (Debug)
            {
                Log.Debug(DeviceLogFormatter.Format(characteristic, $"Read: {response.Data.ToHexString()}"));
            }

            try
            {
                // Fixes are applied to the response before valueCreator parses it.
                BleServiceFix.Fix(fixesToApply, characteristic, response);
                value = valueCreator.Invoke(characteristic, response);
            }
            catch (ArgumentException e)
            {
                Log.ErrorOncePerAppOrDebug(e, Debug, () => 
                        DeviceLogFormatter.Format(characteristic, $"Read failed: {CommandResponseCode.UnexpectedResult}, " + response.Data.ToHexString()), characteristic, nameof(CheckCharacteristicResponse), nameof(valueCreator), e.GetType());
                return CommandResponseCode.UnexpectedResult;
            }
            catch (IndexOutOfRangeException e)
            {
                Log.ErrorOncePerAppOrDebug(e, Debug, () =>
                        DeviceLogFormatter.Format(characteristic, $"Read failed: {CommandResponseCode.UnexpectedResult}, " + response.Data.ToHexString()), characteristic, nameof(CheckCharacteristicResponse), nameof(valueCreator), e.GetType());
                return CommandResponseCode.UnexpectedResult;
            }

            // A parsed value can still carry a device-level failure code; the value is returned
            // alongside that code either way.
            var responseCode = value.ToDeviceCommandResponseCode();
            if (responseCode != CommandResponseCode.Success)
            {
                Log.WarnOncePerAppOrDebug(null, Debug, () =>
                    DeviceLogFormatter.Format(characteristic, $"Response code indicate failure: {responseCode}, " + "data: " + response.Data.ToHexString()), characteristic,
                    response.Data.ToHexString());
            }

            return responseCode;
        }

        private static bool CheckCharacteristicSubscribedResponse(BleCharacteristicInfo characteristic, BleResponse response)
        {
            if (response.IsSuccess)
            {
                if (Debug)
                {
                    Log.Debug(DeviceLogFormatter.Format(characteristic, "Subscribed"));
                }
            }
            else
            {
                Log.Warn(DeviceLogFormatter.Format(characteristic, $"Subscription failed: {response.Error}"));
            }

            return response.IsSuccess;
        }

        /// <summary>
        /// Returns whether the write succeeded. With invokeCommandActionOnFailure set, a failure
        /// removes the characteristic's pending command and reports the mapped error to it; if
        /// nothing is pending, this does nothing.
        /// </summary>
        protected bool CheckCharacteristicWroteResponse(BleCharacteristicInfo characteristic, BleResponse<BleCharacteristicWriteType> response, bool invokeCommandActionOnFailure = false)
        {
            if (response.IsSuccess)
            {
                if (Debug)
                {
                    Log.Debug(DeviceLogFormatter.Format(characteristic, "Characteristic written"));
                }
            }
            else
            {
                Log.WarnOnceOrDebug(null, Debug, () => DeviceLogFormatter.Format(characteristic, $"Characteristic write failed: {response.Error}"), this,
                    characteristic, "CharacteristicWriteFailed");
                if (invokeCommandActionOnFailure)
                {
                    InvokeError(GetAndRemoveCommand(characteristic), response.Error.ToDeviceCommandResponseType());
                }
            }

            return response.IsSuccess;
        }

        protected void InvokeCharacteristicChanged(Device.Ble.Characteristic.BaseCharacteristicValue value)
        {
            characteristicChanged?.Call(this, value);
        }


        protected static void InvokeError(CommandWrapper command, CommandResponseCode responseCode)
        {
            // A null wrapper is a no-op, so GetAndRemoveCommand results can be passed in directly.
            command?.Command.InvokeAction(responseCode);
        }

        protected bool ProcessBasicCommand(Command command, BleCharacteristicInfo characteristic, Func<BleCharacteristicInfo, bool> sendFunction)
        {
            // Registered before sending so that a response arriving from the write finds the
            // pending entry.
            AddCommand(characteristic, command);
            return sendFunction.Invoke(characteristic);
        }

        protected bool ProcessBasicCommand<TBaseParam>(Command command, BleCharacteristicInfo characteristic, Func<TBaseParam> createParamFunction,
            Func<Command, BleCharacteristicInfo, TBaseParam, bool> sendFunction)
            where TBaseParam : BaseParams
        {
            var param = createParamFunction.Invoke();
            AddCommand(characteristic, command, param);
            return sendFunction.Invoke(command, characteristic, param);
        }

        protected bool ProcessBasicCommand<TCommandParam, TBaseParam>(Command command, BleCharacteristicInfo characteristic, 
            Func<TCommandParam, TBaseParam> createParamFunction, 
            Func<Command, BleCharacteristicInfo, TBaseParam, bool> sendFunction)
            where TBaseParam : BaseParams
        {
            // If the command's parameters are not of TCommandParam, only a warning is logged and
            // nothing is registered or sent.
            if (command.GetTypedParam(out TCommandParam typedParam))
            {
                var param = createParamFunction.Invoke(typedParam);
                AddCommand(characteristic, command, param);
                return sendFunction.Invoke(command, characteristic, param);
            }
            WarnCommandParamMismatch(command, typeof(TCommandParam));
            return false;
        }

        protected void CheckAndSetState()
        {
            // CheckState is no longer consulted once Ready. A Failed service stays Failed because
            // the setter ignores the assignment.
            if (State != ServiceState.Ready && CheckState())
            {
                State = ServiceState.Ready;
            }
        }

        /// <summary>
        /// True if nothing has been sent yet, the current value is null, the value differs per
        /// Equals, or more than PreventIdleTimeSpan has passed since the last send. For example,
        /// with the default 10 s, an unchanged value last sent 4 s ago gives false, and 12 s ago
        /// gives true.
        /// </summary>
        protected bool NeedsSendResistance<T>(T actual, T newValue) where T : class
        {
            if (actual == null || !lastResistanceSend.HasValue)
            {
                return true;
            }

            return Clock.Now - lastResistanceSend.Value > PreventIdleTimeSpan || !Equals(actual, newValue);
        }

        protected bool WriteControlResistance(BleCharacteristicInfo characteristic, byte[] packetData, CharacteristicWroteCallback callback = null)
        {
            return WriteControlResistance(characteristic, packetData, BleCharacteristicWriteType.WriteWithResponse, callback);
        }

        protected bool WriteControlResistance(BleCharacteristicInfo characteristic, byte[] packetData, BleCharacteristicWriteType writeType, CharacteristicWroteCallback callback = null)
        {
            var success = WriteCharacteristic(characteristic, packetData, writeType, callback);
            if (success)
            {
                // The timestamp advances when the hardware accepts the write, not when its
                // response arrives.
                lastResistanceSend = Clock.Now;
            }

            return success;
        }

        protected void WarnCommandParamMismatch(Command command, Type expectedParamType)
        {
            Log.OncePerApp(ServiceInfo, command.Type, expectedParamType, "mismatch")?
                .Warn(DeviceLogFormatter.Format(ServiceInfo, $"Command parameter mismatch: {command.Type} " +
                                                          $"expected {expectedParamType} got {command.Parameters.GetType()}"));
        }

        private void WarnFeatureVsDataMismatch(SydenorAttribute attribute)
        {
            Log.OncePerApp(ServiceInfo, attribute, "mismatch")?
                .Warn(DeviceLogFormatter.Format(ServiceInfo, $"Attribute mismatch between Feature and Measurement: {attribute}"));
        }


        /// <summary>
        /// Callers must have checked that the key exists; the indexer throws otherwise.
        /// </summary>
        private CommandWrapper RemoveCommandInternal(BleCharacteristicInfo characteristic)
        {
            var command = commands[characteristic];
            commands.Remove(characteristic);
            return command;
        }

        private void InvalidateCommands()
        {
            // Keys are collected first because removing from a Dictionary while enumerating it
            // throws InvalidOperationException.
            var toRemove = new List<BleCharacteristicInfo>();

            // CheckInvalidateAndInvoke is evaluated for every entry; those returning true are
            // removed.
            foreach (var item in commands.Where(item => item.Value.CheckInvalidateAndInvoke()))
            {
                if (Debug)
                {
                    Log.Debug(DeviceLogFormatter.Format(item.Key, $"Command expired: {item.Value.Command.Type}"));
                }
                toRemove.Add(item.Key);
            }

            toRemove.ForEach(ch => commands.Remove(ch));
        }

        protected void RemoveAndInvokeCommandSuccess(Command command, BleCharacteristicInfo characteristic)
        {
            // The entry is removed only if a command of that type is pending. The success action
            // still runs on the given command either way.
            GetAndRemoveCommand(characteristic, command.Type);
            command.InvokeSuccessAction();
        }

        protected void RemoveAndInvokeCommandSuccess<TParamType>(Command command, BleCharacteristicInfo characteristic, TParamType response)
        {
            GetAndRemoveCommand(characteristic, command.Type);
            command.InvokeSuccessAction(response);
        }
    }
}
