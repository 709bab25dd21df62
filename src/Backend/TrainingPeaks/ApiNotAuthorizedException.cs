/*
 * Exception derived from ApiException that carries only a message, which it passes straight to the
 * base constructor.
 */
using Sydenor.Backend.Api;

namespace Sydenor.Backend.TrainingPeaks
{
    public class ApiNotAuthorizedException: ApiException
    {
        public ApiNotAuthorizedException(string message) : base(message)
        {
        }
    }
}
