using System;
using System.IO;
using System.Linq;
using System.Text;

using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Logging;
using Torverex.Contracts.Providers;

using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace Torverex.Base.Logging
{
    /// <summary>
    /// Sets up two log4net repositories, "Log" and "Notify", which write to the same memory
    /// appender and the same rolling file.
    /// </summary>
    public class LogConfiguration : ILogConfiguration
    {
        #region fields

        private readonly IPlatformInformation platformInformation;
        private readonly ISympholightConfigurationInternal configuration;
        private IAppender logWindowAppender;
        private readonly ILogAccessProviderInternal logAccessProviderInternal;
        private readonly ILogAccessProvider logAccessProvider;
        private Hierarchy loggerHierarchy;
        private Hierarchy notifierHierarchy;

        #endregion

        #region constructors and destructor

        /// <summary>
        /// All four dependencies are required. The memory buffer is not attached to anything until
        /// Configure runs.
        /// </summary>
        public LogConfiguration(IPlatformInformation platformInformation, ISympholightConfigurationInternal configuration, ILogAccessProvider logAccessProvider, ILogAccessProviderInternal logAccessProviderInternal)
        {
            if (platformInformation == null) throw new ArgumentNullException(nameof(platformInformation));
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));
            if (logAccessProvider == null) throw new ArgumentNullException(nameof(logAccessProvider));
            if (logAccessProviderInternal == null) throw new ArgumentNullException(nameof(logAccessProviderInternal));

            this.platformInformation = platformInformation;
            this.configuration = configuration;
            this.logAccessProviderInternal = logAccessProviderInternal;
            this.logAccessProvider = logAccessProvider;
        }

        #endregion

        #region public

        public void Configure()
        {
            // Runs once per process: setup is skipped when the "Log" repository is already configured.
            if (LogManager.GetAllRepositories().Any(r => r.Name == "Log" && r.Configured))
                return;

            //                                    Create Loggers (design)
            //                            Root
            //                           /    \
            //             Log Window (level)    File (level)
            this.LoggerHierarchy = (Hierarchy)(LogManager.GetAllRepositories().FirstOrDefault(r => r.Name == "Log") ?? LogManager.CreateRepository("Log"));
            // These repository names must match the names that MemoryEventAppender uses with
            // LogManager.GetLogger and that LogEntry compares against to set Notify.
            this.NotifierHierarchy = (Hierarchy)(LogManager.GetAllRepositories().FirstOrDefault(r => r.Name == "Notify") ?? LogManager.CreateRepository("Notify"));
            this.LoggerHierarchy.Root.Level = log4net.Core.Level.Debug;
            // The notifier drops Debug messages, while the general logger keeps everything from
            // Debug upward.
            this.NotifierHierarchy.Root.Level = log4net.Core.Level.Info;

            // Für den Log Viewer
            this.LogWindowAppender = (MemoryEventAppender)this.LogAccessProviderInternal;
            this.LogWindowAppender.Name = "Log Window";
            this.LoggerHierarchy.Root.AddAppender(LogWindowAppender);
            // Both roots share one appender instance, so the viewer shows general messages and
            // notifications in a single buffer, in arrival order.
            this.NotifierHierarchy.Root.AddAppender(LogWindowAppender);

            var patternLayout = new PatternLayout
            {
                ConversionPattern = "%d{yyyy'-'MM'-'dd HH':'mm':'ss.ffff} - %5thread - [%-5p] %m%n"
            };
            // log4net layouts must be activated before use, and this must happen before the layout
            // is assigned to the appender.
            patternLayout.ActivateOptions();


            // MaxSizeRollBackups of -1 keeps an unlimited number of backups. Composite mode rolls
            // the file both when the date changes and once it reaches 30 MiB (31,457,280 bytes).
            // The file name embeds DateTime.Now in a file-name-safe form.
            var rollingFileAppender = new MaxSizeRollingFileAppender(this.platformInformation.LogDirectory, this.configuration)
            {
                AppendToFile = false,
                LockingModel = new FileAppender.MinimalLock(),
                File = Path.Combine(this.platformInformation.LogDirectory, $"log-{DateTime.Now:yyyy-MM-dd HH-mm-ss}.txt"),
                Layout = patternLayout,
                MaxSizeRollBackups = -1,
                CountDirection = 1, // increasing number for each new log2 file
                MaxFileSize = 30 * 1024*1024, // in bytes
                PreserveLogFileNameExtension = true,
                DatePattern = ".yyyy-MM-dd'.txt'",
                RollingStyle = RollingFileAppender.RollingMode.Composite,
                StaticLogFileName = true,
                Encoding = Encoding.UTF8
            };
            // Opens the file and applies the roll settings. Setting properties after this call
            // would have no effect.
            rollingFileAppender.ActivateOptions();
            this.LoggerHierarchy.Root.AddAppender(rollingFileAppender);
            this.NotifierHierarchy.Root.AddAppender(rollingFileAppender);

            // Until a hierarchy is marked configured, log4net treats it as unconfigured.
            this.LoggerHierarchy.Configured = true; // activates configuration
            this.NotifierHierarchy.Configured = true; // activates configuration

            // Repositories that the code names but nothing creates (e.g. under hidden names) are
            // created on first use and write to the appenders of "Log".
            LoggerManager.RepositorySelector = new ApplicationRepositorySelector(LoggerManager.RepositorySelector, this.LoggerHierarchy);
        }

        #endregion

        #region properties

        public IAppender LogWindowAppender
        {
            get => this.logWindowAppender;
            private set => this.logWindowAppender = value;
        }

        public ILogAccessProviderInternal LogAccessProviderInternal => this.logAccessProviderInternal;

        public ILogAccessProvider LogAccessProvider => this.logAccessProvider;

        public Hierarchy LoggerHierarchy
        {
            get => this.loggerHierarchy;
            private set => this.loggerHierarchy = value;
        }

        public Hierarchy NotifierHierarchy
        {
            get => this.notifierHierarchy;
            private set => this.notifierHierarchy = value;
        }

        #endregion
    }
}
