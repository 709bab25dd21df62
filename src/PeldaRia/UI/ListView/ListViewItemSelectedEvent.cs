using System;
using System.Collections.Generic;

namespace PeldaRia.UI.ListView
{
    /// <summary>
    /// Event raised with the section and row of a selected list row.
    /// </summary>
    public class ListViewItemSelectedEvent
    {
        private readonly List<Action<int, int>> listeners = new List<Action<int, int>>();

        public void AddListener(Action<int, int> listener)
        {
            listeners.Add(listener);
        }

        public void RemoveListener(Action<int, int> listener)
        {
            listeners.Remove(listener);
        }

        public void Invoke(int section, int row)
        {
            foreach (var listener in listeners.ToArray())
            {
                listener(section, row);
            }
        }
    }
}
