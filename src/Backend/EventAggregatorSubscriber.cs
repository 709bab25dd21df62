/*
 * Base class for objects that receive Caliburn.Micro aggregator messages. The constructor
 * subscribes only when the concrete type implements IHandle, and explicit disposal unsubscribes.
 * Dispose runs both virtual hooks once, while the finalizer runs only the unmanaged hook and
 * leaves the subscription in place.
 */
using Caliburn.Micro;
using UnityEngine;

namespace Sydenor.Backend
{
    public abstract class EventAggregatorSubscriber : System.IDisposable
    {
        public bool Disposed { get; private set; }
        protected IEventAggregator messenger;

        internal bool SubscribedToMessenger => (this is IHandle) && !Disposed;

        protected EventAggregatorSubscriber(IEventAggregator messenger = null, bool subscribeBeginOnUIThread = true)
        {
            // A null argument falls back to the aggregator from the global IoC, so subclasses may
            // omit it.
            this.messenger = messenger ?? IoC.Get<IEventAggregator>();

            if (this is IHandle)
            {
                SubscribeEvents(subscribeBeginOnUIThread);
            }
        }

        ~EventAggregatorSubscriber()
        {
            Dispose(false);
        }
        
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Because of this flag, a repeated Dispose call or a later finalizer run does nothing.
            if (Disposed) return;

            if (disposing)
            {
                DoDisposeManaged();

                // Unsubscribing happens only on explicit disposal; clearing the field stops
                // further use of the aggregator.
                messenger?.Unsubscribe(this);
                messenger = null;
            }

            DoDisposeUnmanaged();
            Disposed = true;
        }

        /// <summary>
        /// This is invoked only on explicit call by Dispose().
        /// Use for releasing other disposable objects.
        /// </summary>
        protected virtual void DoDisposeManaged()
        {
        }

        /// <summary>
        /// This is always invoked.
        /// Use for releasing unmanaged objects.
        /// </summary>
        protected virtual void DoDisposeUnmanaged()
        {
        }
        
        private void SubscribeEvents(bool subscribeBeginOnUIThread)
        {
            if (subscribeBeginOnUIThread)
            {
                messenger.SubscribeBeginOnUIThread(this);
            }
            else
            {
                messenger.Subscribe(this);
            }
        }
    }
}
