/*
 * Searches workouts on /interval/list, either by category id or by name prefix, with both searches
 * restricted to workout types 0, 1 and 2, and parses the array result into WorkoutData items.
 */
using System.Collections.Generic;
using fastJSON;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http;

namespace Sydenor.Backend.Workout.Api
{
	public class ApiOperationGetWorkoutList : ApiOperation<IReadOnlyList<WorkoutData>>
	{
		private readonly WorkoutSearchFilter filter;

		/// <summary>
		/// Creates an endpoint for searching workouts in specific category.
		/// </summary>
		/// <param name="categoryId">Category id.</param>
		public ApiOperationGetWorkoutList(int categoryId) : base(null)
		{
			// Name is left unset, so only the category and the types are sent.
			filter = new WorkoutSearchFilter
			{
				CategoryId = categoryId,
				WorkoutTypes = new[] { 0, 1, 2 },
			};
		}

		/// <summary>
		/// Creates an endpoint for searching workouts by name (prefix).
		/// </summary>
		/// <param name="name">Name.</param>
		public ApiOperationGetWorkoutList(string name) : base(null)
		{
			filter = new WorkoutSearchFilter
			{
				Name = name,
				WorkoutTypes = new[] { 0, 1, 2 },
			};
		}

		protected override string Uri => "/interval/list";

		protected override void SetUpParameters(IDictionary<string, string> p)
		{
			base.SetUpParameters(p);

			// Each filter field becomes a parameter only when it is set: a category above 0, a
			// non-empty name, a limit above 0 and a non-empty type list.
			if (filter.CategoryId > 0)
				p["category"] = filter.CategoryId.ToString();
			if (!string.IsNullOrEmpty(filter.Name))
				p["name"] = filter.Name;
			if (filter.Limit > 0)
				p["limit"] = filter.Limit.ToString();
			// fastJSON serializes the type array as a JSON array, e.g. "[0,1,2]".
			if (filter.WorkoutTypes != null && filter.WorkoutTypes.Length > 0)
				p["intervaltypeid"] = JSON.ToJSON(filter.WorkoutTypes);
		}

		protected override IReadOnlyList<WorkoutData> ParseResultArray(IList<object> json)
		{
			return WorkoutDataFactory.ParseWorkoutList(json);
		}
	}
}
