namespace Sydenor.Backend.Cache.Model
{
    /// <summary>
    /// Kinds of change a cache job can make; one per ISydenorCache cleanup or write.
    /// </summary>
    internal enum CacheManipulationType
    {
        DeleteItem = 0,
        CleanUnused,
        CheckAndClearOverSize,
        DeleteAll,
        InvalidateAll,
        InvalidateItem,
        AddOrUpdateItem
    }
}
