/*
 * Keeps cache item metadata in memory through its base class and mirrors it to a JSON file. Init
 * sets the file path and loads the list from it. Every add, delete, invalidate or combined
 * delete-and-invalidate that the base reports as a change rewrites the whole file with the current
 * list. A file that cannot be read or parsed is replaced by an empty list, which is then written
 * back.
 */
using System.Collections.Generic;
using System.Linq;
using NLog;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Utils;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Cache
{
    public class SydenorCacheMetaDataFileProvider : SydenorCacheMetaDataMemoryProvider
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        
        /// <summary>
        /// Set by the constructor and again by Init; the parameterless constructor starts with an
        /// empty path, and saves go to whichever path was set last.
        /// </summary>
        private string filePath;

        public SydenorCacheMetaDataFileProvider() : this(string.Empty,
            new List<ISydenorCacheItem>())
        {
        }
        
        public SydenorCacheMetaDataFileProvider(string source, List<ISydenorCacheItem> initItems) : base(initItems)
        {
            filePath = source;
        }

        public override List<ISydenorCacheItem> Init(string source)
        {
            if (Debug)
            {
                Log.Debug("Try to init from source " + source);
            }

            // The path is replaced before loading, so later saves go to the new source even if
            // loading fails.
            filePath = source;
            try
            {
                Items = GetCachedItems();
            }
            catch (System.Exception e)
            {
                Log.Warn(e, "Cannot load metadata cache file");
                // After a load failure the list becomes empty and is saved to overwrite the
                // unreadable file. If that save fails too, it is only logged, and Init still
                // returns the empty list.
                Items = new List<ISydenorCacheItem>();
                try
                {
                    SaveOrUpdateFile();
                }
                catch (System.Exception ie)
                {
                    Log.Warn(ie, $"Cannot saved fixed metadata cache file");
                }
            }

            // ToList returns a new list, so changes the caller makes to it do not alter Items.
            return Items.ToList();
        }

        protected override bool AddOrUpdateInternal(IEnumerable<ISydenorCacheItem> itemsToAdd)
        {
            // The file is written only when the base reports a change, so operations that change
            // nothing do not touch the disk. A write failure propagates from here after the
            // in-memory list has already changed, and the three overrides below follow the same
            // pattern.
            bool result = base.AddOrUpdateInternal(itemsToAdd);
            if (result)
            {
                SaveOrUpdateFile();
            }
            return result;
        }

        protected override bool DeleteInternal(IEnumerable<ISydenorCacheItem> itemsToDelete)
        {
            bool result = base.DeleteInternal(itemsToDelete);
            if (result)
            {
                SaveOrUpdateFile();
            }
            return result;
        }
        
        protected override bool DeleteItemsInvalidateOthersInternal(IEnumerable<ISydenorCacheItem> itemsToDelete)
        {
            bool result = base.DeleteItemsInvalidateOthersInternal(itemsToDelete);
            if (result)
            {
                SaveOrUpdateFile();
            }
            return result;
        }

        protected override bool InvalidateItemsInternal(IEnumerable<ISydenorCacheItem> items)
        {
            bool result = base.InvalidateItemsInternal(items);
            if (result)
            {
                SaveOrUpdateFile();
            }

            return result;
        }
        
        
        private void SaveOrUpdateFile()
        {
            if (Debug)
            {
                Log.Debug($"Try to save items {Items?.Count} into the file: {filePath}");
            }

            // The whole list is serialized on every save, so the cost of each change grows with
            // the number of items.
            string cacheContent = fastJSON.JSON.ToJSON(Items);

            FileUtils.WriteAllText(filePath, cacheContent);
            
            if (Debug)
            {
                Log.Debug($"Items {Items?.Count} saved into the file: {filePath}");
            }
        }

        private List<ISydenorCacheItem> GetCachedItems()
        {
            if (Debug)
            {
                Log.Debug("Try to load items from file: " + filePath);
            }
            
            string cacheContent = FileUtils.ReadAllText(filePath);

            // Empty content gives an empty list without parsing.
            if (string.IsNullOrEmpty(cacheContent))
            {
                return new List<ISydenorCacheItem>();
            }
            
            // The JSON is read into the concrete metadata class and then cast to the interface. A
            // parse failure throws and lands in Init's catch.
            var result = fastJSON.JSON.ToObject<List<SydenorCacheMetaDataItem>>(cacheContent);
            if (Debug)
            {
                Log.Debug($"Items {result.Count} loaded from file: {filePath}");
            }
            
            return result.Select(i => (ISydenorCacheItem)i).ToList();
        }
    }
}
