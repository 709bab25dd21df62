/*
 * Downloads an HTTP resource with GET into a caller-supplied stream or into files. Each request
 * can carry a byte range and, when it starts at offset zero, If-None-Match and If-Modified-Since
 * headers. A download runs from DownloadAsync, optionally through a retry policy, to
 * ProcessDownloadAsync, which maps every outcome to a DownloaderResult. SendRequestAsync queues
 * the request on the shared HttpRequestManager, and a response callback copies the body while
 * updating the byte counter, ETag, LastModified and ContentLength on the instance.
 * DownloaderToFile writes into a ".part" temp file and moves it over the target on success.
 * DownloaderToLargeFile fetches consecutive ranges into numbered part files and concatenates them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Http.RequestManager;
using PeldaRia.Logging;
// ReSharper disable StringLiteralTypo

namespace Sydenor.Backend.Http
{
    /// <summary>
    /// Holds per-download state on the instance (byte counter, current out stream, ETag,
    /// LastModified, ContentLength), which the response callback sets and the public properties
    /// read back.
    /// </summary>
    public abstract class Downloader : IDownloader
    {
        /// <summary>
        /// Used both as the copy buffer length and as the FileStream buffer size in
        /// DownloaderToFile.
        /// </summary>
        public const    int             DefaultBufferSize = 4096;
        private static  ILogger         Log { get; } = SydenorLogger.GetLogger();
        
        public static readonly TimeSpan DefaultRequestTimeout = TimeSpan.FromSeconds(20);
        /// <summary>
        /// Applied as the per-request timeout, as the stream ReadTimeout, and as the idle limit for
        /// each read in the token-based copy loop; retries add 5 seconds per step of the policy's
        /// index.
        /// </summary>
        public          TimeSpan        RequestTimeout { get; set; } = DefaultRequestTimeout;

        private readonly HttpRequestManager httpRequestManager;
        
        /// <summary>
        /// Absolute position in the resource, not a count for this call: it is set to the request's
        /// byte offset before reading and then grows by each chunk; Interlocked lets another thread
        /// read progress while a copy runs.
        /// </summary>
        private long                    downloadedBytes;
        /// <summary>
        /// Invoked once per successful response; the returned stream is disposed when that
        /// response's body has been copied.
        /// </summary>
        private readonly Func<Stream>   createOutStream;
        /// <summary>
        /// Cleared at the start of each request and set when the body starts, so GetOutStreamName
        /// only names the current request's stream.
        /// </summary>
        private Stream?                 outStream;

        protected Downloader(Uri? requestUri, Func<Stream>? outStreamDelegate)
        {
            RequestUri                  = requestUri ?? throw new ArgumentNullException(nameof(requestUri));
            createOutStream             = outStreamDelegate ?? throw new ArgumentNullException(nameof(outStreamDelegate));
            
            // Resolved from the Caliburn.Micro IoC container, so HttpRequestManager must be
            // registered before any downloader is constructed.
            httpRequestManager          = IoC.Get<HttpRequestManager>();
        }

        public DownloaderRetryPolicy?   RetryPolicy { get; set; }
        public Uri                      RequestUri { get; }
        /// <summary>
        /// Internally settable so DownloaderToLargeFile can seed each part downloader with a known
        /// ETag.
        /// </summary>
        public string?                  ETag { get; internal set; }
        public DateTimeOffset?          LastModified { get; internal set; }
        public long                     ContentLength { get; private set; }
        public long                     DownloadedBytes => Interlocked.Read(ref downloadedBytes);
        
        protected string?               OutStreamName { get; set; }
        
        /// <summary>
        /// Per-attempt request settings; a null ByteCount means the range is open-ended to the end
        /// of the resource.
        /// </summary>
        private readonly struct RequestMessageParams
        {
            public RequestMessageParams(TimeSpan timeout, long byteOffset, long? byteCount = null)
            {
                Timeout     = timeout;
                ByteOffset  = byteOffset;
                ByteCount   = byteCount;
            }

            public TimeSpan             Timeout     { get; }
            public long                 ByteOffset  { get; }
            public long?                ByteCount   { get; }
        }

        /// <summary>
        /// A null size requests everything from the offset to the end.
        /// </summary>
        public virtual Task<DownloaderResult> DownloadAsync(QueueId queueId, long from, CancellationToken token)
        {
            return DownloadAsync(queueId, from, null, token);
        }
        
        public virtual async Task<DownloaderResult> DownloadAsync(QueueId queueId, long from, long? size, CancellationToken token)
        {
            // Without a retry policy this is one attempt and the counter is not checked, so the
            // same instance can be called again.
            if (RetryPolicy == null)
            {
                var reqMsgParams = new RequestMessageParams(RequestTimeout, from, size);
                return await ProcessDownloadAsync(queueId, reqMsgParams, token);
            }

            // With a retry policy the counter drives resumption, so an instance whose counter is
            // already nonzero is rejected instead of resuming from a stale position.
            if (DownloadedBytes != 0)
            {
                throw new InvalidOperationException($"Unable to resume downloader, need to create a fresh one: {RequestUri}");
            }
            // Seeds the counter with the start offset so the first attempt's remaining length
            // equals size.
            Interlocked.Exchange(ref downloadedBytes, from);
            return await RetryPolicy.SendRequest((i, cToken) =>
            {
                // Example: RequestTimeout of 20 s and index 2 gives 30 s for that attempt.
                var oneTimeTimeout  = TimeSpan.FromSeconds(RequestTimeout.TotalSeconds + i * 5);
                // Example: from 1000 and size 500; an attempt that wrote 200 bytes leaves
                // DownloadedBytes at 1200, so the next attempt asks for 300 bytes from offset
                // 1200. A null size stays null.
                var remainingLength = size - (DownloadedBytes - from);
                var reqMsgParams    = new RequestMessageParams(oneTimeTimeout, DownloadedBytes, remainingLength);
                return ProcessDownloadAsync(queueId, reqMsgParams, cToken);
            }, token);
        }

        /// <summary>
        /// Empty input is reported as ArgumentNullException as well; the Uri constructor throws
        /// UriFormatException for strings it cannot parse as an absolute URI.
        /// </summary>
        protected static Uri CreateUri(string requestUri)
        {
            if (string.IsNullOrEmpty(requestUri))
            {
                throw new ArgumentNullException(nameof(requestUri));
            }

            return new Uri(requestUri);
        }

        private async Task<HttpResponseMessage?> SendRequestAsync(QueueId queueId, RequestMessageParams requestParams, CancellationToken token)
        {
            // Reset so an error message for this request never names the previous request's
            // stream.
            outStream = null;
            var reqMsg = new HttpRequestMessage(HttpMethod.Get, RequestUri);
            reqMsg.SetTimeout(requestParams.Timeout);
            // A plain GET without a Range header is sent only for offset 0 with no count. The end
            // byte is inclusive: offset 100 and count 50 give bytes=100-149.
            if (requestParams.ByteOffset != 0 || requestParams.ByteCount.HasValue)
            {
                var toByte = requestParams.ByteCount.HasValue
                                 ? (long?) (requestParams.ByteOffset + requestParams.ByteCount.Value - 1)
                                 : null;
                reqMsg.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(requestParams.ByteOffset, toByte);
            }

            // Conditional headers go only on requests from the start, so a ranged continuation
            // always asks for the body; LastModified is assigned even when null.
            if (requestParams.ByteOffset == 0)
            {
                if (!string.IsNullOrEmpty(ETag))
                {
                    reqMsg.Headers.IfNoneMatch.TryParseAdd(ETag!);
                }

                reqMsg.Headers.IfModifiedSince = LastModified;
            }

            // ResponseHeadersRead returns once headers arrive, letting the callback stream the
            // body instead of buffering it whole.
            var reqTask = new HttpRequestOperation(reqMsg, HttpCompletionOption.ResponseHeadersRead, token)
            {
                ResponseDelegate = async resp =>
                {
                    // Stored as the absolute end of the resource: offset 1000 plus a response
                    // Content-Length of 500 gives 1500. A missing header makes the sum null and
                    // the value 0.
                    ContentLength = (resp.Content.Headers?.ContentLength + requestParams.ByteOffset) ?? 0;

                    // Validators are captured from every response, including error and 304
                    // responses, and only overwritten when the response supplies them.
                    var eTag = resp.Headers.ETag?.Tag;
                    if (eTag != null)
                    {
                        ETag = eTag;
                    }

                    var modDate = resp.Content.Headers?.LastModified;
                    if (modDate.HasValue)
                    {
                        LastModified = modDate;
                    }

                    // A 304 is not a success code, so a cached response writes nothing and creates
                    // no out stream.
                    if (!resp.IsSuccessStatusCode)
                    {
                        return;
                    }

                    // The counter is set to the offset after the stream opens, replacing any value
                    // left by an earlier attempt.
                    await using var os = outStream = createOutStream.Invoke();
                    Interlocked.Exchange(ref downloadedBytes, requestParams.ByteOffset);
                    await using var res = await resp.Content.ReadAsStreamAsync();
                    // Streams that support ReadTimeout use it; others get a per-read cancellation
                    // timer instead.
                    if (res.CanTimeout)
                    {
                        await DownloadUsingStreamTimeout(res, token);
                    }
                    else
                    {
                        await DownloadUsingCancellationTokenTimeout(res, token);
                    }

                    // A short body is only logged here; ProcessDownloadAsync still reports
                    // Downloaded for a success status. When the header was missing ContentLength
                    // is 0, so any nonzero count logs this.
                    if (ContentLength != DownloadedBytes)
                    {
                        Log.Error($"Download of {RequestUri} incomplete, " + $"downloaded {DownloadedBytes}, should be {ContentLength}.");
                    }
                }
            };

            // ProcessDownloadAsync dereferences the returned response without a null check.
            return await httpRequestManager.AddOperation(reqTask, queueId).ConfigureAwait(false);
        }

        private async Task DownloadUsingStreamTimeout(Stream stream, CancellationToken token)
        {
            var buffer              = new byte[DefaultBufferSize];
            // The timeout covers each read, not the whole transfer; the caller's token is still
            // passed to cancel.
            stream.ReadTimeout      = (int) RequestTimeout.TotalMilliseconds;
            while (true)
            {
                var bytesRead       = await stream.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false);
                if (bytesRead <= 0)
                {
                    break;
                }
                await outStream!.WriteAsync(buffer, 0, bytesRead, token).ConfigureAwait(false);
                // Counted only after the write completes, so DownloadedBytes never includes bytes
                // not yet handed to the out stream.
                Interlocked.Add(ref downloadedBytes, bytesRead);
            }
        }

        private async Task DownloadUsingCancellationTokenTimeout(Stream stream, CancellationToken token)
        {
            var buffer = new byte[DefaultBufferSize];
            while (true)
            {
                // A new timer per iteration makes RequestTimeout an idle limit for one read and
                // write: a slow but steady transfer never trips it, a 20 s stall does.
                using var localTs               = new CancellationTokenSource(RequestTimeout);
                using var linkedTokenSource     = CancellationTokenSource.CreateLinkedTokenSource(token, localTs.Token);
                try
                {
                    var bytesRead               = await stream.ReadAsync(buffer, 0, buffer.Length, linkedTokenSource.Token).ConfigureAwait(false);
                    if (bytesRead <= 0)
                    {
                        break;
                    }
                    await outStream!.WriteAsync(buffer, 0, bytesRead, linkedTokenSource.Token).ConfigureAwait(false);
                    Interlocked.Add(ref downloadedBytes, bytesRead);
                }
                catch (OperationCanceledException)
                {
                    // Caller cancellation is rethrown as cancellation and ends as Cancelled; only
                    // the local timer becomes a TimeoutException, which maps to NetworkIOError.
                    token.ThrowIfCancellationRequested();
                    throw new TimeoutException("Operation timeout");
                }
            }
        }

        /// <summary>
        /// Every exception ends as a DownloaderResult, with the final catch taking anything the
        /// specific handlers do not. The specific handlers must stay ahead of the general one.
        /// </summary>
        private async Task<DownloaderResult> ProcessDownloadAsync(QueueId queueId, RequestMessageParams requestParams, CancellationToken token)
        {
            try
            {
                using var response = await SendRequestAsync(queueId, requestParams, token);
                
                // 304 maps to Cached and any 2xx to Downloaded; every other status becomes
                // HttpError carrying the status code and reason phrase.
                if (response!.StatusCode == HttpStatusCode.NotModified)
                {
                    return DownloaderResult.CreateCached();
                }

                if (response.IsSuccessStatusCode)
                {
                    return DownloaderResult.CreateDownloaded();
                }
                
                if(Log.IsDebugEnabled)
                {
                    Log.Debug($"Cannot download: {RequestUri}, code: {(int) response.StatusCode}, reason: {response.ReasonPhrase}");
                }

                return DownloaderResult.CreateError(DownloaderResultStatus.HttpError, response.ReasonPhrase, response.StatusCode);
            }
            catch (HttpRequestException e)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Info($"Network disconnected for: {RequestUri} error: {e.Message}");
                }

                return DownloaderResult.CreateError(DownloaderResultStatus.HttpError, e.Message);
            }
            catch (TimeoutException e)
            {
                if(Log.IsDebugEnabled)
                {
                    Log.Info($"Request timeout for: {RequestUri} detail: {e.Message}");
                }

                return DownloaderResult.CreateError(DownloaderResultStatus.NetworkIOError, e.Message);
            }
            catch(WebException e)
            {
                // Only a WebException whose status is Timeout counts as a network I/O error; other
                // statuses are logged as warnings and reported as HttpError.
                if(e.Status == WebExceptionStatus.Timeout)
                {
                    if(Log.IsDebugEnabled)
                    {
                        Log.Info($"Downloading content timeout for: {RequestUri} detail: {e.Message}");
                    }
                    return DownloaderResult.CreateError(DownloaderResultStatus.NetworkIOError, e.Message);
                }

                Log.Warn(e, $"Web error for: {RequestUri} detail: {e.Message} status: {e.Status}");
                return DownloaderResult.CreateError(DownloaderResultStatus.HttpError, e.Message);
            }
            catch (OperationCanceledException e)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug($"Operation cancelled for: {RequestUri} detail: {e.Message}");
                }

                return DownloaderResult.CreateCancelled();
            }
            catch (IOException e)
            {
                // The message names the output via GetOutStreamName, which can be the temp file
                // path for file downloads.
                Log.Warn(e, $"Cannot write file: {GetOutStreamName()}");
                return DownloaderResult.CreateError(DownloaderResultStatus.IOError, e.Message);
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Warn(e, $"Cannot access file: {GetOutStreamName()}");
                return DownloaderResult.CreateError(DownloaderResultStatus.IOError, e.Message);
            }
            catch (Exception e)
            {
                Log.Warn(e, $"Unexpected error for: {RequestUri} detail: {e.Message}");
                return DownloaderResult.CreateError(DownloaderResultStatus.HttpError, e.Message);
            }
        }
        
        /// <summary>
        /// Prefers the explicit name, then a FileStream's path, then the stream's type name, and
        /// "-" when no stream was opened.
        /// </summary>
        private string GetOutStreamName()
        {
            if (!string.IsNullOrEmpty(OutStreamName))
            {
                return OutStreamName!;
            }
            return outStream is FileStream fs? fs.Name : outStream?.GetType().ToString() ?? "-";
        }
    }

    /// <summary>
    /// Properties are only set through the factory methods; IsSuccess is true for any status that
    /// is neither an error nor Cancelled, which includes Downloaded and NotModified.
    /// </summary>
    public class DownloaderResult
    {
        public DownloaderResultStatus Status { get; private set; }
        public string? ErrorText { get; private set; }
        public HttpStatusCode? ErrorCode { get; private set; }
        public bool IsError => Status.IsError();
        public bool IsCancelled => Status.IsCancelled();
        public bool IsSuccess => !IsError && !IsCancelled;

        private static ILogger Log { get; } = SydenorLogger.GetLogger();

        /// <summary>
        /// A non-error status is logged as a mismatch but still returned as given, and IsError then
        /// reports false.
        /// </summary>
        public static DownloaderResult CreateError(DownloaderResultStatus status, string? errorText,
                                                   HttpStatusCode? errorCode = null)
        {
            var result = new DownloaderResult
                         {
                             Status     = status,
                             ErrorText  = errorText,
                             ErrorCode  = errorCode
                         };
            if (!result.IsError)
            {
                Log.Error($"Mismatch using {nameof(CreateError)}, provided status {status} is not considered as error.");
            }

            return result;
        }

        public static DownloaderResult CreateCached()
        {
            return new () { Status = DownloaderResultStatus.NotModified };
        }

        public static DownloaderResult CreateDownloaded()
        {
            return new () { Status = DownloaderResultStatus.Downloaded };
        }

        public static DownloaderResult CreateCancelled()
        {
            return new () { Status = DownloaderResultStatus.Cancelled };
        }

        public override string ToString()
        {
            // Error code and text are printed only for error statuses.
            return IsError
                ? $"Status: {Status}, {ErrorCode}, {ErrorText}"
                : $"Status: {Status}";
        }
    }

    public static class DownloadResultStatusExtension
    {
        /// <summary>
        /// Exactly these four statuses count as errors; Downloaded, NotModified and Cancelled do
        /// not.
        /// </summary>
        public static bool IsError(this DownloaderResultStatus status) => status == DownloaderResultStatus.HttpError
                || status == DownloaderResultStatus.NetworkIOError
                || status == DownloaderResultStatus.IOError
                || status == DownloaderResultStatus.DownloadInvalidError;
        public static bool IsCancelled(this DownloaderResultStatus status) => status == DownloaderResultStatus.Cancelled;
    }

    /// <summary>
    /// Writes the body into a temp file named after the target plus ".part" and replaces the target
    /// with it on a Downloaded result. Path locks live per instance and serialise only this
    /// instance's temp and target operations.
    /// </summary>
    public class DownloaderToFile : Downloader, IFileDownloader
    {
        private static  ILogger         Log { get; } = SydenorLogger.GetLogger();
        private readonly ConcurrentDictionary<string, object> pathLocks = new ();
        
        public DownloaderToFile(string requestUri, string filePath) : this(CreateUri(requestUri), filePath)
        {
        }

        /// <summary>
        /// The stream factory is built before the null check, but it runs only when a response
        /// arrives, so an empty path still fails here before anything is written.
        /// </summary>
        public DownloaderToFile(Uri requestUri, string filePath) : base(requestUri, CreateStreamFunction(CreateTmpFilePath(filePath), DefaultBufferSize))
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            FilePath        = filePath;
            TmpFilePath     = CreateTmpFilePath(filePath);
            OutStreamName   = TmpFilePath;
            KeepTempFile    = false;
            // A new validator has no checks and accepts every download.
            Validator       = new FileDownloaderValidator();
        }

        public string               FilePath { get; }
        public FileDownloaderValidator Validator { get; }
        public string               TmpFilePath { get; }
        public bool                 KeepTempFile { get; set; }

        /// <summary>
        /// Both short overloads start from offset 0 and go through the overriding three-argument
        /// overload.
        /// </summary>
        public async Task<DownloaderResult> DownloadAsync(QueueId queueId = QueueId.Main)
        {
            return await DownloadAsync(queueId, 0, CancellationToken.None);
        }

        public async Task<DownloaderResult> DownloadAsync(QueueId queueId, CancellationToken token)
        {
            return await DownloadAsync(queueId, 0, token);
        }

        /// <summary>
        /// Only the three-argument overload is overridden; the overload with a size goes straight
        /// to the base and skips temp deletion, validation and the move.
        /// </summary>
        public override async Task<DownloaderResult> DownloadAsync(QueueId queueId, long from, CancellationToken token)
        {
            // The temp file opens in Append mode, so a kept temp file is extended; a resuming
            // caller must pass the temp file's length as from for the bytes to stay contiguous.
            if (!KeepTempFile)
            {
                DeleteTmpFile();
            }
            
            var result = await base.DownloadAsync(queueId, from, token);

            // NotModified also counts as success, so the validator runs for cached results too; a
            // failed check becomes DownloadInvalidError.
            if (result.IsSuccess && !Validator.Validate(this))
            {
                result = DownloaderResult.CreateError(DownloaderResultStatus.DownloadInvalidError, string.Empty);
            }

            return ProcessResult(result);
        }

        private static Func<Stream> CreateStreamFunction(string path, int bufferSize)
        {
            // Append mode with FileShare.None: the factory adds to any existing temp file and
            // holds it exclusively while writing.
            return () => new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.None, bufferSize, true);
        }

        private static string CreateTmpFilePath(string filePath)
        {
            return filePath + ".part";
        }

        /// <summary>
        /// If the target file is missing, the stored validators are cleared so the next request
        /// from the start cannot come back 304 with no file on disk.
        /// </summary>
        public void CheckFile()
        {
            if (!File.Exists(FilePath))
            {
                ETag         = null;
                LastModified = null;
            }
        }

        protected virtual DownloaderResult ProcessResult(DownloaderResult result)
        {
            // Downloaded moves the temp file over the target; NotModified leaves files untouched;
            // every other status deletes the temp file unless KeepTempFile is set.
            switch (result.Status)
            {
                case DownloaderResultStatus.Downloaded:
                    if (!MoveTmpFile())
                    {
                        result = DownloaderResult.CreateError(DownloaderResultStatus.IOError, $"Cannot move file: {TmpFilePath}");
                    }
                    break;
                case DownloaderResultStatus.NotModified:
                    break;
                default:
                    if (!KeepTempFile)
                    {
                        DeleteTmpFile();
                    }

                    break;
            }

            return result;
        }

        /// <summary>
        /// Locks are taken in the order target, then temp. The target is deleted first so the move
        /// has a free destination; File.Delete does not throw for a missing file. Any exception is
        /// logged and reported as false.
        /// </summary>
        protected bool MoveTmpFile()
        {
            try
            {
                lock (GetPathLock(FilePath))
                {
                    File.Delete(FilePath);
                    lock (GetPathLock(TmpFilePath))
                    {
                        File.Move(TmpFilePath, FilePath);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, $"MoveTmpFile failed for: {TmpFilePath}");
                return false;
            }
        }

        protected void DeleteTmpFile()
        {
            lock (GetPathLock(TmpFilePath))
            {
                PeldaRia.Utils.FileUtils.DeleteFile(TmpFilePath);
            }
        }

        /// <summary>
        /// Keys are lower-cased so paths that differ only in letter case share one lock object.
        /// </summary>
        private object GetPathLock(string path)
        {
            path = path.ToLowerInvariant();
            return pathLocks.GetOrAdd(path, p => new object());
        }
    }
    
    /// <summary>
    /// Downloads a resource as consecutive ranges of PartSize bytes, each through a fresh
    /// DownloaderToFile, then concatenates the part files in name order into FilePath.
    /// </summary>
    public class DownloaderToLargeFile : IFileDownloader
    {
        /// <summary>
        /// With the check after an increment, a failing part is tried three times (tryCount 1, 2,
        /// 3) before the loop stops, on top of any retries by RetryPolicy.
        /// </summary>
        private const   int             MaxTryCount = 2;
        private static  ILogger         Log { get; } = SydenorLogger.GetLogger();
        
        public Uri              RequestUri { get; }
        
        public TimeSpan         RequestTimeout { get; set; } = Downloader.DefaultRequestTimeout;
        
        private long            PartSize { get; }
        
        private long            downloaded;
        private DownloaderToFile?   downloader;
        
        public bool             KeepTempFile { get; set; }
        public string           FilePath { get; }
        public FileDownloaderValidator Validator { get; }
        private string          TargetDirPath { get; }

        /// <summary>
        /// The default part size is 150,000,000 bytes. A bare file name has no directory part and
        /// is rejected, because part files are listed from that directory.
        /// </summary>
        public DownloaderToLargeFile(string requestUri, string targetFilePath, long partSize = 150000000)
        {
            RequestUri      = !string.IsNullOrEmpty(requestUri)
                                  ? new Uri(requestUri)
                                  : throw new ArgumentNullException(nameof(requestUri));
            PartSize        = partSize > 0? partSize : throw new ArgumentException($"Argument: {partSize} is less or equal zero");
            FilePath        = !string.IsNullOrEmpty(targetFilePath)
                                  ? targetFilePath
                                  : throw new ArgumentNullException(nameof(targetFilePath));
            TargetDirPath   = Path.GetDirectoryName(FilePath);
            if(string.IsNullOrEmpty(TargetDirPath))
            {
                throw new ArgumentException("Cannot get parent dir from " + FilePath);
            }
            
            Validator       = new FileDownloaderValidator();
        }

        /// <summary>
        /// While a part downloader has a nonzero count its absolute offset is reported; otherwise
        /// the total of completed parts.
        /// </summary>
        public long             DownloadedBytes => (downloader != null && downloader.DownloadedBytes != 0)
                                                       ? downloader.DownloadedBytes
                                                       : downloaded;

        public DownloaderRetryPolicy?   RetryPolicy { get; set; }

        public string?          ETag { get; private set; }
        public DateTimeOffset?  LastModified { get; private set; }
        public int              PartsDownloaded { get; private set; }

        /// <summary>
        /// Any exception escaping the part loop removes all part files, even with KeepTempFile set,
        /// and is reported as DownloadInvalidError.
        /// </summary>
        public async Task<DownloaderResult> DownloadAsync(QueueId queueId, long from, CancellationToken ct)
        {
            try
            {
                return await DownloadInternalAsync(queueId, from, ct).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Warn(e, $"Internal downloader error: {e.Message}");
                CleanUpTempParts();
                return DownloaderResult.CreateError(DownloaderResultStatus.DownloadInvalidError, string.Empty);
            }
        }

        private async Task<DownloaderResult> DownloadInternalAsync(QueueId queueId, long from, CancellationToken ct)
        {
            downloaded      = from;
            // On resume the next part index is the number of part files found, so from must point
            // at the byte just after those parts.
            PartsDownloaded = SetupDownloadedParts(from);
            var tryCount    = 0;
            long delta;
            DownloaderResult result;
            do
            {
                // Each part writes to "{FilePath}.part.NNNN" plus the ".part" suffix
                // DownloaderToFile appends.
                downloader                  = new DownloaderToFile(RequestUri, CreateFile(PartsDownloaded));
                downloader.RetryPolicy      = RetryPolicy;
                downloader.RequestTimeout   = RequestTimeout;
                // Only the first part starts at offset 0, so only it can send the ETag as
                // If-None-Match.
                downloader.ETag             = ETag;
                downloader.KeepTempFile     = KeepTempFile;
                delta                       = 0;
                tryCount++;
                // A leftover temp file for the same index is deleted so Append mode starts from an
                // empty file; this is skipped once cancellation is requested.
                if (!ct.IsCancellationRequested && File.Exists(downloader.TmpFilePath))
                {
                    File.Delete(downloader.TmpFilePath);
                }
                result                      = await downloader.DownloadAsync(queueId, downloaded, PartSize, ct).ConfigureAwait(false);
                if (result.Status == DownloaderResultStatus.Downloaded)
                {
                    // DownloadedBytes is the absolute position reached and ContentLength the
                    // absolute end the server reported, so a nonzero position short of that end
                    // means bytes are missing.
                    if (downloader.DownloadedBytes > 0 && downloader.DownloadedBytes < downloader.ContentLength)
                    {
                        //Downloading was interrupted while downloading this segment, but currently it says
                        //all content was downloaded (this might happen if Retry policy is enabled), and 
                        //content length becomes lesser than requested! We must clear the temp file used for
                        //downloading and make the 'result' an error - it will allow retry downloading the given
                        //segment, this time it will be downloaded from scratch 
                        try
                        {
                            if (File.Exists(downloader.TmpFilePath))
                            {
                                File.Delete(downloader.TmpFilePath);
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Warn(e, "Downloader temp file clear has failed after corrupted segment download");
                        }

                        result = DownloaderResult.CreateError(DownloaderResultStatus.HttpError, string.Empty);
                    }
                    else 
                    {
                        // Example with PartSize 100 and a 250-byte resource: parts at offsets 0
                        // and 100 each give delta 100; the part at 200 reports ContentLength 250,
                        // so delta is 50 and the loop ends.
                        delta = downloader.ContentLength - downloaded;
                        PartsDownloaded++;
                        downloaded += delta;
                        tryCount    = 0;
                    }
                }
            } while (delta == PartSize || (delta == 0 && tryCount <= MaxTryCount));

            if (result.Status == DownloaderResultStatus.Downloaded)
            {
                // Validators are taken from the last part's downloader.
                ETag         = downloader.ETag;
                LastModified = downloader.LastModified;
                result       = await ProcessSuccessDownloadAsync(ct);
            }

            // On failure with KeepTempFile set the part files are kept so a later call can resume;
            // otherwise, success included, they are removed.
            if (result.Status != DownloaderResultStatus.Downloaded && KeepTempFile)
            {
                return result;
            }

            CleanUpTempParts();

            return result;
        }

        private int SetupDownloadedParts(long from)
        {
            return from == 0
                       ? 0
                       : GetPartsFiles().Count;
        }

        /// <summary>
        /// The check runs against this downloader before merging; an invalid result throws and is
        /// reported as IOError with that message.
        /// </summary>
        private async Task<DownloaderResult> ProcessSuccessDownloadAsync(CancellationToken ct)
        {
            try
            {
                if (!Validator.Validate(this))
                {
                    throw new InvalidOperationException("Downloader is not valid");
                }
                
                var parts = GetPartsFiles();
                // Create replaces an older copy of the target if one already exists.
                using var targetFileStream = new FileStream(FilePath, FileMode.Create, FileAccess.Write, FileShare.Write);
                // Order follows GetPartsFiles' name sort; the four-digit zero-padded index keeps
                // it equal to part order up to 9999 parts.
                foreach (var partFilePath in parts)
                {
                    // Cancellation is checked between parts; a cancelled or failed merge deletes
                    // the partly written target.
                    ct.ThrowIfCancellationRequested();
                    using var partStream = new FileStream(partFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    await partStream.CopyToAsync(targetFileStream).ConfigureAwait(false);
                }

                await targetFileStream.FlushAsync(ct).ConfigureAwait(false);
                return DownloaderResult.CreateDownloaded();
            }
            catch (OperationCanceledException)
            {
                DeleteTargetFile();
                return DownloaderResult.CreateError(DownloaderResultStatus.Cancelled, string.Empty);
            }
            catch (Exception e)
            {
                DeleteTargetFile();
                return DownloaderResult.CreateError(DownloaderResultStatus.IOError, e.Message);
            }
        }
        
        /// <summary>
        /// Failure to delete is logged and not rethrown, so the original result still reaches the
        /// caller.
        /// </summary>
        private void DeleteTargetFile()
        {
            if (!File.Exists(FilePath))
            {
                return;
            }

            try
            {
                File.Delete(FilePath);
            }
            catch (Exception e)
            {
                Log.Warn(e, $"Target file: {FilePath} cannot be deleted, cause: {e.Message}");
            }
        }
        
        /// <summary>
        /// Each part is deleted on its own, so one locked file does not stop the rest from being
        /// removed.
        /// </summary>
        private void CleanUpTempParts()
        {
            foreach (var part in GetPartsFiles())
            {
                try
                {
                    File.Delete(part);
                }
                catch (Exception e)
                {
                    Log.Warn(e, $"Temp file: {part} cannot be deleted, cause: {e.Message}");
                }
            }
        }

        /// <summary>
        /// The pattern matches every file in the target directory whose name starts with the target
        /// name plus ".part", which includes the per-part temp files.
        /// </summary>
        private List<string> GetPartsFiles()
        {
            return Directory.GetFiles(TargetDirPath, $"{Path.GetFileName(FilePath)}.part*")
                            .OrderBy(f => f)
                            .ToList();
        }

        /// <summary>
        /// Index 7 formats as "{FilePath}.part.0007".
        /// </summary>
        private string CreateFile(int index) => $"{FilePath}.part.{index:0000}";
    }

    /// <summary>
    /// Runs the added checks in order; the first false result or exception fails validation, and an
    /// empty list passes.
    /// </summary>
    public class FileDownloaderValidator
    {
        private readonly List<Func<IFileDownloader, bool>> validationFuncs;
        private static  ILogger Log { get; } = SydenorLogger.GetLogger();
        
        public FileDownloaderValidator()
        {
            validationFuncs = new List<Func<IFileDownloader, bool>>();
        }

        public void AddValidationFunc(Func<IFileDownloader, bool> validFunc)
        {
            validationFuncs.Add(validFunc);
        }

        public bool Validate(IFileDownloader downloader)
        {
            foreach (var func in validationFuncs)
            {
                try
                {
                    if (!func(downloader))
                    {
                        return false;
                    }
                }
                catch (Exception e)
                {
                    // A throwing check is logged and counted as a failure instead of propagating
                    // to the downloader.
                    Log.Error(e, "validation Func error");
                    return false;
                }
            }

            return true;
        }
    }
}
