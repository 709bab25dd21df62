using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Accepts device commands of the supported command types.
    /// </summary>
    public interface IDeviceCommandProcessor
    {
        CommandType SupportedCommands { get; }

        bool SupportsCommands(CommandType flags);

        /// <summary>
        /// False when the command was not sent; the outcome of a sent command arrives through its
        /// action.
        /// </summary>
        bool SendCommand(Command command);
    }
}
