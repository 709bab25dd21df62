namespace Sydenor.Backend.Api
{
    /// <summary>
    /// Codes of <see cref="ApiError"/> that the app reacts to.
    /// </summary>
    public enum ApiErrorCode
    {
        WorkoutNotFound = 4058
    }
}
