using System;

namespace Sydenor.Backend.Device.Ant.HwInterface
{
    /// <summary>
    /// State of the ANT stick behind a hardware interface.
    /// </summary>
    public enum AntState
    {
        Unavailable,
        NotReady,
        Ready,
        ReadyNoChannelAvailable,
        Disposed
    }

    /// <summary>
    /// ANT message ids of the messages the app handles; the Response names are the same ids seen as
    /// channel data.
    /// </summary>
    public enum AntMessageId : byte
    {
        ResponseEvent0X40 = 0x40,
        BroadcastData0X4E = 0x4E,
        AcknowledgedData0X4F = 0x4F,
        BurstData0X50 = 0x50,
        ExtBroadcastData0X5D = 0x5D,
        ExtAcknowledgedData0X5E = 0x5E,
        ExtBurstData0X5F = 0x5F,
        ResponseBroadcastData0X4E = 0x4E,
        ResponseAcknowledgedData0X4F = 0x4F,
        ResponseBurstData0X50 = 0x50,
        ResponseBroadcastManuDataExt0X5D = 0x5D,
        ResponseBroadcastPowerData0X5E = 0x5E,
        ResponseBurstDataExt0X5F = 0x5F
    }

    /// <summary>
    /// ANT channel event codes carried in byte 2 of a response event.
    /// </summary>
    public enum AntEventId : byte
    {
        EventRxSearchTimeout0X01 = 0x01,
        EventChannelClosed0X07 = 0x07,
        EventRxFailGoToSearch0X08 = 0x08
    }

    /// <summary>
    /// ANT channel types, numbered as the ANT stick expects them.
    /// </summary>
    public enum ChannelType : byte
    {
        BaseSlaveReceive0X00 = 0x00,
        AdvTxRxOnlyOrRxAlwaysWildCard0X40 = 0x40
    }

    /// <summary>
    /// Extended assignment flags of an ANT channel.
    /// </summary>
    [Flags]
    public enum ChannelTypeExtended : byte
    {
        None = 0x00,
        AlwaysSearch_0x01 = 0x01
    }

    /// <summary>
    /// Flag byte of a flagged extended message: which optional fields follow the payload.
    /// </summary>
    [Flags]
    public enum LibConfigFlags : byte
    {
        MESG_OUT_INC_RSSI_0x40 = 0x40,
        MESG_OUT_INC_DEVICE_ID_0x80 = 0x80
    }

    /// <summary>
    /// Serial link errors reported by the ANT stick.
    /// </summary>
    public enum SerialErrorCode
    {
        SerialWriteError,
        SerialReadError,
        DeviceConnectionLost,
        MessageLost
    }

    /// <summary>
    /// Signal strength of a received extended message, in dBm.
    /// </summary>
    public struct Rssi
    {
        public byte MeasurementType;
        public sbyte Value;
        public byte Threshold;
    }
}
