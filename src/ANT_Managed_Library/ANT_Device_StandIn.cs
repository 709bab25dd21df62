// Stand-in for the rest of the ANT managed library (ANT_Device, ANT_Channel, ANT_Response,
// ANT_ReferenceLibrary, ANT_Common, ANT_Exception): one ANT USB stick is found, and its receive
// channels hear the simulated fitness-equipment trainer of SimulatedTrainer.cs.
using System;
using System.Linq;
using System.Threading;

namespace ANT_Managed_Library
{
    public delegate void dDeviceResponseHandler(ANT_Response response);

    public delegate void dSerialErrorHandler(ANT_Device sender, ANT_Device.serialErrorCode error, bool isCritical);

    /// <summary>
    /// An error of the ANT library or stick.
    /// </summary>
    public class ANT_Exception : Exception
    {
        public ANT_Exception(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// How an acknowledged send ended.
    /// </summary>
    public enum MessagingReturnCode : byte
    {
        Fail = 0,
        Pass = 1
    }

    /// <summary>
    /// Why the stick restarted, from the startup message: 0 is power-on, each other bit a cause.
    /// </summary>
    [Flags]
    public enum StartupMessage : byte
    {
        PowerOnReset = 0x00,
        HardwareReset = 0x01,
        WatchdogReset = 0x02,
        CommandReset = 0x20,
        SynchronousReset = 0x40,
        SuspendReset = 0x80
    }

    /// <summary>
    /// Library-wide calls.
    /// </summary>
    public static class ANT_Common
    {
        /// <summary>
        /// One ANT USB stick is attached here.
        /// </summary>
        public static int getNumDetectedUSBDevices()
        {
            return 1;
        }
    }

    /// <summary>
    /// Codes and flags of the ANT message protocol; each name ends with its value.
    /// </summary>
    public static class ANT_ReferenceLibrary
    {
        public enum ChannelType : byte
        {
            BASE_Slave_Receive_0x00 = 0x00,
            BASE_Master_Transmit_0x10 = 0x10
        }

        [Flags]
        public enum ChannelTypeExtended : byte
        {
            ADV_Normal_0x00 = 0x00
        }

        [Flags]
        public enum LibConfigFlags : byte
        {
            MESG_OUT_INC_RSSI_0x40 = 0x40,
            MESG_OUT_INC_DEVICE_ID_0x80 = 0x80
        }

        public enum RequestMessageID : byte
        {
            VERSION_0x3E = 0x3E
        }

        public enum ANTMessageID : byte
        {
            RESPONSE_EVENT_0x40 = 0x40,
            UNASSIGN_CHANNEL_0x41 = 0x41,
            ASSIGN_CHANNEL_0x42 = 0x42,
            CHANNEL_MESG_PERIOD_0x43 = 0x43,
            CHANNEL_SEARCH_TIMEOUT_0x44 = 0x44,
            CHANNEL_RADIO_FREQ_0x45 = 0x45,
            NETWORK_KEY_0x46 = 0x46,
            OPEN_CHANNEL_0x4B = 0x4B,
            CLOSE_CHANNEL_0x4C = 0x4C,
            REQUEST_0x4D = 0x4D,
            BROADCAST_DATA_0x4E = 0x4E,
            STANDARD_ACKNOWLDGE_DATA_0x4F = 0x4F,
            BURST_DATA_0x50 = 0x50,
            CHANNEL_ID_0x51 = 0x51,
            STANDARD_ADV_BROADCAST_DATA_0x5D = 0x5D,
            STANDARD_ADV_ACK_DATA_0x5E = 0x5E,
            STANDARD_ADV_BURST_DATA_0x5F = 0x5F,
            SET_LP_SEARCH_TIMEOUT_0x63 = 0x63,
            RX_EXT_MESGS_ENABLE_0x66 = 0x66,
            LIB_CONFIG_0x6E = 0x6E,
            STARTUP_MESG_0x6F = 0x6F,
            VERSION_0x3E = 0x3E
        }

        public enum ANTEventID : byte
        {
            EVENT_RX_SEARCH_TIMEOUT_0x01 = 0x01,
            EVENT_RX_FAIL_0x02 = 0x02,
            EVENT_TX_0x03 = 0x03,
            EVENT_TRANSFER_RX_FAILED_0x04 = 0x04,
            EVENT_TRANSFER_TX_COMPLETED_0x05 = 0x05,
            EVENT_TRANSFER_TX_FAILED_0x06 = 0x06,
            EVENT_CHANNEL_CLOSED_0x07 = 0x07,
            EVENT_RX_FAIL_GO_TO_SEARCH_0x08 = 0x08,
            EVENT_CHANNEL_COLLISION_0x09 = 0x09,
            EVENT_TRANSFER_TX_START_0x0A = 0x0A,
            CHANNEL_IN_WRONG_STATE_0x15 = 0x15,
            INVALID_MESSAGE_0x28 = 0x28
        }
    }

    /// <summary>
    /// A message from the stick: for a response event, contents[1] is the message answered and
    /// contents[2] the event code.
    /// </summary>
    public class ANT_Response
    {
        public byte antChannel;
        public DateTime timeReceived;
        public byte responseID;
        public byte[] messageContents;

        public ANT_ReferenceLibrary.ANTMessageID getMessageID()
        {
            return (ANT_ReferenceLibrary.ANTMessageID)messageContents[1];
        }

        public ANT_ReferenceLibrary.ANTEventID getChannelEventCode()
        {
            return (ANT_ReferenceLibrary.ANTEventID)messageContents[2];
        }
    }

    /// <summary>
    /// Text about the stick's USB identity.
    /// </summary>
    public class ANT_DeviceInfo
    {
        public string printProductDescription()
        {
            return string.Empty;
        }

        public string printSerialString()
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// What the stick can do.
    /// </summary>
    public class ANT_DeviceCapabilities
    {
        public string printCapabilities()
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// One radio channel of a stick. While open, a receive channel whose id matches the simulated
    /// trainer's (0 is a wildcard) gets the trainer's broadcast pages every 0.25 s, on a timer thread
    /// as the library's reader thread would.
    /// </summary>
    public class ANT_Channel : IDisposable
    {
        private readonly ANT_Device device;
        private readonly byte number;
        private long deviceNumber;
        private long deviceType;
        private long transmissionType;
        private long radioFrequency;
        private Timer timer;

        public ANT_Channel(ANT_Device device, byte number)
        {
            this.device = device;
            this.number = number;
        }

        public event dChannelResponseHandler channelResponse;

        public bool assignChannel(ANT_ReferenceLibrary.ChannelType channelType, long networkNumber, long responseWaitTime) => true;

        public bool assignChannelExt(ANT_ReferenceLibrary.ChannelType channelType, long networkNumber, ANT_ReferenceLibrary.ChannelTypeExtended extendedType, long responseWaitTime) => true;

        public bool setChannelID(long deviceNumber, bool pairingEnabled, long deviceTypeId, long transmissionTypeId, long responseWaitTime)
        {
            this.deviceNumber = deviceNumber;
            deviceType = deviceTypeId;
            transmissionType = transmissionTypeId;
            return true;
        }

        public bool setChannelFreq(long radioFrequency, long responseWaitTime)
        {
            this.radioFrequency = radioFrequency;
            return true;
        }

        public bool setChannelPeriod(long messagePeriod, long responseWaitTime) => true;

        public bool setLowPrioritySearchTimeout(long timeout, long responseWaitTime) => true;

        public bool setChannelSearchTimeout(long timeout, long responseWaitTime) => true;

        public bool openChannel(long responseWaitTime)
        {
            timer?.Dispose();
            timer = new Timer(_ => Receive(), null, SimulatedTrainer.MessagePeriodMs, SimulatedTrainer.MessagePeriodMs);
            return true;
        }

        /// <summary>
        /// Stops receiving and reports EVENT_CHANNEL_CLOSED.
        /// </summary>
        public bool closeChannel()
        {
            Dispose();
            Raise(ANT_ReferenceLibrary.ANTMessageID.RESPONSE_EVENT_0x40, new byte[] { number, 0x01, (byte) ANT_ReferenceLibrary.ANTEventID.EVENT_CHANNEL_CLOSED_0x07 });
            return true;
        }

        public bool unassignChannel() => true;

        /// <summary>
        /// Passes when the channel is open on the trainer, which takes the page.
        /// </summary>
        public MessagingReturnCode sendAcknowledgedData(byte[] data, long responseWaitTime)
        {
            if (timer == null || !HearsTrainer())
            {
                return MessagingReturnCode.Fail;
            }
            SimulatedTrainer.InRange.Take(data);
            return MessagingReturnCode.Pass;
        }

        public void Dispose()
        {
            timer?.Dispose();
            timer = null;
        }

        private bool HearsTrainer()
        {
            return radioFrequency == SimulatedTrainer.RadioFrequency
                   && (deviceNumber == 0 || deviceNumber == SimulatedTrainer.DeviceNumber)
                   && (deviceType == 0 || deviceType == SimulatedTrainer.DeviceType)
                   && (transmissionType == 0 || transmissionType == SimulatedTrainer.TransmissionType);
        }

        /// <summary>
        /// Broadcast data: the channel number, the 8-byte page, then, when the stick's library
        /// config asks for them, the flag byte, the sender's id and its RSSI.
        /// </summary>
        private void Receive()
        {
            if (!HearsTrainer())
            {
                return;
            }
            var contents = new[] { number }.Concat(SimulatedTrainer.InRange.NextPage());
            var flags = device.LibConfig;
            if (flags != 0)
            {
                contents = contents.Append((byte) flags);
            }
            if (flags.HasFlag(ANT_ReferenceLibrary.LibConfigFlags.MESG_OUT_INC_DEVICE_ID_0x80))
            {
                contents = contents.Concat(new byte[] { SimulatedTrainer.DeviceNumber & 0xFF, SimulatedTrainer.DeviceNumber >> 8, SimulatedTrainer.DeviceType, SimulatedTrainer.TransmissionType });
            }
            if (flags.HasFlag(ANT_ReferenceLibrary.LibConfigFlags.MESG_OUT_INC_RSSI_0x40))
            {
                contents = contents.Concat(new byte[] { 0x20, unchecked((byte) -60), 0 });
            }
            Raise(ANT_ReferenceLibrary.ANTMessageID.BROADCAST_DATA_0x4E, contents.ToArray());
        }

        private void Raise(ANT_ReferenceLibrary.ANTMessageID id, byte[] contents)
        {
            channelResponse?.Invoke(new ANT_Response { antChannel = number, timeReceived = DateTime.Now, responseID = (byte) id, messageContents = contents });
        }
    }

    /// <summary>
    /// The ANT USB stick, with eight channels.
    /// </summary>
    public class ANT_Device : IDisposable
    {
        public enum serialErrorCode
        {
            DeviceConnectionLost
        }

        public enum DeviceNotificationCode : byte
        {
            Reset = 0x01,
            Shutdown = 0x02
        }

        /// <summary>
        /// A raw message as read from the stick.
        /// </summary>
        public class ANTMessage
        {
        }

        /// <summary>
        /// What received messages carry after the payload, as set by setLibConfig.
        /// </summary>
        public ANT_ReferenceLibrary.LibConfigFlags LibConfig { get; private set; }

        public event dDeviceResponseHandler deviceResponse;

        public event dSerialErrorHandler serialError;

        /// <summary>
        /// Reports the startup message of a command reset.
        /// </summary>
        public void ResetSystem()
        {
            deviceResponse?.Invoke(new ANT_Response { timeReceived = DateTime.Now, responseID = (byte) ANT_ReferenceLibrary.ANTMessageID.STARTUP_MESG_0x6F, messageContents = new[] { (byte) StartupMessage.CommandReset } });
        }

        public bool setLibConfig(ANT_ReferenceLibrary.LibConfigFlags flags, long responseWaitTime)
        {
            LibConfig = flags;
            return true;
        }

        public bool enableRxExtendedMessages(bool enable, long responseWaitTime) => true;

        public bool setNetworkKey(long networkNumber, byte[] networkKey, long responseWaitTime) => true;

        public int getNumChannels() => 8;

        public ANT_Channel getChannel(long channelNumber) => new ANT_Channel(this, (byte) channelNumber);

        public ushort getDeviceUSBVID() => 0;

        public ushort getDeviceUSBPID() => 0;

        public ANT_DeviceInfo getDeviceUSBInfo() => new ANT_DeviceInfo();

        public void requestMessage(ANT_ReferenceLibrary.RequestMessageID messageId)
        {
        }

        public ANT_DeviceCapabilities getDeviceCapabilities(long responseWaitTime) => new ANT_DeviceCapabilities();

        public void Dispose()
        {
        }
    }
}
