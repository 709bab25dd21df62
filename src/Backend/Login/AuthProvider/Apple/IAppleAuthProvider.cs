/*
 * Runs Sign in with Apple and returns its AppleAuthResult asynchronously.
 */
using System.Threading.Tasks;

namespace Sydenor.Backend.Login.AuthProvider.Apple
{
    public interface IAppleAuthProvider
    {
        Task<AppleAuthResult> SignInWithAppleAsync();
    }
}
