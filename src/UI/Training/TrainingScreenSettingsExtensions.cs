/*
 * Turns a training screen's settings into feature switches: which HUD features, controls and
 * phases apply. Each predicate decides by ActivityTrainingType. Some also consult TutorialMode,
 * event data or the group ride mode. Tutorial mode forces ride-next, just-ride and drafting on,
 * and forces pause, pin drag, find-rider and reality-level change off. PrepareArRouteFuncAsync
 * builds the AR route off the calling thread and exposes it through a getter stored on the
 * settings.
 */
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Model;
using PeldaRia.AR;
using System;
using System.Threading.Tasks;

namespace Sydenor.UI.Training
{
	public static class TrainingScreenSettingsExtensions
	{
		public static bool IsRaceMode(this TrainingScreenSettings settings)
		{
			return ActivityTrainingTypeUtils.IsRaceMode(settings.ActivityTrainingType);
		}

		public static bool IsRaceOrTimeTrialMode(this TrainingScreenSettings settings)
		{
			return ActivityTrainingTypeUtils.IsRaceOrTimeTrialMode(settings.ActivityTrainingType);
		}

		public static bool IsEventMode(this TrainingScreenSettings settings)
		{
			// Race and GroupRide always count as events. An Unspecified type counts only when
			// event data is attached. Every other type does not.
			switch (settings.ActivityTrainingType)
			{
				case ActivityTrainingType.Race:
					return true;
				case ActivityTrainingType.Unspecified:
					return settings.EventData != null;
				case ActivityTrainingType.GroupRide:
					return true;
				default:
					return false;
			}
		}

		public static bool IsCooldownEnabled(this TrainingScreenSettings settings)
		{
			// Cooldown applies to group rides, instant rides, races and route time trials only.
			switch (settings.ActivityTrainingType)
			{
				case ActivityTrainingType.GroupRide:
				case ActivityTrainingType.InstantRide:
				case ActivityTrainingType.Race:
				case ActivityTrainingType.RouteTimeTrial:
					return true;
				default:
					return false;
			}
		}

		public static bool IsJustRide(this TrainingScreenSettings settings)
		{
			if (settings.TutorialMode)
			{
				return true;
			}

			switch (settings.ActivityTrainingType)
			{
				case ActivityTrainingType.Route:
				case ActivityTrainingType.Workout:
					return true;
				default:
					return false;
			}
		}

		public static bool IsMultiLap(this TrainingScreenSettings settings)
		{
			// The && short-circuits, so EventData is read only for races. A race without event
			// data would throw here.
			return settings.ActivityTrainingType == ActivityTrainingType.Race && settings.EventData.IsMultiLap;
		}

		/// <summary>
		/// Warm-up has a narrower list than cooldown: instant rides get a cooldown but no warm-up.
		/// </summary>
		public static bool IsWarmUpEnabled(this TrainingScreenSettings settings)
		{
			switch (settings.ActivityTrainingType)
			{
				case ActivityTrainingType.Race:
				case ActivityTrainingType.GroupRide:
				case ActivityTrainingType.RouteTimeTrial:
					return true;
				default:
					return false;
			}
		}

		public static bool IsDraftingEnabled(this TrainingScreenSettings settings)
		{
			if (settings.TutorialMode)
			{
				return true;
			}

			switch (settings.ActivityTrainingType)
			{
				case ActivityTrainingType.GroupRide:
				case ActivityTrainingType.InstantRide:
				case ActivityTrainingType.Route:
					return true;
				case ActivityTrainingType.Race:
					// For races the event decides, so a Race needs EventData set before this is
					// called.
					return settings.EventData.Drafting;
				default:
					return false;
			}
		}

		/// <summary>
		/// An inverted list: every type allows ghost riders except races, group rides and instant
		/// rides.
		/// </summary>
		public static bool AreGhostRidersAllowed(this TrainingScreenSettings settings)
		{
			switch (settings.ActivityTrainingType)
			{
				case ActivityTrainingType.Race:
				case ActivityTrainingType.GroupRide:
				case ActivityTrainingType.InstantRide:
					return false;
				default:
					return true;
			}
		}

