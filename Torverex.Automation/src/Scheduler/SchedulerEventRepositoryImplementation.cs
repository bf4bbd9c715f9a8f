/*
 * Keeps the scheduler events, building each one with the shared Quartz scheduler, the actions
 * repository and a logger factory. When an event is deleted, it is disposed so that its Quartz job
 * goes away too. The constructor subscribes to scheduler option changes and keeps the latest
 * options in a field; Dispose ends that subscription.
 */
using Torverex.Automation.Actions;
using Torverex.DistributedData;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Model.Automation.Scheduler;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Torverex.Automation.Scheduler
{
    [SingletonService(typeof(SchedulerEventRepositoryImplementation), typeof(DistributedRepository))]
    public sealed class SchedulerEventRepositoryImplementation
        : SchedulerEventRepository<SchedulerEventImplementation>, IDisposable
    {
        private readonly ActionsRepositoryImplementation _actionsRepository;
        private readonly ILoggerFactory               _loggerFactory;
        /// <summary>
        /// Declared here, but nothing in this class locks on it.
        /// </summary>
        private readonly object                       _lockObject = new();
        /// <summary>
        /// Token returned by OnChange; disposing it stops further ReloadOptions calls from the
        /// options monitor.
        /// </summary>
        private readonly IDisposable?                 _optionsReloadToken;
        private readonly QuartzScheduler              _scheduler;

        private SchedulerOptions _options;

        public SchedulerEventRepositoryImplementation(InstanceRepositoryPool           instanceRepositoryPool,
                                                      IEnumerable<FunctionRepository> functionRepositories,
                                                      IOptionsMonitor<SchedulerOptions> options,
                                                      ILoggerFactory                 loggerFactory,
                                                      ActionsRepositoryImplementation actionsRepository,
                                                      QuartzScheduler                  scheduler)
            : base(instanceRepositoryPool, functionRepositories)
        {
            // The reload callback replaces _options, which is read without a lock.
            _optionsReloadToken = options.OnChange(ReloadOptions);
            // This is read after subscribing, so a change that lands between the two lines is
            // still reflected in CurrentValue.
            _options            = options.CurrentValue;
            _loggerFactory      = loggerFactory;
            _actionsRepository  = actionsRepository;
            _scheduler          = scheduler;
        }

        public void Dispose()
        {
            _optionsReloadToken.Dispose();
        }

        protected override SchedulerEventImplementation Construct(string type, string identifier)
        {
            // Every event shares the one QuartzScheduler and the actions repository passed in
            // here.
            return new SchedulerEventImplementation(this, type, identifier, _loggerFactory, _actionsRepository, _scheduler);
        }

        /// <summary>
        /// A deleted event takes its Quartz job with it (the event's Dispose deletes the job).
        /// </summary>
        protected override void OnObjectDeleted(SchedulerEventImplementation oldObject)
        {
            // The event's Dispose deletes its job through the shared scheduler without awaiting,
            // so the removal may still be pending when this returns.
            oldObject.Dispose();
        }

        /// <summary>
        /// The options monitor calls this on each change. The assignment swaps a single reference,
        /// so a reader sees either the old options object or the new one, never a mix.
        /// </summary>
        private void ReloadOptions(SchedulerOptions options)
        {
            _options = options;
        }
    }
}
