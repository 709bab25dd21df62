// Stand-in for Vuplex 3D WebView's ProgressChangedEventArgs: how far a page load has got.
using System;

namespace Vuplex.WebView
{
    public class ProgressChangedEventArgs : EventArgs
    {
        public ProgressChangedEventArgs(float progress)
        {
            Progress = progress;
        }

        /// <summary>
        /// From 0 to 1, where 1 is loaded.
        /// </summary>
        public float Progress { get; }
    }
}