		public static bool IsRideNextAllowed(this TrainingScreenSettings settings)
		{
			if (settings.TutorialMode)
			{
				return true;
			}

			switch (settings.ActivityTrainingType)
			{
				case ActivityTrainingType.Route:
				case ActivityTrainingType.InstantRide:
					return true;
				default:
					return false;
			}
		}

		public static bool IsPinDragAllowed(this TrainingScreenSettings settings)
		{
			if (settings.TutorialMode)
			{
				return false;
			}

			switch (settings.ActivityTrainingType)
			{
				case ActivityTrainingType.FreeRide:
				case ActivityTrainingType.Route:
					return true;
				default:
					return false;
			}
		}

		public static bool IsPauseAllowed(this TrainingScreenSettings settings)
		{
			if (settings.TutorialMode)
			{
				return false;
			}

			switch (settings.ActivityTrainingType)
			{
				case ActivityTrainingType.FreeRide:
				case ActivityTrainingType.Route:
				case ActivityTrainingType.Workout:
					return true;
				default:
					return false;
			}
		}

		public static bool IsFindRiderAllowed(this TrainingScreenSettings settings)
		{
			if (settings.TutorialMode)
			{
				return false;
			}

			switch (settings.ActivityTrainingType)
			{
				case ActivityTrainingType.FreeRide:
				case ActivityTrainingType.Route:
					return true;
				default:
					return false;
			}
		}

		public static bool IsVirtualLeaderAllowed(this TrainingScreenSettings settings)
		{
			switch (settings.ActivityTrainingType)
			{
				case ActivityTrainingType.GroupRide:
				case ActivityTrainingType.InstantRide:
					return true;
				default:
					return false;
			}
		}

		public static bool IsRealityLevelChangeAllowed(this TrainingScreenSettings settings)
		{
			if (settings.TutorialMode)
			{
				return false;
			}

			switch (settings.ActivityTrainingType)
			{
				case ActivityTrainingType.FreeRide:
				case ActivityTrainingType.Route:
					return true;
				case ActivityTrainingType.GroupRide:
					// Group rides allow the change only in Reality mode. This reads
					// settings.GroupRide, so that must be set for group rides.
					return settings.GroupRide.Mode == Backend.Event.GroupRideMode.Reality;
				default:
					return false;
			}
		}

		public static bool IsCountdownEnabled(this TrainingScreenSettings settings)
		{
			// Only route time trials get the start countdown.
			return settings.ActivityTrainingType == ActivityTrainingType.RouteTimeTrial;
		}

		public static bool IsAutoPauseAllowed(this TrainingScreenSettings settings)
		{
			// Also inverted: auto-pause is allowed by default and denied for races, time trials,
			// group rides and instant rides.
			switch (settings.ActivityTrainingType)
			{
				case ActivityTrainingType.Race:
				case ActivityTrainingType.RouteTimeTrial:
				case ActivityTrainingType.GroupRide:
				case ActivityTrainingType.InstantRide:
					return false;
				default:
					return true;
			}
		}

		public static async Task PrepareArRouteFuncAsync(this TrainingScreenSettings settings)
		{
			// Without AR data this returns at once, and GetArRouteFunc keeps whatever it already
			// held.
			if (settings.ArData == null)
			{
				return;
			}

			ARRoute arRoute = null;
			// The ARRoute is built on the thread pool so its construction does not block the
			// caller.
			await Task.Run(() =>
			{
				arRoute = new ARRoute(settings.ArData.Route);
			});

			// Set only after the build is awaited, so callers must await this method before using
			// GetArRouteFunc or they may see the previous value.
			settings.GetArRouteFunc = () => arRoute;
		}
	}
}
