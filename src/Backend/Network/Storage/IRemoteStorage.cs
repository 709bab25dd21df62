/*
 * Publishes a StorageFileItem remotely and returns a StoragePublishResult.
 */
using System.Threading.Tasks;

namespace Sydenor.Backend.Network.Storage
{
    public interface IRemoteStorage
    {
        Task<StoragePublishResult> PublishAsync(StorageFileItem fileItem);
    }
}
