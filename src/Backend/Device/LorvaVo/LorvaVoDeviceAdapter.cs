/*
 * Adds no behavior: the constructor hands the interface, which may be null, straight to
 * BaseLorvaVoDeviceAdapter.
 */
using JetBrains.Annotations;
using Sydenor.Backend.Device.LorvaVo.HwInterface;

namespace Sydenor.Backend.Device.LorvaVo {
	public class LorvaVoDeviceAdapter : BaseLorvaVoDeviceAdapter {
		public LorvaVoDeviceAdapter([CanBeNull] ITgHwInterface hwInterface, [NotNull] IDeviceEnvironment settings)
			: base(hwInterface, settings) {
		}
	}
}
