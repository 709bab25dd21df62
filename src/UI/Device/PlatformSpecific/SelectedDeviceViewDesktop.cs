/*
 * Desktop selected-device view that keeps every base behaviour unchanged.
 */
namespace Sydenor.UI.Device.PlatformSpecific
{
    public class SelectedDeviceViewDesktop : SelectedDeviceViewBase
    {
    }
}
