using Torverex.Contracts.Internal.Logging;
using Torverex.Contracts.Providers;
using log4net.Appender;
using log4net.Repository.Hierarchy;

namespace Torverex.Contracts.Internal
{
    /// <summary>
    /// This interface exposes methods and properties to configure and access a log4net logger instance inside the application.
    /// </summary>
    public interface ILogConfiguration
    {
        /// <summary>
        /// Configures the log4net logger inside the application.
        /// </summary>
        void Configure();

        /// <summary>
        /// Gets the log engine's log4net logger hierarchy instance.
        /// </summary>
        Hierarchy LoggerHierarchy { get; }

        /// <summary>
        /// Gets the dedicated log4net logger hierarchy for notifications.
        /// </summary>
        Hierarchy NotifierHierarchy { get; }

        /// <summary>
        /// Gets the log window's appender instance (as a log appender is required in the html5 UI).
        /// </summary>
        IAppender LogWindowAppender { get; }

        /// <summary>
        /// Gets the log access provider.
        /// </summary>
        ILogAccessProvider LogAccessProvider { get; }

        /// <summary>
        /// Gets the internal log access provider.
        /// </summary>
        ILogAccessProviderInternal LogAccessProviderInternal { get; }
    }
}
