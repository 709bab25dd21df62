/*
 * Turns a text message from the native BLE plugin into a message type plus a list of content
 * fields. The message is split on '~'. The first segment picks the type through an exact,
 * case-sensitive match against a fixed set of names, and the remaining segments, in order, become
 * Content. An unknown type name throws, so a caller gets either a fully parsed message or an
 * exception, never a partial result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Device.Ble.HwInterface
{
    /// <summary>
    /// It is immutable after construction, and the only way to create an instance is
    /// ParseStringMessage.
    /// </summary>
    public class BleBaseMessage
    {
        public BleMessageType Type { get; }

        public IReadOnlyList<string> Content { get; }

        private BleBaseMessage(BleMessageType type, IEnumerable<string> content)
        {
            Type = type;
            // The content is copied into a new list, so Content stays fixed whatever happens to
            // the source sequence.
            Content = content.ToList();
        }

        /// <summary>
        /// Example: "PeripheralConnected~a~b" splits into three segments, giving Type
        /// PeripheralConnected and Content ["a", "b"], and a message with no separator gives empty
        /// Content. Null and empty input both raise ArgumentNullException.
        /// </summary>
        public static BleBaseMessage ParseStringMessage(string message)
        {
            if (string.IsNullOrEmpty(message))
            { throw new ArgumentNullException(nameof(message)); }

            var parts = message.Split(MessageSeparator);
            if (parts.Length == 0)
            { throw new ArgumentException("Ble message from native plugin can not be parsed - $" + message); }

            var type = TypeFromString(parts[0]);
            if (type != BleMessageType.HwInterfaceDeInitialized && parts.Length < 1)
            { throw new ArgumentException("Invalid native plugin message. Message has to contain some content data - $" + message); }

            // Skip(1) drops the type segment, and empty fields between adjacent separators are
            // kept, so "PeripheralConnected~~y" gives Content ["", "y"].
            return new BleBaseMessage(type, parts.Skip(1));
        }

        /// <summary>
        /// Maps a wire name to BleMessageType. The wire string for HwInterfaceDeInitialized is
        /// "HwInterfaceReleased", and the log message maps to BleMessageType.Log.
        /// </summary>
        private static BleMessageType TypeFromString(string messageTypeStr)
        {
            switch (messageTypeStr)
            {
                case HwInterfaceLogMessage:
                    return BleMessageType.Log;
                case ManagerStateUpdatedMessage:
                    return BleMessageType.ManagerStateUpdated;
                case PeripheralDiscoveredMessage:
                    return BleMessageType.PeripheralDiscovered;
                case PeripheralConnectedMessage:
                    return BleMessageType.PeripheralConnected;
                case PeripheralDisconnectedMessage:
                    return BleMessageType.PeripheralDisconnected;
                case ServicesDiscoveredMessage:
                    return BleMessageType.ServicesDiscovered;
                case CharacteristicsDiscoveredMessage:
                    return BleMessageType.CharacteristicsDiscovered;
                case CharacteristicUpdatedMessage:
                    return BleMessageType.CharacteristicUpdated;
                case CharacteristicWroteMessage:
                    return BleMessageType.CharacteristicWrote;
                case HwInterfaceDeInitializedMessage:
                    return BleMessageType.HwInterfaceDeInitialized;
                case HwInterfaceErrorMessage:
                    return BleMessageType.HwInterfaceError;
                case CharacteristicNotificationEnabledMessage:
                    return BleMessageType.CharacteristicNotificationEnabled;
                // Any other string throws ArgumentOutOfRangeException carrying the offending
                // value, and so does a known name in different letter case.
                default:
                    throw new ArgumentOutOfRangeException(nameof(messageTypeStr), messageTypeStr,
                        $"message type string can not be mapped to any known message type");
            }
        }

        /// <summary>
        /// The field separator in every plugin message; a '~' inside a field would split that field
        /// in two.
        /// </summary>
        private const char MessageSeparator = '~';

        private const string HwInterfaceDeInitializedMessage = "HwInterfaceReleased";
        private const string HwInterfaceErrorMessage = "HwInterfaceError";
        private const string HwInterfaceLogMessage = "HwInterfaceLog";
        private const string ManagerStateUpdatedMessage = "ManagerStateUpdated";
        private const string PeripheralDiscoveredMessage = "PeripheralDiscovered";
        private const string PeripheralConnectedMessage = "PeripheralConnected";
        private const string PeripheralDisconnectedMessage = "PeripheralDisconnected";
        private const string ServicesDiscoveredMessage = "ServicesDiscovered";
        private const string CharacteristicsDiscoveredMessage = "CharacteristicsDiscovered";
        private const string CharacteristicUpdatedMessage = "CharacteristicUpdated";
        private const string CharacteristicWroteMessage = "CharacteristicWrote";
        private const string CharacteristicNotificationEnabledMessage = "CharacteristicNotificationEnabled";
    }
}
