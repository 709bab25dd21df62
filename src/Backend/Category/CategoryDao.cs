/*
 * Saves and loads one user's category list as JSON. The storage key is built from the user id, a
 * type string and "categories", so each type keeps its own list for that user.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Category
{
	public class CategoryDao : BaseDao
	{
		private readonly string type;
		private readonly int userId;
		private static readonly List<CategoryData> EmptyCategoriesList = new List<CategoryData>();

		/// <summary>
		/// type must be non-empty because it is part of the storage key; null or empty throws
		/// ArgumentNullException.
		/// </summary>
		public CategoryDao(string type, int userId) : base(null)
		{
			if (string.IsNullOrEmpty(type)) {
				throw new ArgumentNullException(nameof(type));
			}

			this.type = type;
			this.userId = userId;
		}

		#region Public Methods

		public List<CategoryData> LoadCategories()
		{
			// With nothing stored, every call returns the same static empty list, so all callers
			// share that one instance.
			return storage.LoadJson<List<CategoryData>>(GetCategoriesKey()) ?? EmptyCategoriesList;
		}

		public override void RemoveAll()
		{
			storage.Delete(GetCategoriesKey());
		}

		public void SaveCategories(IEnumerable<CategoryData> categories)
		{
			if (categories == null) {
				throw new ArgumentNullException(nameof(categories));
			}

			storage.SaveJson(GetCategoriesKey(), categories);
		}

		#endregion

		#region Private Methods

		string GetCategoriesKey()
		{
			return StorageManager.CreateUserKey(userId, type, "categories");
		}

		#endregion
	}
}
