/*
 * Event arguments carrying one settable Uri.
 */
using System;

namespace Sydenor.UI.WebBrowser
{
    public class LoadedUrlEventArgs : EventArgs
    {
        public Uri Url { get; set; }
    }
}
