/*
 * Base for Lorvavo hardware interfaces. It declares the event, state, version, training-control,
 * read and set members that subclasses implement, and supplies a dispose pattern in which
 * subclasses write only DoDispose.
 */
using System;

namespace Sydenor.Backend.Device.LorvaVo.HwInterface {
	public abstract class BaseTgHwInterface : ITgHwInterface, IDisposable {
		public abstract event DataChangedCallback DataChangedEvent;
		public abstract event OnReadyCallback OnReadyEvent;

		public abstract TgState TgState { get; }

		public abstract bool IsRun();

		public abstract bool IsBike();

		public abstract bool IsReady();

		public abstract string GetSwVersion();

		public abstract string GetLowKitFwVersion();

		public abstract string GetFirmwareVersion();

		public abstract string GetSerialNumber();

		public abstract void StartTraining();

		public abstract void PauseTraining();

		public abstract void ResumeTraining();

		public abstract void StopTraining();

		public abstract int ReadPower();

		public abstract int ReadCadence();

		public abstract double ReadSpeed();

		public abstract int ReadHeartRate();

		public abstract void SetPower(int power);

		public abstract void SetSimulation(double slope, double cwr, double crr);

		public abstract void SetDistance(double distanceMeters);

		#region IDisposable

		public bool IsDisposed { get; private set; }

		~BaseTgHwInterface() {
			DoDispose();
		}

		protected abstract void DoDispose();

		/// <summary>
		/// DoDispose runs at most once through this path, and SuppressFinalize then keeps the
		/// finalizer from running it again. IsDisposed is set only after DoDispose returns, so if
		/// DoDispose throws, the object still counts as undisposed.
		/// </summary>
		public void Dispose() {
			if (IsDisposed) {
				return;
			}

			DoDispose();

			GC.SuppressFinalize(this);

			IsDisposed = true;
		}

		#endregion
	}
}
