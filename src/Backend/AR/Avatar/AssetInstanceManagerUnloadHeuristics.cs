using System;
using System.Collections.Generic;

namespace Sydenor.Backend.AR.Avatar
{
    /// <summary>
    /// Decides when an avatar part prefab that no instance uses any more is unloaded.
    /// </summary>
    public class AssetInstanceManagerUnloadHeuristics
    {
        /// <summary>
        /// How many unused prefabs KeepRecentlyUsed keeps loaded.
        /// </summary>
        private const int MaxKeptUnusedPrefabs = 10;

        /// <summary>
        /// Immediate unloads a prefab as soon as it is unused; KeepRecentlyUsed keeps the most
        /// recently used ones loaded and unloads the oldest beyond the limit; Never keeps them all.
        /// </summary>
        public enum UnloadingStrategyType
        {
            Immediate,
            KeepRecentlyUsed,
            Never
        }

        private readonly Action<string> unloadPrefab;

        /// <summary>
        /// Unused prefabs still loaded, oldest first.
        /// </summary>
        private readonly LinkedList<string> unusedPrefabs = new LinkedList<string>();

        private readonly object locker = new object();

        public AssetInstanceManagerUnloadHeuristics(Action<string> unloadPrefab)
        {
            this.unloadPrefab = unloadPrefab;
        }

        public UnloadingStrategyType UnloadingStrategy { get; set; } = UnloadingStrategyType.KeepRecentlyUsed;

        /// <summary>
        /// The prefab got an instance, so it is no longer a candidate for unloading.
        /// </summary>
        public void MarkPrefabUsage(string assetId)
        {
            lock (locker)
            {
                unusedPrefabs.Remove(assetId);
            }
        }

        /// <summary>
        /// The prefab's last instance is gone; it is unloaded now or later by the strategy.
        /// </summary>
        public void MarkUnusedPrefab(string assetId)
        {
            var toUnload = new List<string>();
            lock (locker)
            {
                unusedPrefabs.Remove(assetId);
                switch (UnloadingStrategy)
                {
                    case UnloadingStrategyType.Immediate:
                        toUnload.Add(assetId);
                        break;
                    case UnloadingStrategyType.KeepRecentlyUsed:
                        unusedPrefabs.AddLast(assetId);
                        while (unusedPrefabs.Count > MaxKeptUnusedPrefabs)
                        {
                            toUnload.Add(unusedPrefabs.First.Value);
                            unusedPrefabs.RemoveFirst();
                        }
                        break;
                }
            }
            toUnload.ForEach(unloadPrefab);
        }

        /// <summary>
        /// Forgets every prefab kept for later unloading.
        /// </summary>
        public void Clear()
        {
            lock (locker)
            {
                unusedPrefabs.Clear();
            }
        }
    }
}
