/*
 * Cache entry that holds one plan's detail record, created from item settings or from an earlier
 * entry with a new value.
 */
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.TrainingPlan.Model.DataContainer;

namespace Sydenor.Backend.TrainingPlan.Model
{
	internal class TrainingPlanDetailCacheItem : BasicCacheItem<TrainingPlanDetailData>
	{
		public TrainingPlanDetailCacheItem(SydenorCacheItemSettings itemSettings, TrainingPlanDetailData value) : base(itemSettings, value)
		{
		}

		public TrainingPlanDetailCacheItem(ISydenorCacheItem oldItem, TrainingPlanDetailData value) : base(oldItem, value)
		{
		}
	}
}
