/*
 * Web view contract: URL, lifecycle events, readiness and input flags, registering named
 * functions, and calling or running JavaScript asynchronously.
 */
using System;
using System.Threading.Tasks;

namespace Sydenor.UI.WebBrowser
{
    public interface IWebView
    {
        string Url { get; set; }
        event EventHandler BeforeDestroy;
        event EventHandler BrowserReady;
        event EventHandler LoadingStarted;
        bool IsReady { get; }
        bool EnableInput { get; set; }
        /// <summary>
        /// The callback receives its arguments as a string array.
        /// </summary>
        void RegisterFunction(string fncName, Action<string[]> callback);
        void SetupRendering(bool enable);
        JsFunctionCallerBuilder CallFunction(string fncName);
        Task<string> ExecuteJavaScriptAsync(string js);
    }
}
