// Stand-in for Vuplex 3D WebView's Web, StandaloneWebView and cookie manager: browser-wide
// settings and a cookie store kept in memory. No browser engine is on this host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Vuplex.WebView
{
    /// <summary>
    /// Settings that apply to every web view made afterwards.
    /// </summary>
    public static class Web
    {
        public static ICookieManager CookieManager { get; } = new MemoryCookieManager();

        /// <summary>
        /// With no browser engine there is no storage to switch.
        /// </summary>
        public static void SetStorageEnabled(bool enabled)
        {
        }

        /// <summary>
        /// true asks for a mobile user agent, false for a desktop one; no engine uses it here.
        /// </summary>
        public static void SetUserAgent(bool mobile)
        {
        }
    }

    /// <summary>
    /// Settings of the desktop browser engine.
    /// </summary>
    public static class StandaloneWebView
    {
        /// <summary>
        /// With no browser engine nothing is cached.
        /// </summary>
        public static void SetCachePath(string path)
        {
        }
    }

    /// <summary>
    /// Cookies by domain and name, kept for the app's run.
    /// </summary>
    internal sealed class MemoryCookieManager : ICookieManager
    {
        private readonly List<Cookie> cookies = new List<Cookie>();

        /// <summary>
        /// url may be a full address or a bare host.
        /// </summary>
        public Task<bool> DeleteCookies(string url, string cookieName = null)
        {
            lock (cookies)
            {
                cookies.RemoveAll(cookie => Matches(cookie, url, cookieName));
            }

            return Task.FromResult(true);
        }

        public Task<Cookie[]> GetCookies(string url, string cookieName = null)
        {
            lock (cookies)
            {
                return Task.FromResult(cookies.Where(cookie => Matches(cookie, url, cookieName)).ToArray());
            }
        }

        public Task<bool> SetCookie(Cookie cookie)
        {
            lock (cookies)
            {
                cookies.RemoveAll(c => c.Name == cookie.Name && string.Equals(c.Domain, cookie.Domain, StringComparison.OrdinalIgnoreCase));
                cookies.Add(cookie);
            }

            return Task.FromResult(true);
        }

        private static bool Matches(Cookie cookie, string url, string cookieName)
        {
            if (cookieName != null && cookie.Name != cookieName)
            {
                return false;
            }

            string host = Uri.TryCreate(url, UriKind.Absolute, out Uri uri) ? uri.Host : url;
            string domain = (cookie.Domain ?? string.Empty).TrimStart('.');
            return string.Equals(host, domain, StringComparison.OrdinalIgnoreCase)
                   || host.EndsWith("." + domain, StringComparison.OrdinalIgnoreCase);
        }
    }
}
