/*
 * Represents a remote rider whose position is extrapolated from runtime packets.
 * UpdateWithNetworkData feeds free rides, while UpdateWithNetworkEventData feeds online races and
 * switches the rider into race handling. UpdateWithNetworkInfo and UpdateWithFinishTime refresh
 * profile data and finish results. Each update, UpdateCurrentValues works out how old the last
 * packet is and estimates a speed from it. It then steers RouteDistance toward the distance the
 * packet implies, jumping when the gap is too large. UpdateExpectedDataRate decides how long a
 * packet counts as fresh.
 */
using System;
using Caliburn.Micro;
using MPCommon.Messages;
using PeldaRia.Maths;
using PeldaRia.Trajectories;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Network;
using Sydenor.Backend.Route;
using Sydenor.Backend.Training.Riders.Settings;
using UnityEngine;
using Color = UnityEngine.Color;

namespace Sydenor.Backend.Training.Riders
{
	public class NetRider : SydenorRider, IRouteRider
	{
		/// <summary>
		/// Gaps larger than 25 are closed in a single step instead of by adjusting speed.
		/// </summary>
		private const double MaximalDistanceError = 25;
		/// <summary>
		/// Divisor for the speed correction: a distance gap of 10 adds 4 to the speed.
		/// </summary>
		private const double MinimizingDistanceErrorInterval = 2.5;

		public event Action<IRouteRider> FinishLineCrossed = _ => { };

		private RiderRuntimeData riderData;
		private TimeSpan riderDataTimestamp;
		/// <summary>
		/// GetCurrentRiderDataDeltaTime adds this to the seconds since arrival. How it is set
		/// depends on which update method received the packet.
		/// </summary>
		private double riderDataDeltaTime;
		private bool onlineRace;
		private double timeSinceOnlineRaceStart;
		private bool ForceLowRateValidTime;

		private string nameShort;
		private string nameLong;

		private int lapCount;
		private double lapLength;

		public int? ForceMalePresetId { get; set; }
		public int? ForceFemalePresetId { get; set; }

		public NetRider(NetRiderSettings settings) : base(settings)
		{
			UserId = settings.UserId;
			Route = settings.Route;
			lapCount = 1;
			lapLength = settings.Route.Length;
			FinishTime = double.MaxValue;
			RuntimeDataUpdatePeriod = settings.RuntimeDataUpdatePeriod;
			Gender = settings.RiderGender;
			ForceMalePresetId = settings.ForceMalePresetId;
			ForceFemalePresetId = settings.ForceFemalePresetId;

			// Forced presets apply to the supplied avatar setup. When that setup is empty, a blank
			// setup takes the preset for the rider's gender, if one is set.
			if (!settings.AvatarSetup.IsNullOrEmpty())
			{
				var assetInstanceManager = IoC.Get<IAssetInstanceManager>();
				AvatarSetup = assetInstanceManager.ApplyForcedPreset(settings.AvatarSetup, ForceMalePresetId, ForceFemalePresetId);
			}
			else
			{
				var forcePresetId = Gender == Sydenor.Backend.User.UserGender.Male ? ForceMalePresetId : ForceFemalePresetId;
				if (forcePresetId != null)
				{
					var assetInstanceManager = IoC.Get<IAssetInstanceManager>();
					AvatarSetup = assetInstanceManager.ApplyForcedPreset(new UserAvatarSetup(), forcePresetId.Value);
				}
			}
		}

		private TimeSpan networkUpdateTimestamp = Clock.Now;
        private NetworkRuntimeDataUpdatePeriod RuntimeDataUpdatePeriod { get; }

		private bool HighFrequencyUpdates { get; set; } = true;
		/// <summary>
		/// With a high-rate period of 0.2 and a low-rate period of 2, a packet stays valid for 1 in
		/// high-frequency mode and for max(1, 6) = 6 otherwise.
		/// </summary>
		private double HfDataValidTime => RuntimeDataUpdatePeriod.HighRatePeriod * 5;
		private double LfDataValidTime => Math.Max(HfDataValidTime, 3 * RuntimeDataUpdatePeriod.LowRatePeriod);
		private double DataValidTime => HighFrequencyUpdates && !ForceLowRateValidTime ? HfDataValidTime : LfDataValidTime;

