/*
 * Supplies hardware interfaces to the adapters. Each simulator call returns a new instance whose
 * timer is already running.
 */
using Sydenor.Backend.Device.LorvaVo.HwInterface;
using Sydenor.Backend.Device.LorvaVo.HwInterface.Simulator;

namespace Sydenor.Backend.Device.LorvaVo {
	public static class TgHwInterfaceFactory {
		public static ITgHwInterface CreateHwInterface() {
			// Always returns null, so LorvaVoDeviceAdapter ends up Unavailable.
			return null;
		}

		public static ITgHwInterface CreateSimulatorHwInterface() {
			return new TgSimulatorHwInterface();
		}
	}
}
