using Autofac;
using Torverex.Contracts.Internal.Logging;
using Torverex.Contracts.Internal.Threading;
using Torverex.Contracts.Providers;

namespace Torverex.Base.Logging
{
    /// <summary>
    /// Autofac module for the log window: one <see cref="MemoryEventAppender"/> serves as the log
    /// access API and, through <see cref="LogConfiguration"/>, as the appender that fills it.
    /// </summary>
    internal sealed class LogAccessModule : Module
    {
        /// <summary>
        /// Log entries the log window keeps; older ones are dropped first.
        /// </summary>
        private const int MaxLogEntries = 1000;

        /// <summary>
        /// Registers <see cref="MemoryEventAppender"/> for the public and the internal log access
        /// interface.
        /// </summary>
        /// <param name="builder">The <see cref="ContainerBuilder"/> to update.</param>
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.Register(c => new MemoryEventAppender(MaxLogEntries, c.Resolve<ISynchronizationTarget>()))
                .As<ILogAccessProvider>()
                .As<ILogAccessProviderInternal>()
                .SingleInstance();
        }
    }
}
