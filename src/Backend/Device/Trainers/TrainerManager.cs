/*
 * Keeps the trainer list in a CacheSyncOne with a one-day span, loading stored trainers from
 * TrainerDao and refreshing them from ApiOperationGetTrainers. A successful refresh saves the list
 * and publishes TrainersRefreshedMessage. A null API result returns null without saving or
 * publishing. ClearCachedData deletes the stored trainers and marks the cache expired.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Device.Trainers {
	[UsedImplicitly]
	public class TrainerManager : ICachedData {
		private static readonly System.TimeSpan SyncSpan = System.TimeSpan.FromDays(1);

		private readonly IEventAggregator messenger = IoC.Get<IEventAggregator>();
		private readonly TrainerDao dao = new TrainerDao();
		private readonly CacheSyncOne<IReadOnlyList<TrainerData>> cacheSync;

		public TrainerManager() {
			cacheSync = new CacheSyncOne<IReadOnlyList<TrainerData>>(dao.LoadTrainers, RefreshTrainers, SyncSpan);
		}

		public void ClearCachedData() {
			dao.RemoveAll();
			cacheSync.SetExpired();
		}

		public IReadOnlyList<TrainerData> GetTrainers() {
			return cacheSync.Get();
		}

		public Task<IReadOnlyList<TrainerData>> GetFreshTrainersAsync() {
			return cacheSync.GetFreshAsync();
		}

		private async Task<IReadOnlyList<TrainerData>> RefreshTrainers() {
			// Because of ConfigureAwait(false), saving and publishing may run on a thread-pool
			// thread. PublishOnCurrentThread delivers the message on that same thread.
			var trainers = await new ApiOperationGetTrainers().SendAsync(false).ConfigureAwait(false);
			if (trainers == null) {
				return null;
			}

			dao.SaveTrainers(trainers);
			messenger.PublishOnCurrentThread(new TrainersRefreshedMessage(trainers));
			return trainers;
		}
	}

	public class TrainersRefreshedMessage {
		public IReadOnlyList<TrainerData> Trainers { get; }

		public TrainersRefreshedMessage(IReadOnlyList<TrainerData> trainers) {
			Trainers = trainers;
		}
	}
}
