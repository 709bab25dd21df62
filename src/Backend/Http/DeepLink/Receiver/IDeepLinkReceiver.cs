/*
 * Holds the last received deep link as a string and raises an event for each new one.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Receiver
{
    public interface IDeepLinkReceiver
    {
        string LastReceivedDeepLink { get; }
        
        event Action<string> DeepLinkReceived;
    }
}
