/*
 * Builds CategoryData from decoded JSON dictionaries, reading the keys id, name, picture,
 * suitableforcycling and suitableforrunning.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Category
{
	public static class CategoryDataFactory
	{
		static readonly List<CategoryData> EmptyCategoriesList = new List<CategoryData>();

		#region Public Methods

		static CategoryData ParseCategory(IDictionary<string, object> json)
		{
			return new CategoryData {
					Id = JsonConvertor.GetInt(json, "id"),
					Name = JsonConvertor.GetString(json, "name"),
					PictureUrl = JsonConvertor.GetString(json, "picture"),
					SuitableForCycling = JsonConvertor.GetBool(json, "suitableforcycling"),
					SuitableForRunning = JsonConvertor.GetBool(json, "suitableforrunning")
			};
		}

		/// <summary>
		/// A null input returns a shared static empty list without calling JsonConvertor; otherwise
		/// each element is parsed with ParseCategory.
		/// </summary>
		public static IReadOnlyList<CategoryData> ParseCategoryList(IEnumerable<object> json)
		{
			if (json != null) {
				return JsonConvertor.ParseList(json, ParseCategory);
			}

			return EmptyCategoriesList;
		}

		#endregion
	}
}
