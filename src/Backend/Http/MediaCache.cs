using System;
using System.IO;
using System.Threading;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.Threading;

namespace Sydenor.Backend.Http
{
    /// <summary>
    /// Images and other small media by URL, kept on disk for the whole app. Get answers at once
    /// with the bytes on disk (null when there are none yet) and fetches or refreshes the file in
    /// the background; when new bytes arrive, ItemRefreshed is raised on the thread that called
    /// Init.
    /// </summary>
    public static class MediaCache
    {
        private static readonly TimeSpan Validity = TimeSpan.FromDays(1);
        private static readonly TimeSpan Lifetime = TimeSpan.FromDays(30);

        private static readonly System.Collections.Generic.HashSet<string> Pending = new System.Collections.Generic.HashSet<string>();

        private static FileUrlCache cache;
        private static SynchronizationContext context;

        public static event EventHandler<MediaCacheEventArgs> ItemRefreshed;

        /// <summary>
        /// Opens the cache in the data directory's "media" folder.
        /// </summary>
        public static void Init()
        {
            context = SynchronizationContext.Current;
            cache = new FileUrlCache(Path.Combine(AppConfig.DataDir, "media"), Validity, Lifetime);
            cache.Load();
        }

        /// <summary>
        /// The cached bytes of the URL, or null; an empty URL gives null and fetches nothing.
        /// </summary>
        public static byte[] Get(string url)
        {
            if (string.IsNullOrEmpty(url) || cache == null)
            {
                return null;
            }
            var path = Path.Combine(AppConfig.DataDir, "media", SimpleHasher.HashUtf8(url));
            var data = File.Exists(path) ? File.ReadAllBytes(path) : null;
            Refresh(url, data);
            return data;
        }

        /// <summary>
        /// One fetch at a time per URL; a Get during a running fetch starts no second one.
        /// </summary>
        private static void Refresh(string url, byte[] current)
        {
            lock (Pending)
            {
                if (!Pending.Add(url))
                {
                    return;
                }
            }
            cache.GetRefreshedAsync(SimpleHasher.HashUtf8(url), url, QueueId.Main, CancellationToken.None)
                .AsyncCall(_ => Done(url), path =>
                {
                    Done(url);
                    if (!File.Exists(path))
                    {
                        return;
                    }
                    var fresh = File.ReadAllBytes(path);
                    if (current != null && fresh.AsSpan().SequenceEqual(current))
                    {
                        return;
                    }
                    Raise(new MediaCacheEventArgs(url, fresh));
                });
        }

        private static void Done(string url)
        {
            lock (Pending)
            {
                Pending.Remove(url);
            }
        }

        private static void Raise(MediaCacheEventArgs args)
        {
            if (context == null)
            {
                ItemRefreshed?.Invoke(null, args);
                return;
            }
            context.Post(_ => ItemRefreshed?.Invoke(null, args), null);
        }
    }

    /// <summary>
    /// New bytes for a URL of the <see cref="MediaCache"/>.
    /// </summary>
    public class MediaCacheEventArgs : EventArgs
    {
        public MediaCacheEventArgs(string url, byte[] data)
        {
            Url = url;
            Data = data;
        }

        public string Url { get; }

        public byte[] Data { get; }
    }
}
