/*
 * Desktop device source view; it adds nothing to DeviceSourceViewBase.
 */
namespace Sydenor.UI.Device
{
    public class DeviceSourceViewDesktop : DeviceSourceViewBase {}
}
