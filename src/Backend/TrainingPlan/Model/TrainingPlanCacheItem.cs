/*
 * Cache entry that holds the full array of training plan records. It is built either from item
 * settings or from an earlier entry plus a new value.
 */
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.TrainingPlan.Model.DataContainer;

namespace Sydenor.Backend.TrainingPlan.Model
{
	class TrainingPlanCacheItem : BasicCacheItem<TrainingPlanData[]>
	{
		public TrainingPlanCacheItem(SydenorCacheItemSettings itemSettings, TrainingPlanData[] value) : base(itemSettings, value)
		{
		}

		public TrainingPlanCacheItem(ISydenorCacheItem oldItem, TrainingPlanData[] value) : base(oldItem, value)
		{
		}
	}
}
