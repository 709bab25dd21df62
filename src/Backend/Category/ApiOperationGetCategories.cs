/*
 * Base for category-list API calls. It turns the JSON array reply into CategoryData through
 * CategoryDataFactory, and a null array becomes an empty list.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Category
{
	public abstract class ApiOperationGetCategories : ApiOperation<IReadOnlyList<CategoryData>>
	{
		protected ApiOperationGetCategories() : base(null, null)
		{
		}

		#region Overrided Methods

		protected override IReadOnlyList<CategoryData> ParseResultArray(IList<object> json)
		{
			return CategoryDataFactory.ParseCategoryList(json);
		}

		#endregion
	}
}
