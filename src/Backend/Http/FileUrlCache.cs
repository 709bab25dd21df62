using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NLog;
using PeldaRia.Logging;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Http
{
    /// <summary>
    /// Keeps downloaded files in one directory, each under an id with the URL it came from. A file
    /// younger than the validity time is used as it is; an older one is checked with the server
    /// (ETag, Last-Modified) and downloaded again when changed. Files unused for longer than the
    /// lifetime are dropped when the cache is loaded. The index lives in the directory's
    /// "_index.json".
    /// </summary>
    public class FileUrlCache
    {
        private const string IndexFileName = "_index.json";

        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly string dir;
        private readonly TimeSpan validity;
        private readonly TimeSpan lifetime;
        private readonly DownloaderRetryPolicy retryPolicy;
        private readonly object sync = new object();
        private Dictionary<string, Entry> entries = new Dictionary<string, Entry>();
        private readonly Dictionary<string, Task<string>> running = new Dictionary<string, Task<string>>();

        public FileUrlCache(string dir, TimeSpan validity, TimeSpan lifetime, DownloaderRetryPolicy retryPolicy = null)
        {
            this.dir = dir;
            this.validity = validity;
            this.lifetime = lifetime;
            this.retryPolicy = retryPolicy;
        }

        /// <summary>
        /// Reads the index, dropping entries whose file is gone or that were unused longer than the
        /// lifetime (their files are deleted).
        /// </summary>
        public void Load()
        {
            var loaded = ReadIndex();
            var now = DateTime.UtcNow;
            lock (sync)
            {
                entries = new Dictionary<string, Entry>();
                foreach (var pair in loaded)
                {
                    var path = FilePath(pair.Key);
                    if (!File.Exists(path))
                    {
                        continue;
                    }
                    if (now - pair.Value.LastUsedUtc > lifetime)
                    {
                        TryDelete(path);
                        continue;
                    }
                    entries[pair.Key] = pair.Value;
                }
            }
            SaveIndex();
        }

        /// <summary>
        /// The local path of the file for id, downloaded or refreshed first when needed. When the
        /// download fails the previous file, if any, is kept; the returned path may then point to
        /// no file, which callers check. A call for an id whose refresh still runs waits for that
        /// refresh instead of starting another.
        /// </summary>
        public Task<string> GetRefreshedAsync(string id, string url, QueueId queueId, CancellationToken token)
        {
            lock (sync)
            {
                if (!running.TryGetValue(id, out var task))
                {
                    running[id] = task = RefreshAsync(id, url, queueId, token);
                    task.ContinueWith(_ => { lock (sync) { running.Remove(id); } }, TaskContinuationOptions.ExecuteSynchronously);
                }
                return task;
            }
        }

        private async Task<string> RefreshAsync(string id, string url, QueueId queueId, CancellationToken token)
        {
            var path = FilePath(id);
            Entry entry;
            lock (sync)
            {
                entries.TryGetValue(id, out entry);
            }
            var now = DateTime.UtcNow;
            var known = entry != null && entry.Url == url && File.Exists(path);
            if (known && now - entry.UpdatedUtc < validity)
            {
                Touch(id, entry, now);
                return path;
            }

            Directory.CreateDirectory(dir);
            var downloader = new DownloaderToFile(url, path) { RetryPolicy = retryPolicy };
            if (known)
            {
                downloader.ETag = entry.ETag;
                downloader.LastModified = entry.LastModified;
            }
            var result = await downloader.DownloadAsync(queueId, token).ConfigureAwait(false);
            switch (result.Status)
            {
                case DownloaderResultStatus.Downloaded:
                    Touch(id, new Entry { Url = url, ETag = downloader.ETag, LastModified = downloader.LastModified, UpdatedUtc = now }, now);
                    break;
                case DownloaderResultStatus.NotModified when known:
                    entry.UpdatedUtc = now;
                    Touch(id, entry, now);
                    break;
                default:
                    Log.Warn($"File {id} from {url} cannot be downloaded: {result.Status} [{result.ErrorCode}] {result.ErrorText}");
                    break;
            }
            return path;
        }

        /// <summary>
        /// Keeps the given number of most recently used files and deletes the others.
        /// </summary>
        public void DeleteByCapacity(int capacity)
        {
            List<string> removed;
            lock (sync)
            {
                removed = entries.OrderByDescending(e => e.Value.LastUsedUtc).Skip(capacity).Select(e => e.Key).ToList();
                foreach (var id in removed)
                {
                    entries.Remove(id);
                }
            }
            foreach (var id in removed)
            {
                TryDelete(FilePath(id));
            }
            SaveIndex();
        }

        /// <summary>
        /// Deletes every file of the cache and its index.
        /// </summary>
        public void ClearAll()
        {
            lock (sync)
            {
                entries.Clear();
            }
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Brings a directory from app versions before 0.12.3, which kept files without an index,
        /// to this layout: files the index does not know are deleted.
        /// </summary>
        public void TryUpdateTo_0_12_3()
        {
            if (!Directory.Exists(dir))
            {
                return;
            }
            var known = new HashSet<string>(ReadIndex().Keys.Select(FilePath));
            foreach (var file in Directory.GetFiles(dir))
            {
                if (Path.GetFileName(file) != IndexFileName && !known.Contains(file))
                {
                    TryDelete(file);
                }
            }
        }

        private void Touch(string id, Entry entry, DateTime now)
        {
            entry.LastUsedUtc = now;
            lock (sync)
            {
                entries[id] = entry;
            }
            SaveIndex();
        }

        private string FilePath(string id)
        {
            return Path.Combine(dir, id);
        }

        private Dictionary<string, Entry> ReadIndex()
        {
            var path = Path.Combine(dir, IndexFileName);
            try
            {
                return File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, Entry>>(File.ReadAllText(path)) ?? new Dictionary<string, Entry>()
                    : new Dictionary<string, Entry>();
            }
            catch (Exception e)
            {
                Log.Warn(e, "Cache index cannot be read: " + path);
                return new Dictionary<string, Entry>();
            }
        }

        private void SaveIndex()
        {
            lock (sync)
            {
                try
                {
                    Directory.CreateDirectory(dir);
                    File.WriteAllText(Path.Combine(dir, IndexFileName), JsonConvert.SerializeObject(entries));
                }
                catch (Exception e)
                {
                    Log.Warn(e, "Cache index cannot be saved in " + dir);
                }
            }
        }

        private static void TryDelete(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch (Exception e)
            {
                Log.Warn(e, "Cached file cannot be deleted: " + path);
            }
        }

        /// <summary>
        /// What the index records of one file.
        /// </summary>
        private class Entry
        {
            public string Url { get; set; }
            public string ETag { get; set; }
            public DateTimeOffset? LastModified { get; set; }
            public DateTime UpdatedUtc { get; set; }
            public DateTime LastUsedUtc { get; set; }
        }
    }
}
