/*
 * Creates the IRemoteStorage that matches a StorageDestinationType.
 */
namespace Sydenor.Backend.Network.Storage
{
    public interface IRemoteStorageFactory
    {
        IRemoteStorage CreateStorage(StorageDestinationType destinationType);
    }
}
