/*
 * Downloads avatar asset files on the model queue. Each local file is named after the last path
 * segment of its id, and relative ids are resolved against a base CDN host given at construction.
 */
using System;
using System.IO;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Avatar.CacheItemProvider
{
    public class BasicAvatarAssetCacheItemProvider : BaseFileDownloadCacheItemProvider
    {
        private readonly Uri baseCdnHost;

        public BasicAvatarAssetCacheItemProvider(string baseCdnHostUri, ICurrentDateTimeProvider currentDateTimeProvider, SydenorCacheSetup setup)
            : base(currentDateTimeProvider, setup, QueueId.Models)
        {
            if (string.IsNullOrEmpty(baseCdnHostUri))
            {
                throw new ArgumentNullException(nameof(baseCdnHostUri));
            }

            baseCdnHost = new Uri(baseCdnHostUri);
        }

        /// <summary>
        /// For an absolute URI only the path counts, so the query is dropped. A relative
        /// "hats/red.png" maps to "red.png", so ids that share a file name share a local file id.
        /// </summary>
        protected override string CreateLocalFileId(string id)
        {
            if (Uri.TryCreate(id, UriKind.Absolute, out var uri))
            {
                id = uri.LocalPath;
            }

            return Path.GetFileName(id);
        }
        protected override string CreateFileUri(string id)
        {
            if (Uri.TryCreate(id, UriKind.Absolute, out var uri))
            {
                return id;
            }

            // Standard URI resolution applies: with base path "/assets/", "hats/red.png" gives
            // "/assets/hats/red.png", but without the trailing slash the last base segment is
            // replaced.
            uri = new Uri(baseCdnHost, id);
            return uri.ToString();
        }
    }
}
