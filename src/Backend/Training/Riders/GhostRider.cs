/*
 * Simulated rider that follows a route without network input. Power, Cadence and DraftingParameter
 * are set from outside. On each update, the power and the route slope at the current distance go
 * into the physical model to get a new speed. RouteDistance then advances, is clamped to the route
 * length, and raises FinishLineCrossed on the step that reaches the end. Lap handling, BackToStart
 * and the finish logic mirror BaseRouteRider, but this class keeps its own copies.
 */
using System;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Route;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.User;
using PeldaRia.Maths;
using PeldaRia.Trajectories;
using UnityEngine;

namespace Sydenor.Backend.Training.Riders
{
	public class GhostRider : SydenorRider, IRouteRider
	{
		private int lapCount;
		private double lapLength;

		public event Action<IRouteRider> FinishLineCrossed = _ => { };

		/// <summary>
		/// Scales uphill slopes only: at 0.5 a slope of 0.06 becomes 0.03, while descents are never
		/// changed.
		/// </summary>
		public double RealityLevel { get; set; } = 1;
		public double ForceReductionCoefficient { get; set; } = 1;

		public GhostRider(GhostRiderSettings settings)
			: base(settings)
		{
			Username = settings.UserName;
			Gender = settings.Gender;
			JerseyId = settings.JerseyId;
			Ftp = settings.Ftp;
			AvatarUrl = settings.AvatarUrl;
			Cadence = settings.DefaultCadence;
			DefaultCadence = settings.DefaultCadence;
			SetUserColor(settings.UserColor);
			SetSkinColor(settings.SkinColor);
			Route = settings.Route;
			FinishTime = double.MaxValue;
			lapCount = 1;
			lapLength = settings.Route.Length;
			AvatarSetup = settings.AvatarSetup;
		}

		public int Id { get => riderId; set => riderId = value; }
		public Trajectory Route { get; private set; }

		public double RouteDistance { get; set; }

		public double Power { get; set; }
		public double Speed { get; set; }
		public double Cadence { get; set; }
		public double DefaultCadence { get; }

		public double LapDistance => lapCount > 1 ? MultiLapRouteUtils.GetLapDistance(RouteDistance, lapLength) : RouteDistance;

		public bool IsAtFinish => RouteDistance >= Route.Length;
		public double FinishTime { get; private set; }

		public int JerseyId { get; }

		public override string NameShort => Username;
		public override string NameLong => Username;
		
		public double DraftingParameter { get; set; }
		public bool HiddenInRiderListViews { get; set; }
		public UserAvatarSetup AvatarSetup { get; }

		public void BackToStart()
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

		public void SetUserColor(Color userColor) => UserColor = userColor;

		public void SetSkinColor(Color skinColor) => SkinColor = skinColor;

		public override double GetCurrentValue(SydenorAttribute attribute)
		{
			switch (attribute)
			{
				// Latitude and longitude are read from the route at RouteDistance and are NaN
				// without a route. SupportAttribute does not list them.
				case SydenorAttribute.Latitude: return Route?.GetLatLon(RouteDistance).x ?? double.NaN;
				case SydenorAttribute.Longitude: return Route?.GetLatLon(RouteDistance).y ?? double.NaN;
				case SydenorAttribute.Distance: return RouteDistance;
				case SydenorAttribute.Power: return Power;
				case SydenorAttribute.Speed: return Speed;
				case SydenorAttribute.Cadence: return Cadence;
				default: return double.NaN;
			}
		}

		protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime)
		{
			// Zero, negative or longer-than-one-second training steps are skipped, which keeps a
			// stall or pause from moving the ghost in one jump.
			if (!ShouldUpdateCurrentValues(deltaTrainingTime))
				return;

			double power = GetCurrentValue(SydenorAttribute.Power);
			// A NaN power counts as 0, so the model still yields a speed.
			if (double.IsNaN(power))
				power = 0;

			double currentSlope = Route.GetSlope(RouteDistance);
			if (currentSlope > 0)
				currentSlope *= RealityLevel;
			// Speed uses the frame's deltaTime, while the distance below uses deltaTrainingTime.
			Speed = PhysicalModel.CalculateSpeed(Speed, power, currentSlope, DraftingParameter, deltaTime, 1);

			double routeLength = Route.Length;
			double prevDistance = RouteDistance;
			double deltaDistance = Speed * deltaTrainingTime;
			RouteDistance += deltaDistance;
			RouteDistance = Math.Min(RouteDistance, routeLength);

			// With RouteDistance clamped to the length, this holds only on the step that reaches
			// the end, so FinishTime is taken once per crossing.
			if (prevDistance < routeLength && RouteDistance >= routeLength)
			{
				FinishTime = TrainingTime + StartTimeOffset;
				FinishLineCrossed(this);
			}
		}

		public override bool SupportAttribute(SydenorAttribute attribute)
		{
			return   attribute == SydenorAttribute.Distance
				  || attribute == SydenorAttribute.Power
				  || attribute == SydenorAttribute.Speed
				  || attribute == SydenorAttribute.Cadence;
		}

		protected static bool ShouldUpdateCurrentValues(double deltaTrainingTime)
		{
			// For example, 0.5 passes, while 0, a negative value or 1.2 is rejected.
			return deltaTrainingTime > 0 && deltaTrainingTime <= 1;
		}
	}
}
