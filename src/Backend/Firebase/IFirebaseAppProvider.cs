/*
 * Supplies the Firebase app asynchronously and exposes its initialization status.
 */
using System.Threading.Tasks;

namespace Sydenor.Backend.Firebase
{
    public interface IFirebaseAppProvider
    {
        Task<global::Firebase.FirebaseApp> GetFirebaseAppAsync();

        FirebaseInitStatus InitializeStatus { get; }
    }
}
