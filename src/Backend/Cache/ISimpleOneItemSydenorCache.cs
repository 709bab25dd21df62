/*
 * A cache holding one Value, where AddOrUpdate returns a bool.
 */
namespace Sydenor.Backend.Cache
{
    public interface ISimpleOneItemSydenorCache<T>
    {
        T Value { get; }
        bool AddOrUpdate(T value);
    }
}
