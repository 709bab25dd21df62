// Stand-in for Vuplex 3D WebView's IWebView: the members of a web view the app uses.
using System;
using System.Threading.Tasks;

namespace Vuplex.WebView
{
    public interface IWebView
    {
        string Url { get; }

        event EventHandler<EventArgs<string>> MessageEmitted;

        event EventHandler<ProgressChangedEventArgs> LoadProgressChanged;

        void LoadUrl(string url);

        void SetRenderingEnabled(bool enabled);

        void SetDefaultBackgroundEnabled(bool enabled);

        Task<string> ExecuteJavaScript(string javaScript);
    }
}
