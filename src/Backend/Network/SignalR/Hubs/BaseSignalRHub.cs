/*
 * Abstract base for hubs that share an ISignalRProvider and subscribe through the event-aggregator
 * base class; each subclass supplies its own connect and disconnect, each reporting success as a
 * bool.
 */
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Network.SignalR.SignalRProvider;
using Sydenor.UI;

namespace Sydenor.Backend.Network.SignalR.Hubs
{
    public abstract class BaseSignalRHub : EventAggregatorSubscriber
    {
        protected ISignalRProvider SignalRHubProvider { get; }

        protected BaseSignalRHub(ISignalRProvider signalRHubService, IEventAggregator messenger) : base(messenger, true)
        {
            SignalRHubProvider = signalRHubService;
        }

        public abstract Task<bool> ConnectAsync();

        public abstract Task<bool> DisconnectAsync();
    }
}
