/*
 * Callback that receives a command's response status and its untyped response data.
 */
namespace Sydenor.Backend.Device.Commands
{
    public delegate void CommandAction(CommandResponseStatus responseStatus, object responseData);
}
