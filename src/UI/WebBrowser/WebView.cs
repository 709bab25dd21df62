/*
 * Hosts a Vuplex canvas web view inside a UI image and lets page JavaScript call registered app
 * functions. Initialize creates the browser. When the browser reports initialization,
 * OnBrowserReady attaches load and message listeners, loads the URL stored by Init (optionally
 * after deleting its cookies), sets IsReady and raises BrowserReady. Load progress raises
 * LoadingStarted once per URL assignment, and each completed load runs the init script and
 * OnUrlLoaded.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using fastJSON;
using NLog;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.UI;
using PeldaRia.Utils;
using Vuplex.WebView;
using Sydenor.Backend.Settings;
using Caliburn.Micro;
using UnityEngine;

namespace Sydenor.UI.WebBrowser
{
    /// <summary>
    /// The wrapper to let JS interact with UI, and to render the web view image.
    /// </summary>
    public class WebView : UIRawImage, IWebView
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Keyed by function name; incoming messages are matched against these keys through their
        /// CallbackId.
        /// </summary>
        private readonly Dictionary<string, Action<string[]>> registeredFncCallbacks = new Dictionary<string, Action<string[]>>();

        private WeakEvent<EventHandler> beforeDestroy;
        private WeakEvent<EventHandler> browserReady;
        private WeakEvent<EventHandler> loadingStarted;

        private IBuildConfig buildConfig;

        private string initUrl;
        private string initScript;
        private bool clearCookies;

        /// <summary>
        /// True from a URL assignment until load progress passes 0.5, which limits LoadingStarted
        /// to one event per assignment.
        /// </summary>
        private bool urlNotLoadedYet;

        public event EventHandler BeforeDestroy
        {
            add => beforeDestroy += value;
            remove => beforeDestroy -= value;
        }

        public event EventHandler BrowserReady
        {
            add => browserReady += value;
            remove => browserReady -= value;
        }

        public event EventHandler LoadingStarted
        {
            add => loadingStarted += value;
            remove => loadingStarted -= value;
        }

        protected CanvasWebViewPrefab Browser { get; private set; }

        public string Url
        {
            get => Browser.WebView.Url;
            set
            {
                Browser.WebView.LoadUrl(value);
                urlNotLoadedYet = true;
            }
        }

        public bool IsReady { get; private set; }

        public bool EnableInput { get => Browser.ClickingEnabled; set => Browser.ClickingEnabled = value; }

        /// <summary>
        /// If you wan't to use WebView, you need to call this method & then wait on BrowserReady event  and start usage of this WebView.
        /// Otherwise do not try to call any methods on WebView before, because it'll crash the app.
        /// </summary>
        /// <param name="url">URL to be loaded</param>
        /// <param name="initJScript">This script will be executed after URL has been loaded</param>
        /// <param name="clearHostCookies">Set True if URL host cookies must be cleared after BrowserReady event</param>
        public void Init(string url, string initJScript = null, bool clearHostCookies = false)
        {
            // Only stores the values; they take effect when the browser's Initialized event leads
            // to OnBrowserReady.
            initUrl = url;
            initScript = initJScript;
            clearCookies = clearHostCookies;
        }

        public void RegisterFunction(string fncName, Action<string[]> callback)
        {
            // Dictionary.Add throws ArgumentException for a name that is already registered, so
            // each name can be registered once.
            registeredFncCallbacks.Add(fncName, callback);
        }

        public void SetupRendering(bool enable)
        {
            Browser.WebView.SetRenderingEnabled(enable);
        }

        public JsFunctionCallerBuilder CallFunction(string fncName)
        {
            return new JsFunctionCallerBuilder(fncName, this);
        }

        /// <summary>
        /// Failures are logged and rethrown, so callers can tell a failed script from one that
        /// returned nothing.
        /// </summary>
        public async Task<string> ExecuteJavaScriptAsync(string js)
        {
            try
            {
                return await Browser.WebView.ExecuteJavaScript(js);
            }
            catch (Exception e)
            {
                Log.Warn(e, "JavaScript execution failed: " + e.Message);
                throw;
            }
        }

        public static void WebBrowserSetup()
        {
            // Static, browser-wide setup: the cache goes into a BrowserStorage folder under the
            // app data directory, and web storage is enabled.
            StandaloneWebView.SetCachePath(Path.Combine(AppConfig.DataDir, "BrowserStorage"));
            Web.SetStorageEnabled(true);
            Web.SetUserAgent(false);
        }

        private void OnInitialized(object sender, EventArgs e)
        {
            // Unsubscribing first makes the ready sequence run once per browser instance.
            Browser.Initialized -= OnInitialized;
            OnBrowserReady();
        }

        protected virtual void OnUrlLoaded(Uri loadedUrl)
        {
        }

        protected virtual void OnBrowserReady()
        {
            Browser.WebView.SetDefaultBackgroundEnabled(false);
            InitBrowserListeners();

            if (!string.IsNullOrEmpty(initUrl))
            {
                if (clearCookies)
                {
                    // The URL is loaded only once the deletion has finished.
                    LoadUrlAfterClearingCookies(initUrl);
                }
                else
                {
                    // Assigning Url starts the load and arms the LoadingStarted flag.
                    Url = initUrl;
                }
            }

            // Set only after listeners are attached and the first URL is requested or queued, so
            // BrowserReady handlers can call into the view.
            IsReady = true;
            ExceptionUtils.SafeInvoke(browserReady, new object[] { this, EventArgs.Empty }, Log);
        }

        protected override void Initialize()
        {
            IsReady = false;
            base.Initialize();

            buildConfig = IoC.Get<IBuildConfig>();
            Browser = CanvasWebViewPrefab.Instantiate();
            Browser.Initialized += OnInitialized;
            Browser.DragMode = DragMode.DragWithinPage;
            // Scrolling sensitivity is 60 on Windows builds and 30 elsewhere.
            Browser.ScrollingSensitivity = buildConfig.IsWin ? 60f : 30;

            var browserTransform = Browser.transform;
            browserTransform.parent = transform;

            // Console logging and remote debugging are enabled only in debug builds.
            if (buildConfig.IsDebug)
            {
                Browser.LogConsoleMessages = true;
                Browser.RemoteDebuggingEnabled = true;
            }

            var rect = browserTransform as RectTransform;
            if (rect != null)
            {
                // Zero position and offsets with unit scale line the browser's rect up with this
                // element's.
                rect.anchoredPosition3D = Vector3.zero;
                rect.offsetMin = Vector2.zero;
                rect.offsetMax = Vector2.zero;
                rect.localScale = Vector3.one;
            }
        }

        protected override void OnDestroy()
        {
            // BeforeDestroy is raised first, while the browser and the registered callbacks still
            // exist.
            ExceptionUtils.SafeInvoke(beforeDestroy, new object[] { this, EventArgs.Empty }, log);
            registeredFncCallbacks.Clear();
            Browser.Initialized -= OnInitialized;
            Browser.WebView.MessageEmitted -= WebViewOnMessageEmitted;
            Browser.WebView.LoadProgressChanged -= WebViewOnLoadProgressChanged;
            Browser.Destroy();
            base.OnDestroy();
        }

        private void InitBrowserListeners()
        {
            // Removing each handler before adding it keeps it attached once, even if this method
            // runs again.
            Browser.WebView.LoadProgressChanged -= WebViewOnLoadProgressChanged;
            Browser.WebView.LoadProgressChanged += WebViewOnLoadProgressChanged;

            Browser.WebView.MessageEmitted -= WebViewOnMessageEmitted;
            Browser.WebView.MessageEmitted += WebViewOnMessageEmitted;
        }

        private void WebViewOnMessageEmitted(object sender, EventArgs<string> e)
        {
            if (e == null || string.IsNullOrEmpty(e.Value))
            {
                return;
            }

            // The message is parsed as JSON carrying CallbackId and CalledParams; ids with no
            // registered function are ignored.
            FunctionRegisteredCallbackData data = JSON.ToObject<FunctionRegisteredCallbackData>(e.Value);
            if (!registeredFncCallbacks.ContainsKey(data.CallbackId))
            {
                return;
            }

            try
            {
                // An exception from a callback is logged and not rethrown, so it does not
                // propagate out of the message handler.
                registeredFncCallbacks[data.CallbackId](data.CalledParams);
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Registered fnc callback failed: " + ex.Message);
            }
        }

        private void WebViewOnLoadProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Example: after Url is set, the first event above 0.5, say 0.6, clears the flag and
            // raises LoadingStarted; later events up to 1 do not raise it again.
            if (e.Progress > 0.5 && urlNotLoadedYet)
            {
                urlNotLoadedYet = false;
                ExceptionUtils.SafeInvoke(loadingStarted, new object[] { this, EventArgs.Empty }, Log);
            }

            // Only a complete load, with progress of at least 1, runs the init script and the
            // loaded hook.
            if (e.Progress < 1)
            {
                return;
            }

            ExecuteInitScript();
            OnBrowserLoaded(Browser.WebView.Url);
        }

        private void OnBrowserLoaded(string url)
        {
            // A URL that cannot be parsed skips OnUrlLoaded.
            if (Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out var loadedUrl))
            {
                OnUrlLoaded(loadedUrl);
            }
        }

        /// <summary>
        /// Deletes cookies by bare host and by full URL, covering both forms the cookie store may
        /// hold, then loads the URL.
        /// </summary>
        private async void LoadUrlAfterClearingCookies(string url)
        {
            // A relative URL makes the Uri constructor throw; that error is logged like a failed
            // deletion.
            try
            {
                var u = new Uri(url);
                await Web.CookieManager.DeleteCookies(u.Host, null);
                await Web.CookieManager.DeleteCookies(url, null);
            }
            catch (Exception e)
            {
                Log.Warn(e, "Clearing host cookies failed: " + e.Message);
            }

            // The URL is loaded even when parsing or deletion failed, since errors above are only
            // logged.
            Url = url;
        }

        private void ExecuteInitScript()
        {
            if (!string.IsNullOrEmpty(initScript))
            {
                // Runs after every completed load, not only the first.
                Browser.WebView.ExecuteJavaScript(initScript);
            }
        }
    }
}
