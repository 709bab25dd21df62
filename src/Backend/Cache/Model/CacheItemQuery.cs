namespace Sydenor.Backend.Cache.Model
{
    /// <summary>
    /// A request for one cache item: a plain get, or a get that refreshes the item first.
    /// </summary>
    internal class CacheItemQuery
    {
        private CacheItemQuery(CacheItemQueryType type, string id)
        {
            Type = type;
            Id = id;
        }

        public CacheItemQueryType Type { get; }

        public string Id { get; }

        public static CacheItemQuery GetQuery(string id)
        {
            return new CacheItemQuery(CacheItemQueryType.Get, id);
        }

        public static CacheItemQuery ForceRefreshedGetQuery(string id)
        {
            return new CacheItemQuery(CacheItemQueryType.ForceRefreshedGet, id);
        }

        public override string ToString()
        {
            return $"{Type} {Id}";
        }
    }

    /// <summary>
    /// A change to a cache: delete, invalidate or clean items; Id names the item where the change
    /// concerns one.
    /// </summary>
    internal class CacheManipulation
    {
        public CacheManipulation(CacheManipulationType type, string id = null)
        {
            Type = type;
            Id = id;
        }

        public CacheManipulationType Type { get; }

        public string Id { get; }

        public override string ToString()
        {
            return Id == null ? Type.ToString() : $"{Type} {Id}";
        }
    }

    /// <summary>
    /// Stores a value under an id: either the given data, or the result of an update function
    /// applied to the item's current value.
    /// </summary>
    internal class AddOrUpdateCacheManipulation<T> : CacheManipulation
    {
        public AddOrUpdateCacheManipulation(string id, T data) : base(CacheManipulationType.AddOrUpdateItem, id)
        {
            Data = data;
        }

        public AddOrUpdateCacheManipulation(string id, System.Func<T, System.Threading.Tasks.Task<T>> updateFnc)
            : base(CacheManipulationType.AddOrUpdateItem, id)
        {
            UpdateFnc = updateFnc;
        }

        public T Data { get; }

        public System.Func<T, System.Threading.Tasks.Task<T>> UpdateFnc { get; }

        public bool HasUpdateFnc => UpdateFnc != null;
    }
}
