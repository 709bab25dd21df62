using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace PeldaRia.Utils
{
    /// <summary>
    /// An event whose listeners are held weakly: a listener's object can be collected while it is
    /// still subscribed, and is then skipped and dropped. Listeners of static methods and of
    /// closures are held as they are. Used through += and -= on a field that may still be null.
    /// </summary>
    public class WeakEvent<T> where T : Delegate
    {
        private readonly List<Entry> entries = new List<Entry>();

        public static WeakEvent<T> operator +(WeakEvent<T> weakEvent, T handler)
        {
            var result = weakEvent ?? new WeakEvent<T>();
            if (handler != null)
            {
                lock (result.entries)
                {
                    foreach (var single in handler.GetInvocationList())
                    {
                        result.entries.Add(new Entry(single));
                    }
                }
            }

            return result;
        }

        public static WeakEvent<T> operator -(WeakEvent<T> weakEvent, T handler)
        {
            if (weakEvent == null || handler == null)
            {
                return weakEvent;
            }

            lock (weakEvent.entries)
            {
                foreach (var single in handler.GetInvocationList())
                {
                    // The last matching subscription goes, as with ordinary events.
                    for (int i = weakEvent.entries.Count - 1; i >= 0; i--)
                    {
                        if (weakEvent.entries[i].Matches(single))
                        {
                            weakEvent.entries.RemoveAt(i);
                            break;
                        }
                    }
                }
            }

            return weakEvent;
        }

        /// <summary>
        /// Calls each live listener with the arguments, in subscription order; an exception from a
        /// listener stops the call and reaches the caller as the listener threw it.
        /// </summary>
        public void Call(params object[] args)
        {
            foreach (var handler in GetHandlers())
            {
                try
                {
                    handler.DynamicInvoke(args);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        public void RemoveAllHandlers()
        {
            lock (entries)
            {
                entries.Clear();
            }
        }

        /// <summary>
        /// The listeners whose objects are still alive, in subscription order, as delegates;
        /// entries of collected objects are dropped.
        /// </summary>
        public List<Delegate> GetHandlers()
        {
            var result = new List<Delegate>();
            lock (entries)
            {
                for (int i = 0; i < entries.Count; i++)
                {
                    var d = entries[i].CreateDelegate();
                    if (d == null)
                    {
                        entries.RemoveAt(i);
                        i--;
                        continue;
                    }

                    result.Add(d);
                }
            }

            return result;
        }

        private sealed class Entry
        {
            private readonly MethodInfo method;
            private readonly WeakReference target;
            private readonly Delegate strong;

            public Entry(Delegate handler)
            {
                method = handler.Method;
                // A closure object is referenced by nothing but the delegate, so it is held strongly.
                if (handler.Target == null || handler.Target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false))
                {
                    strong = handler;
                }
                else
                {
                    target = new WeakReference(handler.Target);
                }
            }

            public bool Matches(Delegate handler)
            {
                if (strong != null)
                {
                    return strong.Equals(handler);
                }

                return method.Equals(handler.Method) && ReferenceEquals(target.Target, handler.Target);
            }

            public Delegate CreateDelegate()
            {
                if (strong != null)
                {
                    return strong;
                }

                var obj = target.Target;
                return obj == null ? null : Delegate.CreateDelegate(typeof(T), obj, method);
            }
        }
    }
}
