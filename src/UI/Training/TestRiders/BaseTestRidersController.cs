/*
 * Holds test-rider controllers for route and workout trainings, and a small random-pick helper.
 * The base class keeps the shared settings, training and asset manager. Each subclass narrows the
 * training to its concrete type to supply the route, the main rider's weight and the add/remove
 * calls. Construction and Update both throw unless TestRidersAllowed is true, and that property is
 * a constant false here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User.Settings;
using PeldaRia.Trajectories;
using PeldaRia.Logging;

namespace Sydenor.UI.Training.TestRiders
{
	internal static class RngUtils
	{
		/// <summary>
		/// Picks a uniformly random element, because Next's upper bound is exclusive and so the
		/// index stays in 0..Count-1. A null or empty list gives default(T) instead of throwing.
		/// </summary>
		public static T RandomItem<T>(this Random me, IList<T> collection)
		{
			if (collection == null || collection.Count == 0)
				return default(T);

			return collection[me.Next(0, collection.Count)];
		}
	}

	public abstract class BaseTestRidersController
	{
		private static readonly ILogger Log = SydenorLogger.GetLogger();

		/// <summary>
		/// Both the constructor and Update throw InvalidOperationException when this is false, so
		/// with this value no controller can be created.
		/// </summary>
		public static bool TestRidersAllowed => false;

		readonly List<TestRider> testRiders = new List<TestRider>();
		private Queue<TestRider> testRidersToAdd = new Queue<TestRider>();
		private DateTime lastRiderAdded = DateTime.MinValue;

		/// <summary>
		/// Two-second spacing intended between queued rider additions, measured from
		/// lastRiderAdded.
		/// </summary>
		private readonly TimeSpan riderAddDelay = TimeSpan.FromSeconds(2);
		private readonly Random rng = new Random();
		private readonly List<AvatarPresetData> allPresets = new List<AvatarPresetData>();
		protected readonly ITraining training;
		protected UserSettingsDataRemote userSettings;
		protected IAssetInstanceManager assetManager;

		public BaseTestRidersController(ITraining training, UserSettingsDataRemote userSettings)
		{
			if (!TestRidersAllowed)
			{
				throw new InvalidOperationException("TestRidersController isn't allowed to exist outside DEBUG!");
			}
			this.userSettings = userSettings;
			this.training = training;
			this.assetManager = IoC.Get<IAssetInstanceManager>();
		}

		public virtual void Update(UserSettingsDataRemote userSettings)
		{
			if (!TestRidersAllowed)
			{
				throw new InvalidOperationException("TestRidersController isn't allowed to exist outside DEBUG!");
			}
			var route = Route;
		}

		protected abstract Trajectory Route { get; }
		/// <summary>
		/// Fallback weight in kilograms, used when a subclass can't reach a main rider.
		/// </summary>
		protected virtual double MainRiderWeight => 80;
		protected abstract void AddRider(TestRider rider);
		protected abstract void RemoveRider(int riderId);
	}

	public class RouteTestRidersController : BaseTestRidersController
	{
		/// <summary>
		/// The "as" cast yields null when the training is another type. Route and MainRiderWeight
		/// tolerate that through null-conditional access.
		/// </summary>
		RouteTraining Training => training as RouteTraining;

		public RouteTestRidersController(ITraining training, UserSettingsDataRemote userSettings) : base(training, userSettings) { }

		protected override double MainRiderWeight => Training?.MainRider?.Weight ?? base.MainRiderWeight;

		protected override Trajectory Route => Training?.Route;

		/// <summary>
		/// These dereference Training directly, so they need the training to really be a
		/// RouteTraining.
		/// </summary>
		protected override void AddRider(TestRider rider) => Training.AddTestRider(rider);

		protected override void RemoveRider(int riderId) => Training.RemoveTestRider(riderId);
	}

	public class WorkoutTestRidersController : BaseTestRidersController
	{
		/// <summary>
		/// The "as" cast yields null when the training isn't a WorkoutTraining. AddRider and
		/// RemoveRider below dereference it without a check, unlike Route and MainRiderWeight.
		/// </summary>
		WorkoutTraining Training => training as WorkoutTraining;

		public WorkoutTestRidersController(ITraining training, UserSettingsDataRemote userSettings) : base(training, userSettings) { }

		protected override double MainRiderWeight => Training?.MainRider?.Weight ?? base.MainRiderWeight;

		protected override Trajectory Route => Training?.Route;

		protected override void AddRider(TestRider rider) => Training.AddTestRider(rider);

		protected override void RemoveRider(int riderId) => Training.RemoveTestRider(riderId);
	}

}
