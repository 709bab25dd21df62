/*
 * Carries a refreshed category list; the constructor is protected, so only subclasses create it.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Category
{
	public class CategoriesRefreshedMessage 
	{
		public IReadOnlyList<CategoryData> Categories { get; }

		protected CategoriesRefreshedMessage(IReadOnlyList<CategoryData> categories)
		{
			Categories = categories;
		}
	}
}
