/*
 * Refreshable record holding the ids of the categories it belongs to.
 */
using System.Collections.Generic;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Category
{
	public class CategoryItemDataBase : RefreshableData
	{
		public List<int> Categories;
	}
}
