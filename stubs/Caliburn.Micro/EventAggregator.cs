// Stand-in for Caliburn.Micro's IEventAggregator / EventAggregator (publish-subscribe messaging between objects).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Caliburn.Micro
{
    /// <summary>
    /// Delivers published messages to subscribed handlers.
    /// </summary>
    public interface IEventAggregator
    {
        /// <summary>
        /// Subscribes the object's IHandle&lt;T&gt; handlers; they run on the thread the message is delivered on.
        /// </summary>
        void Subscribe(object subscriber);

        /// <summary>
        /// Subscribes the object's IHandle&lt;T&gt; handlers; they run on the UI thread: at once for a
        /// message published with PublishOnCurrentThread on the UI thread, and queued to it for any
        /// other delivery.
        /// </summary>
        void SubscribeBeginOnUIThread(object subscriber);

        void Unsubscribe(object subscriber);

        /// <summary>
        /// Handlers run at once on the calling thread, but those of a SubscribeBeginOnUIThread
        /// subscriber are queued to the UI thread when the calling thread is another.
        /// </summary>
        void PublishOnCurrentThread(object message);

        /// <summary>
        /// Handlers run on the UI thread; the call returns when they have run.
        /// </summary>
        void PublishOnUIThread(object message);

        /// <summary>
        /// Handlers are queued to the UI thread; the call returns at once.
        /// </summary>
        void BeginPublishOnUIThread(object message);

        /// <summary>
        /// Handlers run on a thread-pool thread; the call returns at once.
        /// </summary>
        void PublishOnBackgroundThread(object message);
    }

    /// <summary>
    /// Keeps subscribers weakly, so a subscriber that is no longer referenced elsewhere drops out.
    /// A subscriber gets every message assignable to a T of one of its IHandle&lt;T&gt; interfaces.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly List<Handler> handlers = new List<Handler>();

        public void Subscribe(object subscriber)
        {
            Add(subscriber, false);
        }

        public void SubscribeBeginOnUIThread(object subscriber)
        {
            Add(subscriber, true);
        }

        public void Unsubscribe(object subscriber)
        {
            if (subscriber == null)
            {
                throw new ArgumentNullException(nameof(subscriber));
            }

            lock (handlers)
            {
                handlers.RemoveAll(h => h.IsDead || h.Matches(subscriber));
            }
        }

        public void PublishOnCurrentThread(object message)
        {
            Publish(message, action => action(), Execute.InUIThread);
        }

        public void PublishOnUIThread(object message)
        {
            Publish(message, Execute.OnUIThread);
        }

        public void BeginPublishOnUIThread(object message)
        {
            Publish(message, Execute.BeginOnUIThread);
        }

        public void PublishOnBackgroundThread(object message)
        {
            Publish(message, action => Task.Run(action));
        }

        /// <summary>
        /// Delivers the message to every live subscriber that handles its type, through
        /// <paramref name="marshal"/>; <paramref name="atOnceOnUIThread"/> when it is delivered at
        /// once on the UI thread.
        /// </summary>
        private void Publish(object message, Action<Action> marshal, bool atOnceOnUIThread = false)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            Handler[] toNotify;
            lock (handlers)
            {
                toNotify = handlers.ToArray();
            }

            marshal(() =>
            {
                var messageType = message.GetType();
                var dead = toNotify.Where(h => !h.Handle(messageType, message, atOnceOnUIThread)).ToList();
                if (dead.Count > 0)
                {
                    lock (handlers)
                    {
                        handlers.RemoveAll(dead.Contains);
                    }
                }
            });
        }

        private void Add(object subscriber, bool beginOnUIThread)
        {
            if (subscriber == null)
            {
                throw new ArgumentNullException(nameof(subscriber));
            }

            lock (handlers)
            {
                if (handlers.Any(h => h.Matches(subscriber)))
                {
                    return;
                }
                handlers.Add(new Handler(subscriber, beginOnUIThread));
            }
        }

        /// <summary>
        /// One subscriber, held weakly, with its Handle methods by message type.
        /// </summary>
        private class Handler
        {
            private readonly WeakReference reference;
            private readonly bool beginOnUIThread;
            private readonly Dictionary<Type, MethodInfo> supportedHandlers = new Dictionary<Type, MethodInfo>();

            public Handler(object subscriber, bool beginOnUIThread)
            {
                reference = new WeakReference(subscriber);
                this.beginOnUIThread = beginOnUIThread;

                var interfaces = subscriber.GetType().GetInterfaces()
                    .Where(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IHandle<>));
                foreach (var handleInterface in interfaces)
                {
                    var messageType = handleInterface.GetGenericArguments()[0];
                    supportedHandlers[messageType] = handleInterface.GetMethod("Handle");
                }
            }

            public bool IsDead => reference.Target == null;

            public bool Matches(object instance)
            {
                return reference.Target == instance;
            }

            /// <summary>
            /// Passes the message to each Handle method whose type it is assignable to; false when
            /// the subscriber is gone.
            /// </summary>
            public bool Handle(Type messageType, object message, bool atOnceOnUIThread)
            {
                var target = reference.Target;
                if (target == null)
                {
                    return false;
                }

                foreach (var pair in supportedHandlers)
                {
                    if (!pair.Key.IsAssignableFrom(messageType))
                    {
                        continue;
                    }

                    var method = pair.Value;
                    if (beginOnUIThread && !atOnceOnUIThread)
                    {
                        Execute.BeginOnUIThread(() => Invoke(method, target, message));
                    }
                    else
                    {
                        Invoke(method, target, message);
                    }
                }

                return true;
            }

            private static void Invoke(MethodInfo method, object target, object message)
            {
                try
                {
                    method.Invoke(target, new[] { message });
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }
    }
}
