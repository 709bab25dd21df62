/*
 * Abstract device bound to one ANT channel. The constructor derives the channel id from the device
 * address, subscribes to hardware state and channel-response events, and tries to open the
 * channel. Each data message for that channel marks the device as receiving and is parsed into a
 * page value for ProcessPageValue. Queued page requests are then advanced, and the status may be
 * raised to Connected. Only one command is tracked in commandOnAir at a time: new commands are
 * refused while it is set, and it is cleared by write completion, by expiry or by the success
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using PeldaRia.Logging;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Device.Ant.Extensions;
using Sydenor.Backend.Device.Ant.HwInterface;
using Sydenor.Backend.Device.Ant.HwInterface.Extensions;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Commands.Extensions;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Training.Sample;

namespace Sydenor.Backend.Device.Ant
{
    public abstract class AntDevice : BaseDevice
    {
        /// <summary>
        /// Pairs a page-request command with a completion predicate, a fail action and a retry
        /// budget. ProcessRequestPageCommands polls Processed after every received message and
        /// calls Send until Processed turns true or the retries run out.
        /// </summary>
        protected class RequestPageCommandWrapper
        {
            private AntDevice device { get; }
            private Command command { get; }
            private int retriesCount { get; }
            private bool mustBeConnected { get; }

            public Func<bool> Processed { get; }
            public Action FailAction { get; }
            /// <summary>
            /// Starts at retriesCount and drops by one on each send that gets past the connection
            /// check. With a budget of 6, six sends bring it to 0, and CheckFailed then returns
            /// true.
            /// </summary>
            public int RetriesLeft { get; private set; }


            public RequestPageCommandWrapper(AntDevice device, Command command, Func<bool> processed,
                Action failAction, int retriesCount,
                bool mustBeConnected = false)
            {
                this.command = command;
                this.retriesCount = retriesCount;
                this.mustBeConnected = mustBeConnected;
                this.device = device;
                Processed = processed;
                FailAction = failAction;
                RetriesLeft = retriesCount;
            }

            /// <summary>
            /// A wrapper built with retriesCount of 0 or less fails on its first check without ever
            /// being sent.
            /// </summary>
            public bool CheckFailed() => RetriesLeft <= 0;

            public void Send()
            {
                // When the wrapper requires a connected device and the device is not Connected,
                // the send is skipped without spending a retry.
                if (mustBeConnected && device.ConnectionStatus != DeviceConnectionStatus.Connected)
                {
                    return;
                }

                RetriesLeft--;
                if (Debug)
                {
                    // Used only for the log line, which prints byte 6 of the packet as the page
                    // number; the null-conditional index keeps a null packet from throwing.
                    command.GetTypedParam(out byte[] responsePacket);
                    Log.Debug(
                        $"Requesting page {responsePacket?[6]} on {device.ChannelId}, retries left: {RetriesLeft} of {retriesCount}");
                }

                // Goes through the device's SendCommand, so the connection, support and in-flight
                // checks apply; a send they refuse has still used a retry.
                device.SendCommand(command);
            }
        }


        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Clock time of the last successful resistance write. It stays null until the first one,
        /// which makes NeedsSendResistance return true.
        /// </summary>
        private TimeSpan? lastResistanceSend;
        /// <summary>
        /// The single in-flight command; while it is set, CheckDeviceCanSendCommand refuses new
        /// ones.
        /// </summary>
        protected CommandWrapper commandOnAir;

        /// <summary>
        /// Interface providing access to native ANT.
        /// </summary>
        private readonly IAntHwInterface hwInterface;

        /// <summary>
        /// If ANT+ device is receiving data.
        /// </summary>
        private bool receivingData;

        /// <summary>
        /// The page request being worked on. ProcessRequestPageCommands returns to it before
        /// dequeuing anything else, so requests run strictly one after another.
        /// </summary>
        private RequestPageCommandWrapper requestCommandProcessed;

        /// <summary>
        /// Flag set of supported commands; the constructor adds RequestAntPage, and derived classes
        /// may OR in more.
        /// </summary>
        protected CommandType supportedCommands;


        /// <summary>
        /// Debug logging needs both the logger's debug level and at least one of the two app config
        /// flags.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled
                                     && (Backend.Settings.AppConfig.DebugDeviceAdapter ||
                                         Backend.Settings.AppConfig.DebugAntAdapter);

        private static bool Info => Log.IsInfoEnabled;

        /// <summary>
        /// Maximum age of the last resistance write before NeedsSendResistance forces a resend of
        /// an unchanged value.
        /// </summary>
        protected virtual TimeSpan PreventIdleTimeSpan { get; } = TimeSpan.FromSeconds(3);

        /// <summary>
        /// Latest sample per attribute, overwritten by RecordValue and read by CurrentValue.
        /// </summary>
        private readonly Dictionary<SydenorAttribute, TrainingSample> values = new Dictionary<SydenorAttribute,
            TrainingSample>();

        /// <summary>
        /// FIFO of pending page requests, drained one at a time as data arrives.
        /// </summary>
        private readonly Queue<RequestPageCommandWrapper> pageRequestCommands =
            new Queue<RequestPageCommandWrapper>();

        /// <summary>
        /// Counts every data message for this channel, including ones that fail to parse.
        /// </summary>
        protected ulong ReceivedMessageCount { get; private set; }
        protected AntChannelId ChannelId { get; }
        protected const int RequiredCommandRetriesCount = 6;

        /// <summary>
        /// Returned by ConnectChannel and stays null until the first connect attempt.
        /// ChannelResponse ignores all events while it is null, and writes and releases go through
        /// it.
        /// </summary>
        private ChannelConfiguration channelConfiguration { get; set; }

        protected AntDevice(DeviceInfo info, IDeviceEnvironment settings, IAntHwInterface hwInterface,
            IEventAggregator messenger = null) : base(info, settings, messenger)
        {
            // The address is required because the channel id is derived from it just below.
            if (info?.Address == null)
            {
                throw new ArgumentNullException(nameof(info),
                    "Device info and it's address can not be null when creating ANT device.");
            }

            this.hwInterface = hwInterface ?? throw new ArgumentNullException(nameof(hwInterface));

            // A null channel id means the address cannot be mapped to a channel, so construction
            // fails.
            ChannelId = hwInterface.GetChannelId(info.Address) ??
                        throw new Exception($"Unable to create channel from {info}");
            // These handlers are removed only in Release; until then the hardware interface's
            // events keep a reference to this device.
            hwInterface.AntStateChangedEvent += AntStateChanged;

            hwInterface.ChannelResponseEvent += ChannelResponse;

            supportedCommands |= CommandType.RequestAntPage;

            // The serial number defaults to the channel's device number until a product
            // information page reports another value.
            DeviceHwData.Serial = ChannelId.DeviceNumber.ToString();
            // Opens the channel at once if the hardware is Ready; otherwise AntStateChanged opens
            // it when the Ready state arrives.
            ConnectToChannelIfPossible();

            if (Debug)
            {
                Log.Debug($"{ChannelId} device created");
            }
        }

        /// <summary>
        /// Lists only supported attributes that already have a sample; attributes never recorded
        /// are filtered out.
        /// </summary>
        public override IEnumerable<TrainingSample> CurrentValues =>
            SupportedAttributes.Select(CurrentValue).Where(x => x != null);

        public override TrainingSample CurrentValue(SydenorAttribute attribute)
        {
            // Returns null for an attribute with no recorded sample yet.
            return values.GetValueOrDefault(attribute, null);
        }

        public override CommandType SupportedCommands => supportedCommands;

        /// <summary>
        /// Does nothing when already Disconnected or Released. Otherwise it sets Disconnected,
        /// which also clears receivingData, before releasing the channel configuration.
        /// </summary>
        protected void Disconnect()
        {
            if (ConnectionStatus == DeviceConnectionStatus.Disconnected ||
                ConnectionStatus == DeviceConnectionStatus.Released)
            {
                return;
            }

            ConnectionStatus = DeviceConnectionStatus.Disconnected;
            hwInterface.ReleaseChannel(channelConfiguration);
        }

        protected internal override void Release()
        {
            // Unsubscribing first keeps hardware callbacks from reopening the channel while the
            // device is being torn down.
            hwInterface.AntStateChangedEvent -= AntStateChanged;

            hwInterface.ChannelResponseEvent -= ChannelResponse;


            pageRequestCommands.Clear();
            requestCommandProcessed = null;
            Disconnect();


            base.Release();
        }

        public override DeviceConnectionStatus ConnectionStatus
        {
            get => base.ConnectionStatus;
            // Repeated values are ignored, and once Released no change is accepted. Any state
            // other than Connected clears receivingData, so only new data can bring the device
            // back to Connected.
            protected set
            {
                if (ConnectionStatus == value)
                {
                    return;
                }

                if (ConnectionStatus == DeviceConnectionStatus.Released)
                {
                    return;
                }

                base.ConnectionStatus = value;

                if (value != DeviceConnectionStatus.Connected)
                {
                    receivingData = false;
                }
            }
        }

        /// <summary>
        /// Applies three gates in order: the device must be connected, the command must be
        /// supported, and no other command may be on air. Example: while Connecting but already
        /// receiving data, a RequestAntPage command passes the first gate and any other type is
        /// refused.
        /// </summary>
        protected bool CheckDeviceCanSendCommand(Command command)
        {
            var commandType = command.Type;

            // Runs before the in-flight check so that an expired command does not block new
            // commands forever.
            InvalidateCommand();

            if (ConnectionStatus != DeviceConnectionStatus.Connected)
            {
                if (!receivingData || command.Type != CommandType.RequestAntPage)
                {
                    Log.Warn(
                        $"Trying to send command {commandType}, device not ready. Channel: {channelConfiguration?.ToLogString()} State: {ConnectionStatus}");
                    return false;
                }
            }

            if (!SupportsCommands(commandType))
            {
                Log.Warn(
                    $"Trying to send command {commandType}, command not supported. Channel: {channelConfiguration?.ToLogString()} Supported commands: {SupportedCommands.ToLogString()}");
                return false;
            }

            if (commandOnAir != null)
            {
                if (Debug)
                {
                    Log.Debug(
                        $"Trying to send command {commandType}, another command is being sent right now. Channel: {channelConfiguration?.ToLogString()}");
                }

                return false;
            }

            return true;
        }

        public override bool SendCommand(Command command)
        {
            if (!CheckDeviceCanSendCommand(command))
            {
                return false;
            }

            // Only RequestAntPage is sent at this level; any other type that passes the checks
            // returns false here.
            return command.Type == CommandType.RequestAntPage && SendRequestPage(command);
        }

        /// <summary>
        /// An attribute outside SupportedAttributes is still recorded. A warning is logged once,
        /// and DeviceInfo is rebuilt with that attribute appended.
        /// </summary>
        protected void RecordValue(SydenorAttribute type, double value)
        {
            if (!SupportedAttributes.Contains(type))
            {
                Log.Once(channelConfiguration, type, nameof(RecordValue))
                    ?.Warn($"Attribute {type} not registered to record value.\n{channelConfiguration}");

                DeviceInfo = new DeviceInfo.DeviceInfoBuilder(DeviceInfo.Interface, ChannelId)
                    .Name(DeviceInfo.Name)
                    .Manufacturer(DeviceInfo.Manufacturer)
                    .AddAttributes(DeviceInfo.SupportedAttributes.Append(type))
                    .AddSourceTypes(DeviceInfo.SupportedSourceTypes)
                    .Build();
            }


            // Each sample is stamped with Clock.Now, replaces the attribute's previous sample and
            // is announced through sampleChanged.
            var sample = new TrainingSample(type, value, Clock.Now);
            values[type] = sample;
            sampleChanged?.Call(this, sample);
        }

        /// <summary>
        /// The base handles manufacturer identification and product information pages. Other ANT+
        /// pages are warned about once per page and device type, and anything else is warned about
        /// on every occurrence.
        /// </summary>
        protected virtual void ProcessPageValue(BasePageValue pageValue)
        {
            switch (pageValue)
            {
                case ManufacturerIdentificationPageValue manufacturerIdentificationPageValue:
                    DeviceHwData.Manufacturer = manufacturerIdentificationPageValue.Manufacturer();
                    DeviceHwData.Model = manufacturerIdentificationPageValue.Model();
                    DeviceHwData.HwRevision = manufacturerIdentificationPageValue.HwRevision();

                    // Rebuilds DeviceInfo with a name composed from model, manufacturer and device
                    // number, keeping the existing attributes and source types.
                    DeviceInfo = new DeviceInfo.DeviceInfoBuilder(DeviceInfo.Interface, ChannelId)
                        .Name(AntDeviceInfoHelper.ComposeName(DeviceHwData.Model, DeviceHwData.Manufacturer,
                            ChannelId.DeviceNumber))
                        .Manufacturer(DeviceHwData.Manufacturer)
                        .AddAttributes(DeviceInfo.SupportedAttributes)
                        .AddSourceTypes(DeviceInfo.SupportedSourceTypes)
                        .Build();

                    break;
                case ProductInformationPageValue productInformationPageValue:
                    // When the page carries no serial number, the serial becomes "---" and
                    // replaces the device-number default.
                    DeviceHwData.Serial = productInformationPageValue.SerialNumber.HasValue
                        ? productInformationPageValue.SerialNumber.ToString()
                        : "---";
                    DeviceHwData.SwRevision = productInformationPageValue.SwRevision;
                    break;
                case BaseAntPlusPageValue baseAntPlusPageValue:
                    Log.Once("UnknownAntPlusPage", baseAntPlusPageValue.Page, ChannelId.DeviceTypeId)
                        ?.Warn($"Unknown page: {baseAntPlusPageValue.Page}, {ChannelId}, {pageValue.RawData.ToHexString()}");
                    break;
                default:
                    Log.Warn($"Unknown page: {pageValue.RawData.ToHexString()}");
                    break;
            }
        }

        /// <summary>
        /// Decides whether incoming data promotes the device to Connected. The base returns
        /// receivingData, which DataReceived has just set, so the first data message connects the
        /// device.
        /// </summary>
        protected virtual bool CheckConnectedState()
        {
            return receivingData;
        }


        /// <summary>
        /// Builds the hardware parameters, then records the command as on air before sending, so
        /// the write completion can clear it.
        /// </summary>
        protected bool ProcessBasicCommand<TBaseParam>(Command command, Func<TBaseParam> createParamFunction,
            Func<Command, TBaseParam, bool> sendFunction) where TBaseParam : BaseParams
        {
            var commandParam = createParamFunction();
            commandOnAir = new CommandWrapper(command, Clock.Now, commandParam);
            return sendFunction(command, commandParam);
        }

        /// <summary>
        /// The command's parameter must be of type TCommandParam. On a mismatch nothing is put on
        /// air, a warning is logged and false is returned.
        /// </summary>
        protected bool ProcessBasicCommand<TCommandParam, TBaseParam>(Command command,
            Func<TCommandParam, TBaseParam> createParamFunction,
            Func<Command, TBaseParam, bool> sendFunction) where TBaseParam : BaseParams
        {
            if (command.GetTypedParam(out TCommandParam commandParam))
            {
                var commandParamConverted = createParamFunction(commandParam);
                commandOnAir = new CommandWrapper(command, Clock.Now, commandParamConverted);
                return sendFunction(command, commandParamConverted);
            }

            WarnCommandParamMismatch(command, typeof(TCommandParam));
            return false;
        }

        /// <summary>
        /// True when there is no current value, nothing was sent yet, the last successful write is
        /// older than PreventIdleTimeSpan, or the value changed. Example with the 3 s default: an
        /// unchanged value last sent 2 s ago gives false, and at 3.5 s it gives true.
        /// </summary>
        protected bool NeedsSendResistance<T>(T actual, T newValue) where T : class
        {
            if (actual == null || lastResistanceSend == null)
            {
                return true;
            }

            return Clock.Now - lastResistanceSend.Value > PreventIdleTimeSpan ||
                   !Equals(actual, newValue);
        }

        /// <summary>
        /// Only a successful write refreshes lastResistanceSend. After a failed write the idle
        /// timer keeps running, and a later check resends.
        /// </summary>
        protected bool WriteControlResistance(byte[] packetData,
            WriteDataCallback callback = null)
        {
            return WriteData(packetData, (source, config, success) =>
            {
                if (success)
                {
                    lastResistanceSend = Clock.Now;
                }

                callback?.Invoke(source, config, success);
            });
        }


        protected void AddPageRequestCommand(RequestPageCommandWrapper cmd)
        {
            pageRequestCommands.Enqueue(cmd);
        }

        /// <summary>
        /// Hands the in-flight command to the caller and frees the slot in one step.
        /// </summary>
        protected CommandWrapper GetAndRemoveCommand()
        {
            var temp = commandOnAir;
            commandOnAir = null;
            return temp;
        }

        /// <summary>
        /// The slot is cleared before the success action runs, so the success handler can send the
        /// next command at once.
        /// </summary>
        protected void RemoveAndInvokeCommandSuccess(Command command)
        {
            commandOnAir = null;
            command.InvokeSuccessAction();
        }

        protected void RemoveAndInvokeCommandSuccess<TParamType>(Command command, TParamType response)
        {
            commandOnAir = null;
            command.InvokeSuccessAction(response);
        }

        /// <summary>
        /// Expects the command parameter to be a raw byte[] packet. Success or OperationFailed is
        /// reported from the completion of the write itself; whether the page arrived is judged
        /// separately by the wrapper's Processed predicate.
        /// </summary>
        private bool SendRequestPage(Command command)
        {
            if (command.GetTypedParam(out byte[] packetData))
            {
                commandOnAir = new CommandWrapper(command, Clock.Now);
                if (Debug)
                {
                    Log.Debug($"Request page: 0x{packetData.ToHexString()}");
                }

                return WriteData(packetData, (source, config, success) =>
                {
                    if (success)
                    {
                        command.InvokeSuccessAction();
                    }
                    else
                    {
                        command.InvokeAction(CommandResponseCode.OperationFailed);
                    }
                });
            }

            WarnCommandParamMismatch(command, typeof(byte[]));

            return false;
        }


        /// <summary>
        /// Each write completion, successful or not, frees commandOnAir before the caller's
        /// callback runs.
        /// </summary>
        protected bool WriteData(byte[] packetData, WriteDataCallback callback = null)
        {
            return hwInterface.WriteData(channelConfiguration, packetData, (source, channelId, success) =>
            {
                commandOnAir = null;
                callback?.Invoke(source, channelId, success);
            });
        }


        /// <summary>
        /// Unavailable and NotReady drop the channel, Ready reopens it, and ReadyNoChannelAvailable
        /// changes nothing. Any state not listed throws ArgumentOutOfRangeException.
        /// </summary>
        private void AntStateChanged(IAntHwInterface sender, AntState state)
        {
            if (Debug)
            {
                Log.Debug($"ANT state changed: {state}");
            }

            switch (state)
            {
                case AntState.Unavailable:
                case AntState.NotReady:
                    Disconnect();
                    break;
                case AntState.Ready:
                    ConnectToChannelIfPossible();
                    break;
                case AntState.ReadyNoChannelAvailable:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }

        private void ChannelResponse(IAntHwInterface sender, AntChannelId channelId, AntResponse response)
        {
            // Responses for every channel arrive through the shared interface. Those that come
            // before this device has a channel configuration, or that belong to another channel
            // id, are dropped.
            if (channelConfiguration == null)
            {
                return;
            }

            if (!channelConfiguration.ChannelId.Equals(channelId))
            {
                return;
            }

            switch (response.ResponseId)
            {
                case AntMessageId.ResponseEvent0X40:
                    switch (response.GetChannelEventCode())
                    {
                        case AntEventId.EventChannelClosed0X07:
                            if (Debug)
                            {
                                Log.Debug("Channel Closed");
                            }

                            // Disconnect leaves the status Disconnected, which
                            // ConnectToChannelIfPossible requires before it reopens the channel.
                            Disconnect();
                            ConnectToChannelIfPossible();
                            break;
                        case AntEventId.EventRxSearchTimeout0X01:
                            if (Debug)
                            {
                                Log.Debug("Search Timeout");
                            }

                            break;
                        case AntEventId.EventRxFailGoToSearch0X08:
                            if (Debug)
                            {
                                Log.Debug("Go to Search");
                            }

                            // Lost reception moves the device back to Connecting, which clears
                            // receivingData; the next data message restores Connected.
                            ConnectionStatus = DeviceConnectionStatus.Connecting;
                            break;
                    }

                    break;
                case AntMessageId.ResponseBroadcastData0X4E:
                case AntMessageId.ResponseAcknowledgedData0X4F:
                case AntMessageId.ResponseBurstData0X50:
                case AntMessageId.ResponseBroadcastManuDataExt0X5D:
                case AntMessageId.ResponseBroadcastPowerData0X5E:
                case AntMessageId.ResponseBurstDataExt0X5F:
                    DataReceived(channelId, response.GetData());
                    break;
            }
        }

        /// <summary>
        /// receivingData and the counter are updated before parsing, so data that cannot be parsed
        /// still counts and can still connect the device. A parse ArgumentException is logged once
        /// per app and swallowed, and request processing and the status check still run.
        /// </summary>
        private void DataReceived(AntChannelId channelId, byte[] response)
        {
            receivingData = true;
            ReceivedMessageCount += 1;

            try
            {
                var pageValue = AntPlusPageFactory.ParsePage(channelId.DeviceTypeId, response);
                if (pageValue != null)
                {
                    ProcessPageValue(pageValue);
                }
            }
            catch (ArgumentException e)
            {
                Log.OncePerApp("AntPlusPageFactory", e.Message, DeviceInfo.Address, DeviceHwData.Manufacturer)
                    ?.Warn(e,
                        $"Device {DeviceInfo.Address}, {DeviceHwData.Manufacturer}: {e.Message}, {response.ToHexString()}");
            }

            ProcessRequestPageCommands();
            CheckAndSetConnectionStatus();
        }

        private void ProcessRequestPageCommands()
        {
            // Each pass takes the current request or dequeues the next one. Finished requests, and
            // those whose retries are exhausted (after their fail action runs), are dropped, and
            // the loop moves on. The first request still needing work becomes current, and the
            // loop stops. Example: with queue [A processed, B with no retries, C pending], A is
            // dropped, B fails and C is sent.
            for (var executableCommand =
                requestCommandProcessed ??
                (pageRequestCommands.Any() ? pageRequestCommands.Dequeue() : null);
                executableCommand != null;
                executableCommand =
                    requestCommandProcessed ??
                    (pageRequestCommands.Any() ? pageRequestCommands.Dequeue() : null))
            {
                if (executableCommand.Processed())
                {
                    requestCommandProcessed = null;
                }
                else
                {
                    if (executableCommand.CheckFailed())
                    {
                        executableCommand.FailAction?.Invoke();
                        requestCommandProcessed = null;
                    }
                    else
                    {
                        requestCommandProcessed = executableCommand;
                        // Expires a stale command first so that a timed-out command does not hold
                        // back page requests.
                        InvalidateCommand();
                        if (commandOnAir == null)
                        {
                            // If a command is still on air, the request stays current without
                            // spending a retry and is tried again on the next message.
                            executableCommand.Send();
                        }

                        break;
                    }
                }
            }
        }

        private void CheckAndSetConnectionStatus()
        {
            if (CheckConnectedState())
            {
                ConnectionStatus = DeviceConnectionStatus.Connected;
            }
        }


        /// <summary>
        /// Opens the channel only when the hardware is Ready and the device is Disconnected. The
        /// repeated triggers therefore cannot open it twice, and a Released device never
        /// reconnects.
        /// </summary>
        private void ConnectToChannelIfPossible()
        {
            if (!hwInterface.AntState.Equals(AntState.Ready))
            {
                return;
            }

            if (ConnectionStatus != DeviceConnectionStatus.Disconnected)
            {
                return;
            }

            ConnectionStatus = DeviceConnectionStatus.Connecting;
            channelConfiguration = hwInterface.ConnectChannel(ChannelId, ChannelConnectedAction);
        }

        /// <summary>
        /// Callback for the channel connect. A null channel id means the attempt failed and is
        /// retried. A different id is logged and leaves the device Disconnected without a retry. A
        /// match only logs, and Connected comes later from received data.
        /// </summary>
        private void ChannelConnectedAction(IAntHwInterface source, AntChannelId channelId)
        {
            if (ConnectionStatus == DeviceConnectionStatus.Released)
            {
                return;
            }

            if (channelId == null)
            {
                ConnectionStatus = DeviceConnectionStatus.Disconnected;
                ConnectToChannelIfPossible();
                return;
            }
            
            if (!Equals(channelId, ChannelId))
            {
                Log.Warn(
                    $"Wrong {nameof(ChannelConnectedAction)} callback peripheral: {channelId}, " +
                    $"this: {ChannelId}");

                ConnectionStatus = DeviceConnectionStatus.Disconnected;
                return;
            }

            if (Debug)
            {
                Log.Debug($"{ChannelId} connected: {channelId}");
            }
        }

        private void WarnCommandParamMismatch(Command command, Type expectedParamType)
        {
            // Expects channelConfiguration to be set, since it is dereferenced here without a null
            // check.
            Log.OncePerApp(channelConfiguration.ChannelId, command.Type, expectedParamType, "mismatch")
                ?.Warn($"Command {command.Type} parameter type mismatch, " +
                       $"expected {expectedParamType} got {command.Parameters.GetType()}\n" +
                       $"{channelConfiguration.ToLogString()}");
        }

        /// <summary>
        /// Frees the slot when CommandWrapper.CheckInvalidateAndInvoke reports true; the log line
        /// runs first because it reads commandOnAir.
        /// </summary>
        private void InvalidateCommand()
        {
            if (commandOnAir == null)
            {
                return;
            }

            if (commandOnAir.CheckInvalidateAndInvoke())
            {
                if (Debug)
                {
                    Log.Debug(
                        $"Command {commandOnAir.Command.Type} started on {this} has expired.");
                }

                commandOnAir = null;
            }
        }
    }
}
