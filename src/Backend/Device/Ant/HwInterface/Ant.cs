/*
 * Models ANT channel identities and received ANT messages, and defines the shared base for ANT
 * hardware interfaces. AntChannelId holds a four-field identity that converts to and from a
 * dash-separated hex string. AntResponse wraps one received message and pulls out the payload,
 * device ID and RSSI; which bytes it reads depends on whether the message is a legacy extended
 * type (0x5D-0x5F) or a flagged type (0x4E-0x50) with a flag byte at index 9. BaseAntHwInterface
 * checks disposal before its public operations, hands the work to abstract Do* methods, and posts
 * scan results, channel responses and connect results to callbacks on the UI thread.
 * ChannelConfiguration builds scan and normal ANT+ channel settings.
 */
using System;
using System.Globalization;
using System.Linq;
using Sydenor.Backend.Device.Ant.Scan;
using PeldaRia.Utils;
using AntChannelNumber = System.Byte;

namespace Sydenor.Backend.Device.Ant.HwInterface
{
    /// <summary>
    /// Immutable channel identity; the two Equals methods and GetHashCode compare and hash all four
    /// fields.
    /// </summary>
    public class AntChannelId
    {
        public readonly ushort DeviceNumber;
        public readonly bool PairingBit;
        public readonly AntDeviceType DeviceTypeId;
        public readonly byte TransmissionTypeId;

        public AntChannelId(ushort deviceNum, byte deviceType, byte transmissionType)
        {
            DeviceNumber = deviceNum;
            DeviceTypeId = (AntDeviceType)deviceType;
            TransmissionTypeId = transmissionType;
            // The constructor always sets the pairing flag to false, so every instance built here,
            // parsed ones included, compares with pairing off.
            PairingBit = false;
        }

        public bool Equals(AntChannelId other)
        {
            return DeviceNumber == other.DeviceNumber && PairingBit == other.PairingBit && DeviceTypeId == other.DeviceTypeId && TransmissionTypeId == other.TransmissionTypeId;
        }

        public override bool Equals(object obj)
        {
            var temp = obj as AntChannelId;
            return temp != null && Equals(temp);
        }

        public override int GetHashCode()
        {
            // Mixes the four fields by repeated multiply-by-397 and XOR, so instances that Equals
            // treats as equal also hash equally.
            return (((((DeviceNumber.GetHashCode() * 397) ^ PairingBit.GetHashCode()) * 397) ^ (byte)DeviceTypeId) * 397) ^ TransmissionTypeId.GetHashCode();
        }

        public override string ToString()
        {
            // Field order is device type, device number, transmission type, pairing flag, in hex;
            // FromString reads the first three parts in that same order, so for example device
            // number 4660 is written as "1234" and parsed back from it.
            return $"{DeviceTypeId:X}-{DeviceNumber:X}-{TransmissionTypeId:X}-{(PairingBit ? 1 : 0)}";
        }

        public static AntChannelId FromString(string address)
        {
            // Expects at least three dash-separated hex parts; a fourth part written by ToString
            // is not read.
            var parts = address.Split('-');
            var deviceNum = ushort.Parse(parts[1], NumberStyles.HexNumber);
            var deviceType = byte.Parse(parts[0], NumberStyles.HexNumber);
            var transmissionType = byte.Parse(parts[2], NumberStyles.HexNumber);
            //PairingBit is ignored
            return new AntChannelId(deviceNum, deviceType, transmissionType);
        }
    }

    /// <summary>
    /// Wraps one received message: ResponseId is its message ID, and every accessor skips byte 0 of
    /// MessageContents.
    /// </summary>
    public class AntResponse
    {
        public readonly AntChannelNumber AntChannel;
        public readonly DateTime TimeReceived;
        public readonly AntMessageId ResponseId;
        public readonly byte[] MessageContents;

        private static readonly NLog.ILogger Log = PeldaRia.Logging.SydenorLogger.GetLogger();

        private enum ExtMsgParts
        {
            DataPayload,
            DeviceId,
            Rssi
        }

        /// <summary>
        /// Debug output needs both the debug log level and one of the two adapter debug settings.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled && (Settings.AppConfig.DebugDeviceAdapter || Settings.AppConfig.DebugAntAdapter);

        private static bool Info => Log.IsInfoEnabled;

        internal AntResponse(AntChannelNumber antChannel, DateTime timeReceived, byte responseId, byte[] messageContents)
        {
            AntChannel = antChannel;
            TimeReceived = timeReceived;
            ResponseId = (AntMessageId) responseId;
            MessageContents = messageContents;
        }

