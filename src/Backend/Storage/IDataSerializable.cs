/*
 * Converts an object to a data form T; covariant in T.
 */
namespace Sydenor.Backend.Storage
{
    public interface IDataSerializable<out T>
    {
        T ToData();
    }
}
