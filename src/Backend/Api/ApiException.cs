using System;

namespace Sydenor.Backend.Api
{
    /// <summary>
    /// A call to the app's API failed; the base of the API exceptions.
    /// </summary>
    public class ApiException : BackendException
    {
        public ApiException(string message) : base(message)
        {
        }

        public ApiException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The API could not be reached: no connection, a failed DNS lookup or a dropped request.
    /// </summary>
    public class ApiNetworkException : ApiException
    {
        public ApiNetworkException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The API answered with an error body; its message is the server's message.
    /// </summary>
    public class ApiErrorException : ApiException
    {
        public ApiErrorException(ApiError error) : base(error?.Message ?? "API error")
        {
            Error = error;
        }

        public ApiError Error { get; }
    }

    /// <summary>
    /// The API reported that the requested item does not exist.
    /// </summary>
    public class ApiNotFoundErrorException : ApiErrorException
    {
        public ApiNotFoundErrorException(ApiError error) : base(error)
        {
        }
    }
}
