/*
 * Runs Facebook sign-in and returns its FacebookAuthResult asynchronously.
 */
using System.Threading.Tasks;

namespace Sydenor.Backend.Login.AuthProvider.Facebook
{
    public interface IFacebookAuthProvider
    {
        Task<FacebookAuthResult> SignInWithFacebookAsync();
    }
}
