/*
 * Returns all available avatar parts and all genders asynchronously, and can be cleared.
 */
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Avatar.Model;

namespace Sydenor.Backend.Avatar
{
    public interface IAvatarPartsManager
    {
        Task<AllAvatarPartsData> GetAllAvailablePartsAsync(
            CancellationToken ct = default);
        Task<AllAvatarGendersData> GetAllGendersAsync(
            CancellationToken ct = default);
        Task ClearAsync();
    }
}
