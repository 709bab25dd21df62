using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend
{
    /// <summary>
    /// A part of the signed-in user's state that must be loaded before the app shows the user's
    /// screens.
    /// </summary>
    public interface IUserMandatoryDataLoader
    {
        /// <summary>
        /// Loads the data; false when it could not be loaded.
        /// </summary>
        Task<bool> MandatoryDataInit(CancellationToken ct);

        bool MandatoryDataReady { get; }
    }
}
