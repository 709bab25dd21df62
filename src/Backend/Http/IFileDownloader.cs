using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Http
{
    /// <summary>
    /// Adds a file on disk as the target of the download, on top of the plain downloader contract.
    /// </summary>
    public interface IFileDownloader : IDownloader
    {
        /// <summary>
        /// Indicates, whether the temp file is keep after download
        /// </summary>
        bool KeepTempFile { get; set; }
        
        /// <summary>
        /// Full path to result file
        /// </summary>
        string FilePath { get; }
        
        /// <summary>
        /// Checks the finished file before it is treated as valid.
        /// </summary>
        FileDownloaderValidator Validator { get; }
    }
}
