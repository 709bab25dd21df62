/*
 * Fills the ride statistics panel from the main rider's running totals and sample buffers. Awake
 * takes the view from the same GameObject and resolves the user manager, so it must run before any
 * other member is used. UpdateStatistics then pushes every figure to the view in the user's
 * current unit system. A missing buffer is sent as NaN. Only a desktop view also gets cadence,
 * W/kg and FTP share.
 */
using Caliburn.Micro;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.User;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Training.Statistics
{
	public class StatisticsController : ViewController
	{
		private StatisticsViewBase view;

		private IUserManager userManager;

		public float UIScale => userManager.GetLocalSettings().UIScale;

		/// <summary>
		/// Read from the user on every access, so a change of unit system shows on the next update.
		/// </summary>
		private UnitSystem unitSystem => userManager.GetUser().UnitSystem;

		public bool StatisticsDisplayed => view.Active;

		protected override void Awake()
		{
			base.Awake();
			view = GetComponent<StatisticsViewBase>();
			userManager = IoC.Get<IUserManager>();
		}

		public void SetSize(bool compact)
		{
			view.SetSize(compact);
		}

		public void UpdateStatistics(RouteRider mainRider)
		{
			view.SetDistanceStatistic(mainRider.Distance, unitSystem);
			// Remaining distance is the route length minus how far along the route the rider is.
			var distanceToFinish = mainRider.Route.Length - mainRider.RouteDistance;
			view.SetDistanceToFinishStatistic(distanceToFinish, unitSystem);
			view.SetElevationStatistic(mainRider.Climb, unitSystem);
			// Average slope in percent is total climb over distance, for example 50 climbed over
			// 1000 gives 5. With no distance yet it is NaN instead of a division by zero. Max
			// slope is scaled from a fraction to percent.
			view.SetSlopeStatistic((mainRider.Distance > 0) ? ((mainRider.Climb / mainRider.Distance) * 100) : double.NaN, mainRider.MaxSlope * 100);
			ActivityValuesBuffer powerBuffer = mainRider.GetSamplesBuffer(Backend.SydenorAttribute.Power);
			if (powerBuffer != null)
			{
				view.SetPowerStatistics(powerBuffer.Average, powerBuffer.Maximum);
			}
			else
			{
				view.SetPowerStatistics(double.NaN, double.NaN);
			}
			view.SetTssIfStatistic(mainRider.TrainingStressScore, mainRider.IntensityFactor);
			ActivityValuesBuffer speedBuffer = mainRider.GetSamplesBuffer(Backend.SydenorAttribute.Speed);
			if (speedBuffer != null)
			{
				view.SetSpeedStatistic(speedBuffer.Average, speedBuffer.Maximum, unitSystem);
			}
			else
			{
				view.SetSpeedStatistic(double.NaN, double.NaN, unitSystem);
			}
			view.SetEnergyStatistic(mainRider.Work);
			ActivityValuesBuffer heartRateBuffer = mainRider.GetSamplesBuffer(Backend.SydenorAttribute.HeartRate);
			if (heartRateBuffer != null)
			{
				view.SetHeartRateStatistic(heartRateBuffer.Average, heartRateBuffer.Maximum);
			}
			else
			{
				view.SetHeartRateStatistic(double.NaN, double.NaN);
			}
			if (view is StatisticsViewDesktop statisticsViewDesktop)
			{
				ActivityValuesBuffer cadenceBuffer = mainRider.GetSamplesBuffer(Backend.SydenorAttribute.Cadence);
				if (cadenceBuffer != null)
				{
					statisticsViewDesktop.SetCadenceStatistic(cadenceBuffer.Average, cadenceBuffer.Maximum);
				}
				else
				{
					statisticsViewDesktop.SetCadenceStatistic(double.NaN, double.NaN);
				}
				if (powerBuffer != null)
				{
					// Watts per kilogram, for example 200 average over 80 kg gives 2.5.
					statisticsViewDesktop.SetWpkgStatistic(powerBuffer.Average / mainRider.Weight, powerBuffer.Maximum / mainRider.Weight);
					// Power as a percentage of FTP, for example 200 average against an FTP of 250
					// gives 80.
					statisticsViewDesktop.SetFtpStatistic(powerBuffer.Average / mainRider.Ftp * 100, powerBuffer.Maximum / mainRider.Ftp * 100);
				}
				else
				{
					statisticsViewDesktop.SetWpkgStatistic(double.NaN, double.NaN);
					statisticsViewDesktop.SetFtpStatistic(double.NaN, double.NaN);
				}
			}
		}
	}
}