        /// <summary>
        /// Valid only for response events; byte 1 names the message the event refers to, and other
        /// message types throw.
        /// </summary>
        public AntMessageId GetMessageId()
        {
            CheckResponseEvent();
            return (AntMessageId)MessageContents[1];
        }

        public AntEventId GetChannelEventCode()
        {
            CheckResponseEvent();
            return (AntEventId)MessageContents[2];
        }

        /// <summary>
        /// Messages of 13 bytes or more take the extended payload layout; shorter ones return bytes
        /// 1-8. An extended-length message whose ID is neither legacy nor flagged makes
        /// SplitExtMessage throw.
        /// </summary>
        public byte[] GetData()
        {
            if (IsExtended())
            {
                return SplitExtMessage(ExtMsgParts.DataPayload);
            }
            return MessageContents.Skip(1).Take(8).ToArray();
        }

        public AntChannelId GetDeviceIdFromExt()
        {
            try
            {
                var deviceId = SplitExtMessage(ExtMsgParts.DeviceId);
                // Device number is little-endian: bytes 0x34, 0x12 give 0x1234. The device type
                // has its high bit cleared, so 0xF8 becomes 0x78, and byte 3 is the transmission
                // type.
                return new AntChannelId((ushort)(deviceId[0] + (deviceId[1] << 8)), (byte)(deviceId[2] & 0x7F), deviceId[3]);
            }
            catch (Exception e)
            {
                if (Debug)
                {
                    Log.Debug(e, "Unable to get Channel ID");
                }
                return null;
            }
        }

        /// <summary>
        /// Returns null when the message has no RSSI or its first byte is not 0x20. Otherwise byte
        /// 1 is read as signed (0xC4 gives -60) and byte 2 as the threshold.
        /// </summary>
        public Rssi? GetRssiFromExt()
        {
            try
            {
                var rssi = SplitExtMessage(ExtMsgParts.Rssi);
                var measurementType = rssi[0];
                if (measurementType != 0x20)
                {
                    throw new Exception("Unable to interpret 0x" + rssi.ToHexString() + " as valid RSSI");
                }
                var value = (sbyte)rssi[1];
                var threshold = rssi[2];
                return new Rssi { MeasurementType = measurementType, Value = value, Threshold = threshold };
            }
            catch (Exception _)
            {
                return null;
            }
        }

        private void CheckResponseEvent()
        {
            if (ResponseId != AntMessageId.ResponseEvent0X40)
            {
                throw new Exception("Response is not a response event");
            }
        }

        /// <summary>
        /// A plain message is byte 0 plus 8 data bytes, which is below the 13-byte threshold; the
        /// extended layouts below reach at least index 12.
        /// </summary>
        private bool IsExtended()
        {
            return MessageContents.Length >= 13;
        }

        /// <summary>
        /// Legacy layout: bytes 1-4 hold the device ID and bytes 5-12 the payload. Flagged layout:
        /// bytes 1-8 hold the payload and byte 9 the flags, followed by an optional 4-byte device
        /// ID at 10 and then an optional 3-byte RSSI. Take returns fewer bytes when the message is
        /// short, and callers that index into the result then throw.
        /// </summary>
        private byte[] SplitExtMessage(ExtMsgParts whichPart)
        {
            if (!IsExtended())
            {
                throw new Exception("Response is not an extended message");
            }
            switch (whichPart)
            {
                case ExtMsgParts.DataPayload:
                    if (IsLegacyExtendedMessage())
                    {
                        return MessageContents.Skip(5).Take(8).ToArray();
                    }
                    if (IsFlaggedExtendedMessage())
                    {
                        return MessageContents.Skip(1).Take(8).ToArray();
                    }
                    throw new Exception("Response is not an extended message");
                case ExtMsgParts.DeviceId:
                    if (IsLegacyExtendedMessage())
                    {
                        return MessageContents.Skip(1).Take(4).ToArray();
                    }
                    if (IsFlaggedExtendedMessage())
                    {
                        // Byte 9 carries the flags that say which optional fields follow the
                        // payload.
                        var flags = (LibConfigFlags)MessageContents[9];
                        if (!flags.HasFlag(LibConfigFlags.MESG_OUT_INC_DEVICE_ID_0x80))
                        {
                            throw new Exception("Response does not contain a channel ID");
                        }
                        return MessageContents.Skip(10).Take(4).ToArray();
                    }
                    throw new Exception("Response is not an extended message");
                case ExtMsgParts.Rssi:
                    if (IsLegacyExtendedMessage())
                    {
                        throw new Exception("Legacy response does not contain a RSSI");
                    }
                    if (IsFlaggedExtendedMessage())
                    {
                        var flags = (LibConfigFlags)MessageContents[9];
                        if (!flags.HasFlag(LibConfigFlags.MESG_OUT_INC_RSSI_0x40))
                        {
                            throw new Exception("Response does not contain a RSSI");
                        }
                        // The RSSI follows the device ID when that flag is also set: with both
                        // flags it spans bytes 14-16, and with only the RSSI flag it spans bytes
                        // 10-12.
                        var skip = 10;
                        if (flags.HasFlag(LibConfigFlags.MESG_OUT_INC_DEVICE_ID_0x80))
                        {
                            skip = skip + 4;
                        }
                        return MessageContents.Skip(skip).Take(3).ToArray();
                    }
                    throw new Exception("Response is not an extended message");
                default:
                    throw new Exception("Invalid extMsgPart");
            }
        }

