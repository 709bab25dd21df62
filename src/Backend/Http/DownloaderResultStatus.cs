/*
 * Outcomes of a download: downloaded, not modified, cancelled, or one of four error kinds.
 */
namespace Sydenor.Backend.Http
{
    public enum DownloaderResultStatus
    {
        Downloaded,
        NotModified,
        Cancelled,
        HttpError,
        NetworkIOError,
        IOError,
        DownloadInvalidError
    }
}
