/*
 * Carries a category id together with the items refreshed for it, as the base for typed refresh
 * messages.
 */
using System.Collections.Generic;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Category
{
    public abstract class CategoryItemsRefreshedMessage<T> where T : BaseData
    {
        public int CategoryId { get; }

        public IReadOnlyList<T> Data { get; }

        protected CategoryItemsRefreshedMessage(int categoryId, IReadOnlyList<T> data)
        {
            this.CategoryId = categoryId;
            this.Data = data;
        }
    }
}