        private bool IsLegacyExtendedMessage()
        {
            // Legacy extended message types
            return ResponseId == AntMessageId.ExtBroadcastData0X5D || ResponseId == AntMessageId.ExtAcknowledgedData0X5E || ResponseId == AntMessageId.ExtBurstData0X5F;
        }

        private bool IsFlaggedExtendedMessage()
        {
            return ResponseId == AntMessageId.BroadcastData0X4E || ResponseId == AntMessageId.AcknowledgedData0X4F || ResponseId == AntMessageId.BurstData0X50;
        }
    }

    /// <summary>
    /// Each public operation first calls CheckDisposed, then delegates to a protected Do* method.
    /// ScanChannelResponse and ChannelResponse are the entry points for received messages, and they
    /// queue the callbacks onto the UI thread.
    /// </summary>
    public abstract class BaseAntHwInterface : IAntHwInterface
    {
        private static readonly NLog.ILogger Log = PeldaRia.Logging.SydenorLogger.GetLogger();

        AntState nativeState;

        private global::PeldaRia.Utils.WeakEvent<AntStateChangedCallback> antStateChangedEvent;
        private global::PeldaRia.Utils.WeakEvent<ChannelResponseCallback> channelResponseEvent;
        /// <summary>
        /// ScanChannelResponse reads this field. StartScan passes its callback to DoStartScan
        /// without storing it here, and this class only ever clears the field, in Dispose.
        /// </summary>
        protected ChannelDiscoveredCallback channelDiscoveredCallback;

        private static bool Debug => Log.IsDebugEnabled && (Settings.AppConfig.DebugDeviceAdapter || Settings.AppConfig.DebugAntAdapter);

        public virtual AntState AntState {
            get { return nativeState; }
            // Throws after disposal. Subscribers are notified only on an actual change,
            // synchronously on the setting thread rather than through the UI thread.
            protected set
            {
                CheckDisposed();
                if (nativeState != value)
                {
                    nativeState = value;

                    SafeInvoke(antStateChangedEvent, this, nativeState);
                }
            }
        }

        public event AntStateChangedCallback AntStateChangedEvent
        {
            add { antStateChangedEvent += value; }
            remove { antStateChangedEvent -= value; }
        }

        public event ChannelResponseCallback ChannelResponseEvent
        {
            add { channelResponseEvent += value; }
            remove { channelResponseEvent -= value; }
        }

        public bool StartScan(ChannelDiscoveredCallback callback)
        {
            CheckDisposed();
            return DoStartScan(callback);
        }

        public void StopScan()
        {
            CheckDisposed();
            DoStopScan();
        }

        /// <summary>
        /// A null or empty address gives null. Unlike the other operations, this one does not check
        /// disposal.
        /// </summary>
        public AntChannelId GetChannelId(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return null;
            }
            return AntChannelId.FromString(address);
        }

        /// <summary>
        /// A null callback throws before any channel work. If DoConnectChannel fails, null is
        /// returned and the callback gets a null channel ID. The callback is queued to the UI
        /// thread, so it may run after this method returns.
        /// </summary>
        public ChannelConfiguration ConnectChannel(AntChannelId channelId, ChannelConnectedCallback callback)
        {
            CheckDisposed();
            if (callback == null)
            {
                throw new ArgumentNullException(nameof(callback));
            }
            var channelConfiguration = CreateChannelConfiguration(channelId);
            if (!DoConnectChannel(channelConfiguration))
            {
                channelConfiguration = null;
            }
            Caliburn.Micro.Execute.OnUIThreadAsync(() => { SafeInvoke(callback, this, channelConfiguration?.ChannelId); });
            return channelConfiguration;
        }

        protected abstract ChannelConfiguration CreateChannelConfiguration(AntChannelId channelId);

