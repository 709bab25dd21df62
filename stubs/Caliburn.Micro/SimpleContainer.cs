// Stand-in for Caliburn.Micro's SimpleContainer (a small dependency-injection container).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Caliburn.Micro
{
    /// <summary>
    /// Maps a service type to a handler that produces its instance. A later registration of the
    /// same service replaces the earlier one. Unregistered services resolve to null.
    /// Classes are built through their constructor with the most parameters, each parameter
    /// resolved from the container (a parameter left unresolved takes its default value if it
    /// has one).
    /// </summary>
    public class SimpleContainer
    {
        private readonly Dictionary<(Type, string), Func<SimpleContainer, object>> entries =
            new Dictionary<(Type, string), Func<SimpleContainer, object>>();

        /// <summary>
        /// Registers an existing instance, returned for every request.
        /// </summary>
        public SimpleContainer Instance<TService>(TService instance)
        {
            Register(typeof(TService), null, container => instance);
            return this;
        }

        /// <summary>
        /// Registers a class built once, on first request.
        /// </summary>
        public SimpleContainer Singleton<TImplementation>()
        {
            return Singleton<TImplementation, TImplementation>();
        }

        /// <summary>
        /// Registers <typeparamref name="TImplementation"/> as the service, built once on first request.
        /// </summary>
        public SimpleContainer Singleton<TService, TImplementation>() where TImplementation : TService
        {
            object singleton = null;
            var gate = new object();
            Register(typeof(TService), null, container =>
            {
                lock (gate)
                {
                    return singleton ??= container.BuildInstance(typeof(TImplementation));
                }
            });
            return this;
        }

        /// <summary>
        /// Registers <typeparamref name="TImplementation"/> as the service, built anew for every request.
        /// </summary>
        public SimpleContainer PerRequest<TService, TImplementation>() where TImplementation : TService
        {
            Register(typeof(TService), null, container => container.BuildInstance(typeof(TImplementation)));
            return this;
        }

        /// <summary>
        /// Registers a function called on every request for the service.
        /// </summary>
        public SimpleContainer Handler<TService>(Func<SimpleContainer, object> handler)
        {
            Register(typeof(TService), null, handler);
            return this;
        }

        public TService GetInstance<TService>(string key = null)
        {
            return (TService)GetInstance(typeof(TService), key);
        }

        /// <summary>
        /// The registered instance of the service, or null when it is not registered.
        /// </summary>
        public object GetInstance(Type service, string key)
        {
            Func<SimpleContainer, object> handler;
            lock (entries)
            {
                entries.TryGetValue((service, key), out handler);
            }
            return handler?.Invoke(this);
        }

        private void Register(Type service, string key, Func<SimpleContainer, object> handler)
        {
            lock (entries)
            {
                entries[(service, key)] = handler;
            }
        }

        private object BuildInstance(Type type)
        {
            var constructor = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault();
            if (constructor == null)
            {
                return Activator.CreateInstance(type);
            }

            var args = constructor.GetParameters()
                .Select(p => GetInstance(p.ParameterType, null) ?? (p.HasDefaultValue ? p.DefaultValue : null))
                .ToArray();
            return constructor.Invoke(args);
        }
    }
}
