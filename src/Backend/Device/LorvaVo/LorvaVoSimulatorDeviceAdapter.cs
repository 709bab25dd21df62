/*
 * Identical in behavior to LorvaVoDeviceAdapter: all logic lives in BaseLorvaVoDeviceAdapter,
 * which receives the possibly null interface.
 */
using JetBrains.Annotations;
using Sydenor.Backend.Device.LorvaVo.HwInterface;

namespace Sydenor.Backend.Device.LorvaVo {
	public class LorvaVoSimulatorDeviceAdapter : BaseLorvaVoDeviceAdapter {
		public LorvaVoSimulatorDeviceAdapter([CanBeNull] ITgHwInterface hwInterface, [NotNull] IDeviceEnvironment settings)
			: base(hwInterface, settings) {
		}
	}
}