        /// <summary>
        /// A null configuration is ignored, but disposal is still checked first.
        /// </summary>
        public void ReleaseChannel(ChannelConfiguration config)
        {
            CheckDisposed();
            if (config != null)
            {
                DoReleaseChannel(config);
            }
        }

        private void CheckDisposed()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }

        /**
         * Channel management and response interface
         */
        public bool IsDisposed { get; private set; }
        /// <summary>
        /// Repeated calls do nothing. IsDisposed is set only after DoDispose returns, so state
        /// changes made during teardown still pass CheckDisposed; if DoDispose throws, the object
        /// stays undisposed.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            channelDiscoveredCallback = null;
            DoDispose();
            IsDisposed = true;
        }

        /// <summary>
        /// Response events are only logged, and only when the channel closes. Data messages of any
        /// of the six types become an AntChannelInfo holding the payload and RSSI (null when
        /// absent), and that info is posted to the discovery callback. Messages without a channel
        /// ID are dropped with a warning.
        /// </summary>
        protected void ScanChannelResponse(AntChannelId channelId, AntResponse response)
        {
            if (Debug)
            {
                // Byte 9 is shown only when the message has at least 10 bytes, as flagged extended
                // messages do.
                Log.Debug($"Scan Channel response {response.ResponseId:X}-{(response.MessageContents.Length > 9 ? response.MessageContents[9].ToString("X") : "")}: " + response.MessageContents.ToHexString());
            }
            switch (response.ResponseId)
            {
                case AntMessageId.ResponseEvent0X40:
                    var code = response.GetChannelEventCode();
                    if (code == AntEventId.EventChannelClosed0X07)
                    {
                        if (Debug)
                        {
                            Log.Debug("Scan Channel Closed");
                        }
                    }
                    break;

                case AntMessageId.BroadcastData0X4E:
                case AntMessageId.AcknowledgedData0X4F:
                case AntMessageId.BurstData0X50:
                case AntMessageId.ExtBroadcastData0X5D:
                case AntMessageId.ExtAcknowledgedData0X5E:
                case AntMessageId.ExtBurstData0X5F:
                    if (channelId == null)
                    {
                        Log.Warn("Unable to get ScanChannelResponse channelId");
                        return;
                    }
                    var info = new AntChannelInfo(channelId, response.GetData(), response.GetRssiFromExt());
                    // The field is read when the queued action runs, not when it is queued, so a
                    // Dispose in between hands SafeInvoke a null callback.
                    Caliburn.Micro.Execute.OnUIThreadAsync(() => { SafeInvoke(channelDiscoveredCallback, this, info); });
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Forwards response events and data messages to ChannelResponseEvent subscribers on the UI
        /// thread and drops every other message type.
        /// </summary>
        protected void ChannelResponse(AntChannelId channelId, AntResponse response)
        {
            if (Debug)
            {
                Log.Debug($"Channel response: {response.AntChannel}, {channelId.DeviceNumber:X}, " +
                          $"{response.ResponseId}, {response.MessageContents.ToHexString()}");
            }
            var shouldInvoke = false;
            switch (response.ResponseId)
            {
                case AntMessageId.ResponseEvent0X40:
                    // It's a response event, leave this to the callback
                    shouldInvoke = true;
                    break;
                case AntMessageId.BroadcastData0X4E:
                case AntMessageId.AcknowledgedData0X4F:
                case AntMessageId.BurstData0X50:
                case AntMessageId.ExtBroadcastData0X5D:
                case AntMessageId.ExtAcknowledgedData0X5E:
                case AntMessageId.ExtBurstData0X5F:
                    // It's a broadcast event, leave this to the callback
                    shouldInvoke = true;
                    break;
                default:
                    break;
            }
            if (shouldInvoke)
            {
                Caliburn.Micro.Execute.OnUIThreadAsync(() => { SafeInvoke(channelResponseEvent, this, channelId, response); });
            }
        }

        protected abstract void DoDispose();

        protected abstract bool DoStartScan(ChannelDiscoveredCallback callback);

        protected abstract void DoStopScan();

        protected abstract bool DoConnectChannel(ChannelConfiguration config);

        protected abstract void DoReleaseChannel(ChannelConfiguration config);

        public abstract bool WriteData(ChannelConfiguration config, byte[] data, WriteDataCallback writeDataCallback = null);

        /// <summary>
        /// Each overload packs its arguments in the delegate's parameter order, which the object
        /// array passed to ExceptionUtils.SafeInvoke must match.
        /// </summary>
        private static void SafeInvoke(ChannelDiscoveredCallback callback, IAntHwInterface hwInterface, AntChannelInfo info)
        {
            ExceptionUtils.SafeInvoke(callback, new object[] { hwInterface, info }, Log);
        }

        private static void SafeInvoke(WeakEvent<AntStateChangedCallback> callback, IAntHwInterface hwInterface, AntState antState)
        {
            ExceptionUtils.SafeInvoke(callback, new object[] { hwInterface, antState }, Log);
        }

        private static void SafeInvoke(WeakEvent<ChannelResponseCallback> callback, IAntHwInterface hwInterface, AntChannelId channelId, AntResponse response)
        {
            ExceptionUtils.SafeInvoke(callback, new object[] { hwInterface, channelId, response }, Log);
        }

        private static void SafeInvoke(ChannelConnectedCallback callback, IAntHwInterface source, AntChannelId channelId)
        {
            ExceptionUtils.SafeInvoke(callback, new object[] { source, channelId }, Log);
        }

        /// <summary>
        /// Protected so that subclasses can report the result of a WriteData call.
        /// </summary>
        protected static void SafeInvoke(WriteDataCallback callback, IAntHwInterface source, AntChannelId channelId, bool success)
        {
            ExceptionUtils.SafeInvoke(callback, new object[] { source, channelId, success }, Log);
        }
    }

    /// <summary>
    /// Its properties can be set only by the factory methods. The four identity properties read
    /// through ChannelId, so they need it to be set.
    /// </summary>
    public class ChannelConfiguration
    {
        public byte UserChannel { get; private set; }

        // ReSharper disable once InconsistentNaming
        public ChannelType ChannelType { get; private set; }

        // ReSharper disable once InconsistentNaming
        public ChannelTypeExtended ChannelTypeExtended { get; private set; }

        public byte Network { get; private set; }

        public AntChannelId ChannelId { get; private set; }

        public byte RadioFreq { get; private set; }

        public ushort ChannelPeriod { get; private set; }

        public ushort DeviceNumber => ChannelId.DeviceNumber;

        public bool PairingEnabled => ChannelId.PairingBit;

        public byte DeviceTypeId => (byte)ChannelId.DeviceTypeId;

        public byte TransmissionTypeId => ChannelId.TransmissionTypeId;

        /// <summary>
        /// A wildcard identity of all zeros combined with the always-search extended type lets the
        /// channel receive from any device. ChannelPeriod stays 0.
        /// </summary>
        private static ChannelConfiguration ScanChannelConfiguration(byte userChannel, byte network, byte radioFrequency)
        {
            return new ChannelConfiguration
            {
                UserChannel = userChannel,
                ChannelType = ChannelType.AdvTxRxOnlyOrRxAlwaysWildCard0X40,
                ChannelTypeExtended = ChannelTypeExtended.AlwaysSearch_0x01,
                Network = network,
                ChannelId = new AntChannelId(0, 0, 0),
                RadioFreq = radioFrequency
            };
        }

        /// <summary>
        /// Scanning uses user channel 0, network 0 and radio frequency 57.
        /// </summary>
        public static ChannelConfiguration AntPlusScanChannelConfiguration()
        {
            const byte userChannel = 0;
            const byte network = 0;
            const byte radioFrequency = 57;
            return ScanChannelConfiguration(userChannel, network, radioFrequency);
        }

        /// <summary>
        /// Builds a slave-receive channel for one device. ChannelTypeExtended keeps its enum
        /// default, and the caller supplies the period.
        /// </summary>
        public static ChannelConfiguration AntPlusChannelConfiguration(byte userChannel, AntChannelId channelId, ushort channelPeriod)
        {
            const byte network = 0;
            const byte radioFrequency = 57;
            return new ChannelConfiguration
            {
                UserChannel = userChannel,
                ChannelType = ChannelType.BaseSlaveReceive0X00,
                Network = network,
                ChannelId = channelId,
                RadioFreq = radioFrequency,
                ChannelPeriod = channelPeriod
            };
        }

        public override string ToString()
        {
            return $"Channel:{UserChannel:X}-{ChannelType:X}-{ChannelTypeExtended:X}-{Network:X};" +
                   $"Radio:{ChannelPeriod}-{RadioFreq};" +
                   $"ChannelId:{ChannelId}";
        }
    }

    /// <summary>
    /// Carries a serial error report: its source, its code and whether it is critical.
    /// </summary>
    public class SerialError
    {
        public object sender;
        public SerialErrorCode error;
        public bool isCritical;

        public SerialError(object sender, SerialErrorCode error, bool isCritical)
        {
            this.sender = sender;
            this.error = error;
            this.isCritical = isCritical;
        }
    }
}
