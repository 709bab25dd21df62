// Stand-in for Caliburn.Micro's PlatformProvider (the platform's UI-thread dispatch).
using System;

namespace Caliburn.Micro
{
    /// <summary>
    /// The platform's way of reaching the UI thread.
    /// </summary>
    public interface IPlatformProvider
    {
        /// <summary>
        /// Queues the action to the UI thread without waiting.
        /// </summary>
        void BeginOnUIThread(Action action);
    }

    /// <summary>
    /// Holds the current platform provider: by default one that dispatches through Execute.
    /// </summary>
    public static class PlatformProvider
    {
        public static IPlatformProvider Current { get; set; } = new DefaultPlatformProvider();

        private class DefaultPlatformProvider : IPlatformProvider
        {
            public void BeginOnUIThread(Action action)
            {
                Execute.BeginOnUIThread(action);
            }
        }
    }
}