		public int Id { get => riderId; set => riderId = value; }

		public Trajectory Route { get; }

		public double RouteDistance { get; set; }

		public double LapDistance => lapCount > 1 ? MultiLapRouteUtils.GetLapDistance(RouteDistance, lapLength) : RouteDistance;
		public bool IsAtFinish => Status == RiderStatus.Finished || RouteDistance >= Route.Length;
		public double FinishTime { get; private set; }
		public int JerseyId { get; private set; }

		public override string NameLong => nameLong;
		public override string NameShort => nameShort;
		public bool ReceivedRuntimeData => riderData != null;
		public RiderStatus Status => riderData?.Status ?? RiderStatus.Prepared;
		public TimeSpan TimeSinceLastNetworkUpdate => Clock.Since(networkUpdateTimestamp);

		private double Power
		{
			get
			{
				if (riderData == null)
					return double.NaN;
				// Power and cadence always use the shorter high-rate validity, whatever
				// DataValidTime is in force.
				if (Clock.SecondsSince(riderDataTimestamp) > HfDataValidTime)
					return double.NaN;
				return riderData.Power;
			}
		}

		private double Cadence
		{
			get
			{
				if (riderData == null)
					return double.NaN;
				if (Clock.SecondsSince(riderDataTimestamp) > HfDataValidTime)
					return double.NaN;
				// 0xFF marks a cadence with no value.
				if (riderData.CadenceInner == 0xFF)
					return double.NaN;
				return riderData.CadenceInner;
			}
		}

		private int careerLevelIndex = -1;
		public override int CareerLevelIndex { get => careerLevelIndex; }

		public bool HiddenInRiderListViews { get; set; }

		public void BackToStart()
		{
		}

		public void SetMultiLap(int lapCount, double lapLength)
		{
			this.lapCount = lapCount;
			this.lapLength = lapLength;
		}

		public void UpdateWithNetworkInfo(RiderInfo info, bool showRealName)
		{
			networkUpdateTimestamp = Clock.Now;
			AvatarUrl = info.AvatarUrl;
			UserColor = GetColorFromMPColor(info.Color);
			SkinColor = GetColorFromMPColor(info.ColorSkin);
			JerseyId = info.JerseyId;
			Ftp = info.Ftp;
			Weight = info.Weight;
			Username = info.Username;
			Gender = info.Gender == MPCommon.Messages.RiderGender.Male ? Sydenor.Backend.User.UserGender.Male : Sydenor.Backend.User.UserGender.Female;
			CountryCode = info.CountryCode;
			Team = info.Team;

			// 0xff likewise maps to -1, the value the field holds before any info arrives.
			careerLevelIndex = info.CareerLevelIndex == 0xff ? -1 : info.CareerLevelIndex;

            if (showRealName)
			{
				nameShort = RiderNameFormatter.FormatName(RiderDisplayStyle.NameShort, info.Username, info.Firstname, info.Lastname);
				nameLong = RiderNameFormatter.FormatName(RiderDisplayStyle.NameLong, info.Username, info.Firstname, info.Lastname);
			}
			else
			{
				nameShort = info.Username;
				nameLong = info.Username;
			}

			var avatarSetup = info.AvatarInfo.ToAvatarSetup();
			if (!avatarSetup.IsNullOrEmpty())
			{
				var assetInstanceManager = IoC.Get<IAssetInstanceManager>();
				AvatarSetup = assetInstanceManager.ApplyForcedPreset(avatarSetup, ForceMalePresetId, ForceFemalePresetId);
			}
		}

		public void UpdateWithFinishTime(SplitResult finishSplit)
		{
			// Splits for other riders are ignored, so every NetRider can be handed the same split.
			if (UserId != finishSplit.RiderId)
				return;

			networkUpdateTimestamp = Clock.Now;

			if (riderData == null)
			{
				riderData = new RiderRuntimeData();
			}
			riderData.Time = finishSplit.Time;

			// Only in race mode does a finish split mark the rider finished and move it to the
			// route end. After free-ride data, only the time is stored.
			if (onlineRace)
			{
				riderData.Status = RiderStatus.Finished;
				FinishTime = finishSplit.Time;
				RouteDistance = Route.Length;
			}
		}

