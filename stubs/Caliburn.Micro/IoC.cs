// Stand-in for Caliburn.Micro's IoC (static access to the application's container).
using System;

namespace Caliburn.Micro
{
    /// <summary>
    /// Static access to the services of the application's container. The bootstrapper sets
    /// <see cref="GetInstance"/> to its container's lookup when it configures the container.
    /// </summary>
    public static class IoC
    {
        /// <summary>
        /// Looks up a service by type and key; null when it is not registered.
        /// </summary>
        public static Func<Type, string, object> GetInstance = (service, key) =>
            throw new InvalidOperationException("IoC is not initialized.");

        public static T Get<T>(string key = null)
        {
            return (T)GetInstance(typeof(T), key);
        }
    }
}
