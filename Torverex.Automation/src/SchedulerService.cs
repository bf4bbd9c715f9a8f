/*
 * Hosted service that starts the shared QuartzScheduler when the host starts and stops it when the
 * host stops, without using the cancellation tokens. It keeps the latest SchedulerOptions through
 * a change subscription, which Dispose releases. It also keeps a pause flag that Pause, Continue
 * and Dispose set.
 */
using Torverex.Automation.Scheduler;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Fundamentals.Information;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Quartz.Logging;

namespace Torverex.Automation
{
    [HostedService]
    [RequireOption("Scheduler", null)]
    public sealed class SchedulerService : IInterruptibleHostedService
    {
        private readonly IInstanceInformationProvider               _instanceInformationProvider;
        private readonly ILogger                                    _logger;
        private readonly IOptionsMonitor<SchedulerOptions>          _optionsMonitor;
        /// <summary>
        /// Holds the change subscription, so disposing it stops the monitor from calling
        /// ReloadOptions.
        /// </summary>
        private readonly IDisposable?                               _optionsReloadToken;
        private readonly QuartzScheduler                            _quartzScheduler;
        private readonly SchedulerEventRepositoryImplementation _schedulerRepository;
        /// <summary>
        /// Volatile so that a write made on one thread is seen by reads on other threads.
        /// </summary>
        private volatile bool                                       _isPaused;

        private SchedulerOptions _options;

        public SchedulerService(ILoggerFactory                          loggerFactory,
                                IInstanceInformationProvider            instanceInformationProvider,
                                IOptionsMonitor<SchedulerOptions>       options,
                                SchedulerEventRepositoryImplementation  schedulerEventRepository,
                                QuartzScheduler                         quartzScheduler)
        {
            _schedulerRepository = schedulerEventRepository;
            _logger              = loggerFactory.CreateLogger(Properties.Resources.Scheduler_Logger);
            _optionsMonitor      = options;
            _optionsReloadToken  = _optionsMonitor.OnChange(ReloadOptions);
            _options             = options.CurrentValue;

            _instanceInformationProvider = instanceInformationProvider;
            _quartzScheduler             = quartzScheduler;

            // Sends Quartz's own logging through the host's logger factory. The setting is static,
            // so it applies to the whole process.
            LogContext.SetCurrentLogProvider(loggerFactory);
        }

        public void Dispose()
        {
            // Pauses first, then ends the option updates.
            _isPaused = true;
            _optionsReloadToken?.Dispose();
        }

        public Task StartAsync(CancellationToken stoppingToken)
        {
            // Returns the start task directly. Calling it while the scheduler is already running
            // does nothing.
            return _quartzScheduler.StartScheduler();
        }

        public Task StopAsync(CancellationToken stoppingToken)
        {
            // Shutdown waits for running jobs to complete before this task finishes.
            return _quartzScheduler.StopScheduler();
        }

        public void Pause()
        {
            _isPaused = true;
        }

        public void Continue()
        {
            _isPaused = false;
        }

        private void ReloadOptions(SchedulerOptions options)
        {
            _options = options;
        }
    }
}
