/*
 * Shows a raw texture fetched through MediaCache by URL. It decodes the cached bytes when Url
 * changes and decodes again when ItemRefreshed reports new data for the same URL. Each success
 * sets IsLoaded and raises Loaded.
 */
using System;
using Sydenor.Backend.Http;
using PeldaRia.UI;
using PeldaRia.Utils;

namespace Sydenor.UI.Common
{
    public class UICachedRawImageView : UIRawImageView
    {
        public Action Loaded;

        private string url;
        /// <summary>
        /// Assigning the current URL is ignored. Assigning null or empty clears IsLoaded but leaves
        /// the current texture shown.
        /// </summary>
        public string Url
        {
            get => url;
            set
            {
                if (url == value)
                {
                    return;
                }
                
                url = value;
                ReloadUrl();
            }
        }

        public bool IsLoaded { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();
            IsLoaded = false;
            // Paired with the removal in OnDestroy, so this instance stops receiving the shared
            // static event once destroyed.
            MediaCache.ItemRefreshed += MediaCache_ItemRefreshed;
        }

        protected override void OnDestroy()
        {
            MediaCache.ItemRefreshed -= MediaCache_ItemRefreshed;
            base.OnDestroy();
        }
        
        private void LoadUrlData(byte[] data)
        {
            // destroy old downloaded texture
            if (Texture != null && Texture.GetInstanceID() < 0)
            {
                Destroy(Texture);
                Texture = null;
            }

            var texture = UIUtils.CreateTexture(data);
            // Undecodable data leaves no downloaded texture shown and IsLoaded false.
            if (texture == null)
                return;

            Texture = texture;
            IsLoaded = true;
            // Fires again after each refreshed decode, not only the first.
            Loaded?.Invoke();
        }

        private void ReloadUrl()
        {
            IsLoaded = false;
            if (string.IsNullOrEmpty(url))
                return;

            var data = MediaCache.Get(Url);
            LoadUrlData(data);
        }
        
        private void MediaCache_ItemRefreshed(object sender, MediaCacheEventArgs e)
        {
            if (e.Url != Url)
                return;

            LoadUrlData(e.Data);
        }
    }
}
