/*
 * Uses the base automatic-connection screen unchanged and adds no navigation handling.
 */
namespace Sydenor.UI.Device
{
    public class DeviceAutomaticConnectionScreenMobile : DeviceAutomaticConnectionScreenBase
    {
    }
}
