using System;

namespace Torverex.Devices.Contracts.Internal.Ioc
{
    /// <summary>
    /// Service locator for the static type descriptors of the device parts (bus interface types),
    /// which are created before constructor injection can reach them. The host sets
    /// <see cref="Resolver"/> once its container is built.
    /// </summary>
    public static class IocContainer
    {
        /// <summary>
        /// Gets or sets the function that resolves a service type from the host's container.
        /// </summary>
        public static Func<Type, object> Resolver { get; set; }

        /// <summary>
        /// Resolves a service from the host's container.
        /// </summary>
        /// <exception cref="InvalidOperationException">No resolver has been set.</exception>
        public static T Resolve<T>()
        {
            Func<Type, object> resolver = Resolver;
            if (resolver == null)
            {
                throw new InvalidOperationException("IocContainer.Resolver has not been set.");
            }

            return (T)resolver(typeof(T));
        }
    }
}
