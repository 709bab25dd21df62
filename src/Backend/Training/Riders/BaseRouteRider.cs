/*
 * Shared route logic for riders driven by real input. It holds the route, the rider's distance
 * along it and lap settings, and it advances that distance from Speed on each update. Distance
 * keeps growing, but RouteDistance stops at the route's length. Crossing that length sets
 * FinishTime and raises FinishLineCrossed once per crossing. BackToStart resets the distance,
 * speed and finish time.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using MPCommon.Messages;
using PeldaRia.Utils.Clocks;
using PeldaRia.Maths;
using PeldaRia.Trajectories;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.Network;
using Sydenor.Backend.Route;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.User;
using UnityEngine;
using Color = UnityEngine.Color;

namespace Sydenor.Backend.Training.Riders
{
	public abstract class BaseRouteRider : RealRider, IRouteRider
	{
		private int lapCount;
		private double lapLength;

		public event Action<IRouteRider> FinishLineCrossed = _ => { };

		protected BaseRouteRider(BaseRouteRiderSettings settings) : base(settings)
		{
			Route = settings.Route;
			AvatarUrl = settings.UserData.AvatarUrl;
			// A forced jersey id overrides the user's own.
			JerseyId = settings.ForceJerseyId ?? settings.UserData.JerseyId;
			lapCount = 1;
			lapLength = settings.Route.Length;
			// Holds double.MaxValue until the finish line is crossed.
			FinishTime = double.MaxValue;
			var assetInstanceManager = IoC.Get<IAssetInstanceManager>();
			AvatarSetup = assetInstanceManager.ApplyForcedPreset(settings.AvatarSetup, settings.ForceMalePresetId, settings.ForceFemalePresetId);
		}

		public Trajectory Route { get; }
		public double RouteDistance { get; set; }
		/// <summary>
		/// With more than one lap, MultiLapRouteUtils turns the total route distance into the
		/// distance within the current lap.
		/// </summary>
		public double LapDistance => lapCount <= 1 ? RouteDistance : MultiLapRouteUtils.GetLapDistance(RouteDistance, lapLength);
		public int JerseyId { get; }
		public bool IsAtFinish => RouteDistance >= Route.Length;
		public double FinishTime { get; private set; }
		public bool HiddenInRiderListViews { get; set; }

		public virtual void BackToStart()
		{
			RouteDistance = 0;
			Speed = 0;
			FinishTime = double.MaxValue;
		}

		public void SetMultiLap(int lapCount, double lapLength)
		{
			this.lapCount = lapCount;
			this.lapLength = lapLength;
		}


		public UserAvatarSetup AvatarSetup { get; }

		protected void UpdateDistance(double deltaTrainingTime)
		{
			double preDistance = RouteDistance;
			double deltaDistance = Speed * deltaTrainingTime;
			Distance += deltaDistance;
			RouteDistance += deltaDistance;
			RouteDistance = Math.Min(RouteDistance, Route.Length);

			// Because RouteDistance is clamped to the length, only the step that moves it from
			// below the length up to it passes this test.
			if (preDistance < Route.Length && RouteDistance >= Route.Length)
			{
				FinishTime = TrainingTime + StartTimeOffset;   
				FinishLineCrossed(this);
			}
		}

		protected override void UpdateAchievements()
		{
			base.UpdateAchievements();
			CareerSession.UpdateAchievements(CareerAchievementSampleAttribute.Distance,
				new Dictionary<string, double> { {"sample", Distance } });			
		}
	}
}
