/*
 * Base for Facebook providers, holding one completion source per instance for a sign-in to await.
 * That source can complete only once, so a later SetResult throws InvalidOperationException.
 */
using System.Threading.Tasks;

namespace Sydenor.Backend.Login.AuthProvider.Facebook
{
    public class  BaseFacebookAuthProvider
    {
        protected TaskCompletionSource<FacebookAuthResult> Result { get; }

        public BaseFacebookAuthProvider()
        {
            Result = new TaskCompletionSource<FacebookAuthResult>();
        }

        protected virtual void SetResult(FacebookAuthResult authResult)
        {
            Result.SetResult(authResult);
        }
    }
}
