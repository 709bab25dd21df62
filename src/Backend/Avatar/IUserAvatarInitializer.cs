/*
 * Init takes a CancellationToken and returns a bool, and AssetBundleUrl exposes a URL string.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Avatar
{
    public interface IUserAvatarInitializer
    {
        Task<bool> Init(CancellationToken ct);
        string AssetBundleUrl { get; }
    }
}
