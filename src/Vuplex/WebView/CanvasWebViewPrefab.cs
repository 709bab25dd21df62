// Stand-in for Vuplex 3D WebView's CanvasWebViewPrefab: a web view on a UI canvas. With no
// browser engine on this host, its web view keeps the address it is given but loads nothing
// and cannot run scripts.
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Vuplex.WebView
{
    /// <summary>
    /// Initialized is raised once the web view exists, at the component's first Start.
    /// </summary>
    public class CanvasWebViewPrefab : MonoBehaviour
    {
        public event EventHandler Initialized;

        public IWebView WebView { get; private set; }

        public DragMode DragMode { get; set; }

        public float ScrollingSensitivity { get; set; }

        public bool ClickingEnabled { get; set; } = true;

        public bool LogConsoleMessages { get; set; }

        public bool RemoteDebuggingEnabled { get; set; }

        public static CanvasWebViewPrefab Instantiate()
        {
            var gameObject = new GameObject("CanvasWebViewPrefab");
            return gameObject.AddComponent<CanvasWebViewPrefab>();
        }

        public void Destroy()
        {
            Destroy(gameObject);
        }

        private void Start()
        {
            WebView = new EnginelessWebView();
            Initialized?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A web view without an engine: pages never load and scripts fail.
        /// </summary>
        private sealed class EnginelessWebView : IWebView
        {
            public string Url { get; private set; }

            public event EventHandler<EventArgs<string>> MessageEmitted;

            public event EventHandler<ProgressChangedEventArgs> LoadProgressChanged;

            public void LoadUrl(string url)
            {
                Url = url;
            }

            public void SetRenderingEnabled(bool enabled)
            {
            }

            public void SetDefaultBackgroundEnabled(bool enabled)
            {
            }

            public Task<string> ExecuteJavaScript(string javaScript)
            {
                return Task.FromException<string>(new InvalidOperationException("No browser engine is available to run JavaScript."));
            }
        }
    }
}
