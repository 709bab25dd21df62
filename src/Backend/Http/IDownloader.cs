using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Http
{
    /// <summary>
    /// Contract for a single download that can resume partway and reports the validators the server
    /// sent back.
    /// </summary>
    public interface IDownloader
    {
        Uri RequestUri { get; }

        /// <summary>
        ///  total count of downloaded bytes
        /// </summary>
        long DownloadedBytes { get; }
        RequestManager.DownloaderRetryPolicy RetryPolicy { get; set; }
        TimeSpan RequestTimeout { get; set; }
        
        /// <summary>
        /// Result etag, extracted from received headers. Could be null
        /// </summary>
        string ETag { get; }
        
        /// <summary>
        /// Result LastModified date, extracted from received headers. Could be null
        /// </summary>
        DateTimeOffset? LastModified { get; }

        /// <param name="from">start from, default value is -1, means get a total content</param>
        Task<DownloaderResult> DownloadAsync(QueueId queueId, long from, CancellationToken ct);
    }

}