		public void UpdateWithNetworkData(RiderRuntimeData data)
		{
			networkUpdateTimestamp = Clock.Now;

			onlineRace = false;
			riderData = data;
			riderDataTimestamp = Clock.Now;
			// In free rides the packet time, given in milliseconds, becomes the base age of the
			// data.
			riderDataDeltaTime = 0.001 * data.Time;
		}

		public void UpdateWithNetworkEventData(RiderRuntimeData data, double timeSinceStart)
		{
			networkUpdateTimestamp = Clock.Now;

			onlineRace = true;
			timeSinceOnlineRaceStart = timeSinceStart;

			// Running packets that are not newer than the current one are dropped, so reordered
			// packets cannot move the rider backward. Packets with any other status always pass.
			if (riderData != null && data.Time <= riderData.Time && data.Status == RiderStatus.Running)
				return;

			// The first race packet places the rider directly at its reported distance.
			if (riderData == null)
				RouteDistance = data.Distance;

			riderData = data;
			riderDataTimestamp = Clock.Now;
			// Event time minus packet time is how far the packet lags the race clock. For example,
			// 100 s into the event, a packet stamped 98000 ms lags 2 s.
			riderDataDeltaTime = timeSinceStart - 0.001 * riderData.Time;

			if (IsAtFinish)
			{
				FinishTime = riderData.Time;
			}
		}

		public void UpdateExpectedDataRate(IRouteRider mainRider)
		{
			// Without known ranks for both riders, or without a positive per-packet count, the
			// low-rate validity applies.
			if (NetRank != -1 && mainRider.NetRank != -1 && RuntimeDataUpdatePeriod.DataCountPerPacket > 0)
			{
				if (onlineRace)
				{
					HighFrequencyUpdates = true;
					// Early in a race, while the main rider is under 500 along the route, the
					// longer low-rate validity is used.
					ForceLowRateValidTime = mainRider.RouteDistance < 500;
				}
				else
				{
					// In free rides, only riders ranked within DataCountPerPacket of the main
					// rider expect high-rate data. With 4, a rank gap of 3 qualifies and a gap of
					// 4 does not.
					HighFrequencyUpdates = Math.Abs(NetRank - mainRider.NetRank) < RuntimeDataUpdatePeriod.DataCountPerPacket;
				}
			}
			else
			{
				HighFrequencyUpdates = false;
			}
		}

		public override bool SupportAttribute(SydenorAttribute attribute)
		{
			return attribute == SydenorAttribute.Speed
				|| attribute == SydenorAttribute.Power
				|| attribute == SydenorAttribute.Cadence;
		}

		public override double GetCurrentValue(SydenorAttribute attribute)
		{
			switch (attribute)
			{
				case SydenorAttribute.Cadence: return Cadence;
				case SydenorAttribute.Speed: return Speed;
				case SydenorAttribute.Power: return Power;
				case SydenorAttribute.Distance: return RouteDistance;
				case SydenorAttribute.Latitude: return Route?.GetLatLon(RouteDistance).x ?? double.NaN;
				case SydenorAttribute.Longitude: return Route?.GetLatLon(RouteDistance).y ?? double.NaN;
				default: return double.NaN;
			}
		}

		public UserAvatarSetup AvatarSetup { get; protected set; }

		public bool IsAvatarRider => AvatarSetup?.Parts != null && AvatarSetup.Parts.Count > 0;

		protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime)
		{
			if (deltaTime <= 0)
				return;

			if (riderData == null)
				return;

			double estimatedSpeed = 0;
			double calculatedDistanceError = 0;
			bool closeDistanceError = false;

			double riderDataDeltaTimeLocal = GetCurrentRiderDataDeltaTime();
			double validDataTime = DataValidTime;
			// With stale data the estimated speed stays 0, so the rider stops where it is.
			if (riderDataDeltaTimeLocal < validDataTime)
			{
				// Before a race rider starts, speed comes from its power through the physical
				// model once the event clock has passed zero.
				if (riderData.Status == RiderStatus.Prepared && onlineRace)
				{
					double currentEventTimeLocal = timeSinceOnlineRaceStart + Clock.SecondsSince(riderDataTimestamp);
					if (currentEventTimeLocal > 0)
						estimatedSpeed = EstimateSpeedFromWatts(riderDataDeltaTimeLocal);
				}
				else
				{
					estimatedSpeed = GetRuntimeDataSpeed();
					// The gap between the distance the packet implies now and the distance where
					// the rider is drawn.
					calculatedDistanceError = GetEstimatedDistance(estimatedSpeed, validDataTime) - RouteDistance;
					// In races only a lag behind the packet larger than 25 jumps. A rider drawn
					// ahead of the packet is slowed instead, down to a standstill, rather than
					// moved back.
					if (onlineRace)
						closeDistanceError = calculatedDistanceError > MaximalDistanceError;
					else
						closeDistanceError = Math.Abs(calculatedDistanceError) > MaximalDistanceError;

					if (HighFrequencyUpdates && !closeDistanceError)
					{
						var minimizingAccelerationMs = calculatedDistanceError / MinimizingDistanceErrorInterval;
						estimatedSpeed += minimizingAccelerationMs;
					}
				}
			}

			// The clamp keeps speed between 0 and 20 even after the correction.
			Speed = Mapbox.Utils.Mathd.Clamp(estimatedSpeed, 0, 20);

			double preDistance = RouteDistance;
			// On a jump the whole gap is applied at once, which in free rides can move the rider
			// backward.
			double deltaDistance = closeDistanceError ? calculatedDistanceError : Speed * deltaTime;

			RouteDistance += deltaDistance;
			RouteDistance = Math.Min(RouteDistance, Route.Length);

			if (preDistance < Route.Length && RouteDistance >= Route.Length)
			{
				// Outside races the event still fires, but FinishTime is left unchanged.
				if (onlineRace)
				{
					FinishTime = TrainingTime + StartTimeOffset;
				}
				FinishLineCrossed(this);
			}
		}

		private double GetEstimatedDistance(double speed, double maxInterval)
		{
			if (riderData == null)
				return 0;

			if (riderData.Status == RiderStatus.Prepared)
				return 0;

			if (riderData.Status == RiderStatus.Paused)
				return riderData.Distance;

			if (riderData.Status == RiderStatus.Finished)
				return Route.Length;

			if (riderData.Status == RiderStatus.Running)
			{
				// The extrapolation time is capped at the validity window, and the added distance
				// is never negative.
				double deltaDistance = GetCurrentRiderDataDeltaTime().Clamp(0, maxInterval) * speed;
				return riderData.Distance + Math.Max(0, deltaDistance);
			}

			return riderData.Distance;
		}

		private double GetRuntimeDataSpeed()
		{
			if (riderData == null || riderData.Status != RiderStatus.Running)
				return 0;

			return ((double)riderData.Speed).Clamp(0, 20);
		}

		private double GetCurrentRiderDataDeltaTime()
		{
			if (riderData == null)
				return 0;

			return riderDataDeltaTime + Clock.SecondsSince(riderDataTimestamp);
		}

		private double EstimateSpeedFromWatts(double deltaTime)
		{
			if (PhysicalModel != null)
			{
				double watts = Power;
				if (double.IsNaN(watts))
					watts = 0;

				double slope = Route.GetSlope(RouteDistance);
				return PhysicalModel.CalculateSpeed(Speed, watts, slope, 0, deltaTime, 1);
			}
			else
			{
				// Without a physical model, a fixed speed of 2 is used.
				return 2;
			}
		}

		/// <summary>
		/// Colour channels in 0–255 become Unity's 0–1 range; the three-argument Color constructor
		/// sets alpha to 1.
		/// </summary>
		private static Color GetColorFromMPColor(MPColor c) => new Color(c.R / 255f, c.G / 255f, c.B / 255f);
	}
}
