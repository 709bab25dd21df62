using System;
using Sydenor.Backend.Http.DeepLink.Messages;
using Sydenor.Backend.Platform.Windows;

namespace Sydenor.Backend.Http.DeepLink.Receiver
{
    /// <summary>
    /// <see cref="Sydenor.Backend.Http.DeepLink.Receiver.BaseDeepLinkReceiver"/> implementation that is able to receive deep link and post it as a <see cref="BaseDeepLinkReceiver.DeepLinkReceived"/> event <br/>
    /// It listens non-Unity related events via <see cref="WindowsAppSingleton"/>  
    /// </summary>
    public class WindowsDeepLinkReceiver : BaseDeepLinkReceiver, IDisposable
    {
        public WindowsDeepLinkReceiver()
        {
            // Links passed at process start arrive as command-line arguments. Anything that does
            // not parse as an absolute URI, such as the executable path, is skipped.
            var commandLineArg = Environment.GetCommandLineArgs();
            foreach (var argument in commandLineArg)
            {
                if (!Uri.TryCreate(argument, UriKind.Absolute, out var createdUri))
                {
                    continue;
                }

                // The scheme must match exactly; links with other schemes are ignored.
                if (createdUri.Scheme == BaseSydenorDeepLinkMessage.SydenorUriScheme)
                    OnDeepLinkReceived(createdUri.ToString());
            }

            // Links sent to the already running instance arrive through this event.
            WindowsAppSingleton.DeepLinkArgsReceived += OnDeepLinkReceived;
        }

        /// <summary>
        /// Unsubscribes from the static event so that the static event no longer holds a reference
        /// to a disposed receiver.
        /// </summary>
        public void Dispose()
        {
            WindowsAppSingleton.DeepLinkArgsReceived -= OnDeepLinkReceived;           
        }
    }
}
