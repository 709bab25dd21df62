/*
 * Wraps a block record in a read-only model. The block's training units are sorted by their Order
 * value and converted to unit models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.TrainingPlan.Model.DataContainer;

namespace Sydenor.Backend.TrainingPlan.Model
{
	public class TrainingPlanBlock
	{
		public TrainingPlanBlock(TrainingPlanBlockData container)
		{
			this.Id = container.Id;
			this.Name = container.Name;
			this.Order = container.Order;
			// Null unit data gives an empty list, never null.
			this.TrainingUnits = container.TrainingUnits?.OrderBy(b => b.Order).Select(tu => new TrainingPlanUnit(tu)).ToList().AsReadOnly() ?? (IReadOnlyList<TrainingPlanUnit>)Array.Empty<TrainingPlanUnit>();
		}
		
		public int Id { get; }
		public string Name { get; }
		public int Order { get; }
		public IReadOnlyList<TrainingPlanUnit> TrainingUnits { get; }
	}
}
