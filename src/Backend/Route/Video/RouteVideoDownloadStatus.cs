namespace Sydenor.Backend.Route.Video
{
    /// <summary>
    /// Pausing and Cancelling are transitional states that end in Paused and Cancelled; Cancelled
    /// and Failed keep the partial data until it is deleted.
    /// </summary>
    public enum RouteVideoDownloadStatus
    {
        None, // Video can't be downloaded.
        Running, // Downloading.
        Pausing, // Downloading transition to Paused.
        Paused, // Paused but not cancelled.
        Cancelling, // Downloading transition to Cancelled.
        Cancelled, // Cancelled but not deleted.
        Failed, // Failed but not deleted.
        Done // Completed.
    }
}
