using System.Collections.Generic;
using UnityEngine;

namespace PeldaRia.UI.ListView
{
    /// <summary>
    /// The items a list view has given back, by RecycleId, for its data source to take again.
    /// An item with no RecycleId is destroyed when it is AutoDestroy, else only hidden.
    /// </summary>
    internal class ListViewItemPool
    {
        private readonly Dictionary<string, Stack<UIListViewItem>> recycledItems = new Dictionary<string, Stack<UIListViewItem>>();

        /// <summary>
        /// Takes an item given back under recycleId out of the pool, or null when there is none.
        /// </summary>
        public UIListViewItem Take(string recycleId)
        {
            if (recycleId == null || !recycledItems.TryGetValue(recycleId, out var pool))
            {
                return null;
            }

            while (pool.Count > 0)
            {
                var item = pool.Pop();
                if (item != null)
                {
                    item.Active = true;
                    return item;
                }
            }

            return null;
        }

        public void Give(UIListViewItem item)
        {
            if (item == null)
            {
                return;
            }

            if (item.RecycleId != null)
            {
                item.Active = false;
                if (!recycledItems.TryGetValue(item.RecycleId, out var pool))
                {
                    pool = new Stack<UIListViewItem>();
                    recycledItems[item.RecycleId] = pool;
                }

                if (!pool.Contains(item))
                {
                    pool.Push(item);
                }
            }
            else if (item.AutoDestroy)
            {
                Object.Destroy(item.gameObject);
            }
            else
            {
                item.Active = false;
            }
        }
    }
}
