/*
 * Shows an image fetched through MediaCache by URL. It decodes the cached bytes when Url changes
 * and decodes again whenever the cache raises ItemRefreshed for the same URL. Each successful
 * decode sets IsLoaded and raises Loaded.
 */
using System;
using Sydenor.Backend.Http;
using PeldaRia.UI;
using PeldaRia.Utils;

namespace Sydenor.UI.Common
{
    public class UICachedImageView : UIImageView
    {
        public Action Loaded;

        private string url;
        /// <summary>
        /// Setting the same URL again does nothing, so no reload happens. Setting null or empty
        /// clears IsLoaded but keeps the current sprite.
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
            // The static event is unsubscribed in OnDestroy, so destroyed views get no refresh
            // callbacks.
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
            if (Sprite != null && Sprite.texture != null &&
                Sprite.texture.GetInstanceID() < 0)
            {
                Destroy(Sprite.texture);
                Sprite = null;
            }

            var sprite = UIUtils.CreateSprite(data);
            // Undecodable data leaves no downloaded sprite shown and IsLoaded false; a sprite
            // whose texture was not downloaded is kept.
            if (sprite == null)
                return;

            Sprite = sprite;
            IsLoaded = true;
            // Raised on every successful decode, including later cache refreshes.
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
            // Refreshes for other URLs are ignored.
            if (e.Url != Url)
                return;

            LoadUrlData(e.Data);
        }
    }
}
