/*
 * Builds a read-only plan view from detail data: the plan summary plus its blocks, each holding
 * its units in order. The derived properties scan the blocks in list order to find workout ids,
 * the next unfinished workout and the next three unfinished units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.Utils;
using Sydenor.Backend.TrainingPlan.Model.DataContainer;

namespace Sydenor.Backend.TrainingPlan.Model
{
	public class TrainingPlanDetail
	{
		public TrainingPlanDetail(TrainingPlanDetailData container)
		{
			if (container == null) throw new ArgumentNullException(nameof(container));

			// Items
			this.TrainingPlanItem = new TrainingPlanItem(container.TrainingPlan);

			// Blocks
			this.Blocks = container.Blocks?.Select(b => new TrainingPlanBlock(b)).ToList().AsReadOnly() ?? (IReadOnlyList<TrainingPlanBlock>)Array.Empty<TrainingPlanBlock>();
		}

		public TrainingPlanItem TrainingPlanItem { get; }

		public IReadOnlyList<TrainingPlanBlock> Blocks { get; }

		public IReadOnlyList<int> WorkoutIds
		{
			get
			{
				var result = new List<int>();
				Blocks.ForEach(block =>
				{
					if (block.TrainingUnits != null)
					{
						result.AddRange(block.TrainingUnits.Where(tu => tu.UnitType == TrainingPlanUnitType.Workout)
							.Select(tu => tu.UnitId).ToList());
					}
				});
				return result;
			}
		}

		public TrainingPlanUnit NextUnit
		{
			get
			{
				if (Blocks == null)
				{
					return null;
				}
				
				foreach (TrainingPlanBlock block in Blocks)
				{
					// Only workout units count here; the first unfinished one in the earliest
					// block wins.
					TrainingPlanUnit unit = block.TrainingUnits?.FirstOrDefault(tu => !tu.Finished && tu.UnitType == TrainingPlanUnitType.Workout);

					if (unit != null)
					{
						return unit;
					}
				}

				return null;
			}
		}

		public IReadOnlyList<TrainingPlanUnit> Next3Units
		{
			get
			{
				if (Blocks != null)
				{
					// Unlike NextUnit, this takes units of any type; fewer than three come back
					// when fewer are unfinished.
					return Blocks.SelectMany(b => b.TrainingUnits).Where(u => !u.Finished).Take(3).ToList();
				}

				return new List<TrainingPlanUnit>();
			}
		}
	}
}
