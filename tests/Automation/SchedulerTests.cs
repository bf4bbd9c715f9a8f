using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Quartz;
using Quartz.Impl.Triggers;
using Torverex.Automation;
using Torverex.Automation.Actions;
using Torverex.Automation.DaliGroups;
using Torverex.Automation.Scheduler;
using Torverex.DistributedData;
using Torverex.DistributedData.NetCore;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Model.Automation.Actions;
using Torverex.Model.Automation.Scheduler;
using Xunit;

namespace Torverex.Tests.Automation
{
    /// <summary>
    /// Records what the pool sends to the DataHub clients (a remote invocation reaches them this way).
    /// </summary>
    public class RecordingHubClient : DispatchProxy
    {
        public static readonly ConcurrentQueue<(string Method, object[] Args)> Calls = new();

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            Calls.Enqueue((targetMethod.Name, args));
            return Task.CompletedTask;
        }
    }

    public sealed class RecordingHubContext : IHubContext<DataHub, IDataHubClient>, IHubClients<IDataHubClient>
    {
        private readonly IDataHubClient _client = DispatchProxy.Create<IDataHubClient, RecordingHubClient>();

        public IHubClients<IDataHubClient> Clients => this;
        public IGroupManager Groups => null;
        public IDataHubClient All => _client;
        public IDataHubClient AllExcept(IReadOnlyList<string> excludedConnectionIds) => _client;
        public IDataHubClient Client(string connectionId) => _client;
        IDataHubClient IHubClients<IDataHubClient>.Clients(IReadOnlyList<string> connectionIds) => _client;
        public IDataHubClient Group(string groupName) => _client;
        public IDataHubClient GroupExcept(string groupName, IReadOnlyList<string> excludedConnectionIds) => _client;
        IDataHubClient IHubClients<IDataHubClient>.Groups(IReadOnlyList<string> groupNames) => _client;
        public IDataHubClient User(string userId) => _client;
        public IDataHubClient Users(IReadOnlyList<string> userIds) => _client;
    }

    public sealed class AutomationHost : IAsyncDisposable
    {
        private AutomationHost(ServiceProvider provider)
        {
            Provider = provider;
        }

        public ServiceProvider Provider { get; }
        public QuartzScheduler Quartz => Provider.GetRequiredService<QuartzScheduler>();
        public SchedulerEventRepositoryImplementation Events => Provider.GetRequiredService<SchedulerEventRepositoryImplementation>();
        public ActionsRepositoryImplementation Actions => Provider.GetRequiredService<ActionsRepositoryImplementation>();

        /// <summary>
        /// The services as the automation service collects them (with the "Scheduler" section set), its repositories resolved and its hosted
        /// services started.
        /// </summary>
        public static async Task<AutomationHost> StartAsync()
        {
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["Scheduler:IsEnabled"] = "true" }).Build();
            var services = new ServiceCollection();
            services.AddLogging();
            services.AddSingleton<IConfiguration>(configuration);
            services.AddSingleton<IHubContext<DataHub, IDataHubClient>, RecordingHubContext>();
            ServiceConfigurator.CollectAndAddAll(configuration, services, new[]
            {
                typeof(InstanceRepositoryPool).Assembly, typeof(DataHub).Assembly, typeof(ServiceConfigurator).Assembly, typeof(QuartzScheduler).Assembly,
            });
            var host = new AutomationHost(services.BuildServiceProvider());
            _ = host.Provider.GetServices<DistributedRepository>().ToList();

            foreach (var hostedService in host.Provider.GetServices<IHostedService>())
                await hostedService.StartAsync(CancellationToken.None);

            return host;
        }

        public async ValueTask DisposeAsync()
        {
            foreach (var hostedService in Provider.GetServices<IHostedService>())
                await hostedService.StopAsync(CancellationToken.None);

            await Provider.DisposeAsync();
        }
    }

    /// <summary>
    /// One automation test moves the process's time zone, so the automation tests run apart from the others.
    /// </summary>
    [CollectionDefinition("Automation", DisableParallelization = true)]
    public sealed class AutomationCollection
    {
    }

    /// <summary>
    /// Quartz's default scheduler is one per process, so the automation tests run one after another.
    /// </summary>
    [Collection("Automation")]
    public class SchedulerTests
    {
        private static SchedulerEventImplementation NewEvent(AutomationHost host, Period period, Action<SchedulerEvent> setup)
        {
            var schedulerEvent = (SchedulerEventImplementation)host.Events.CreateEventInstance("test", "test event", period);
            schedulerEvent.BeginDateTime = DateTime.Now.AddHours(1);
            schedulerEvent.EndDateTime   = null;
            setup(schedulerEvent);
            schedulerEvent.Commit();
            return schedulerEvent;
        }

        /// <summary>
        /// Puts the action into the event's begin list, as the PublicApi repository does through the protected list property.
        /// </summary>
        internal static void AddBeginAction(SchedulerEvent schedulerEvent, MainAction action)
        {
            var property = (IDistributedObjectListProperty<string>)typeof(SchedulerEvent)
                .GetField("BeginActionsProperty", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(schedulerEvent)!;
            property.UpdateValue(property.Value.Append(action.Identifier));
            schedulerEvent.Commit();
        }

        private static async Task<ITrigger> BeginTriggerOf(AutomationHost host, SchedulerEvent schedulerEvent)
        {
            return await host.Quartz.Scheduler.GetTrigger(new TriggerKey("Begin", schedulerEvent.Identifier));
        }

        [Fact]
        public async Task SchedulerServiceStartsAndStopsQuartz()
        {
            var host = await AutomationHost.StartAsync();
            var service = host.Provider.GetServices<IHostedService>().OfType<SchedulerService>().Single();

            Assert.True(host.Quartz.IsRunning);
            Assert.True(host.Quartz.Scheduler.IsStarted);

            await service.StopAsync(CancellationToken.None);
            Assert.False(host.Quartz.IsRunning);
            Assert.Null(host.Quartz.Scheduler);

            await service.StartAsync(CancellationToken.None);
            Assert.True(host.Quartz.IsRunning);
            await host.DisposeAsync();
        }

        [Fact]
        public async Task OnceMakesASimpleTriggerAtTheBeginTime()
        {
            await using var host = await AutomationHost.StartAsync();
            var begin = new DateTime(DateTime.Now.Year + 1, 3, 5, 7, 30, 0);
            var schedulerEvent = NewEvent(host, Period.Once, e => e.BeginDateTime = begin);

            var trigger = Assert.IsAssignableFrom<ISimpleTrigger>(await BeginTriggerOf(host, schedulerEvent));
            Assert.Equal(0, trigger.RepeatCount);
            Assert.Equal(new DateTimeOffset(begin), trigger.StartTimeUtc);
        }

        [Fact]
        public async Task OnceInThePastMakesNoTrigger()
        {
            await using var host = await AutomationHost.StartAsync();
            var schedulerEvent = NewEvent(host, Period.Once, e => e.BeginDateTime = DateTime.UtcNow.AddDays(-1));

            Assert.Null(await BeginTriggerOf(host, schedulerEvent));
            Assert.Null(schedulerEvent.GetBeginTrigger());
        }

        [Fact]
        public async Task OnceLaterTodayWestOfUtcMakesATrigger()
        {
            await using var host = await AutomationHost.StartAsync();
            var zone = Environment.GetEnvironmentVariable("TZ");
            try
            {
                // UTC-5: begin and end are stored as local wall-clock times, hours behind the UTC clock.
                Environment.SetEnvironmentVariable("TZ", "Etc/GMT+5");
                TimeZoneInfo.ClearCachedData();
                var begin = DateTime.SpecifyKind(DateTime.Now.AddHours(2), DateTimeKind.Unspecified);
                var schedulerEvent = NewEvent(host, Period.Once, e => { e.BeginDateTime = begin; e.EndDateTime = begin.AddHours(1); });

                Assert.NotNull(await BeginTriggerOf(host, schedulerEvent));
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public async Task DailyRepeatsEvery24HoursTimesDayPeriod()
        {
            await using var host = await AutomationHost.StartAsync();
            var begin = DateTime.Today.AddDays(1).AddHours(6);
            var daily = NewEvent(host, Period.Daily, e => { e.BeginDateTime = begin; e.DayPeriod = 1; });
            var everyThirdDay = NewEvent(host, Period.Daily, e => { e.BeginDateTime = begin; e.DayPeriod = 3; });

            var trigger = Assert.IsAssignableFrom<ICalendarIntervalTrigger>(await BeginTriggerOf(host, daily));
            Assert.Equal(1, trigger.RepeatInterval);
            Assert.Equal(IntervalUnit.Day, trigger.RepeatIntervalUnit);

            var third = Assert.IsAssignableFrom<ICalendarIntervalTrigger>(await BeginTriggerOf(host, everyThirdDay));
            Assert.Equal(3, third.RepeatInterval);
            var first = third.GetFireTimeAfter(DateTimeOffset.Now)!.Value;
            Assert.Equal(new DateTimeOffset(begin), first);
            Assert.Equal(TimeSpan.FromHours(72), third.GetFireTimeAfter(first)!.Value - first);
        }

        [Fact]
        public async Task WeeklyFiresOnTheChosenWeekdays()
        {
            await using var host = await AutomationHost.StartAsync();
            var schedulerEvent = (SchedulerEventImplementation)host.Events.CreateEventWeekly("weekly", "", 1, WeekDays.Monday | WeekDays.Friday);
            schedulerEvent.BeginDateTime = DateTime.Now.AddHours(1);
            schedulerEvent.EndDateTime   = null;
            schedulerEvent.Commit();

            Assert.Equal(Period.Weekly, schedulerEvent.Period);
            var trigger = Assert.IsAssignableFrom<IDailyTimeIntervalTrigger>(await BeginTriggerOf(host, schedulerEvent));
            Assert.Equal(new[] { DayOfWeek.Monday, DayOfWeek.Friday }, trigger.DaysOfWeek.OrderBy(d => d == DayOfWeek.Sunday ? 7 : (int)d));

            schedulerEvent.SpecificWeekdays = WeekDays.None;
            schedulerEvent.Commit();
            Assert.Null(schedulerEvent.GetBeginTrigger());
        }

        [Fact]
        public async Task MonthlyAndYearlyUseCron()
        {
            await using var host = await AutomationHost.StartAsync();
            var begin = DateTime.Today.AddDays(1).AddHours(20);
            var monthly = NewEvent(host, Period.Monthly, e => { e.BeginDateTime = begin; e.MonthlyReccuringDay = 15; });
            var yearly  = NewEvent(host, Period.Yearly, e => { e.BeginDateTime = begin; e.YearlyReccuringDay = 24; e.YearlyReccuringMonth = 12; });

            Assert.Equal("0 0 20 15 * ?", Assert.IsAssignableFrom<ICronTrigger>(await BeginTriggerOf(host, monthly)).CronExpressionString);
            Assert.Equal("0 0 20 24 12 ?", Assert.IsAssignableFrom<ICronTrigger>(await BeginTriggerOf(host, yearly)).CronExpressionString);

            monthly.MonthlyReccuringDay = 0;
            monthly.Commit();
            Assert.Null(monthly.GetBeginTrigger());
        }

        [Fact]
        public async Task EndTriggerIsFireTimePlusDuration()
        {
            await using var host = await AutomationHost.StartAsync();
            var schedulerEvent = NewEvent(host, Period.Daily, e => { e.DayPeriod = 1; e.Duration = new Time(1, 30, 0); });
            var fireTime = DateTimeOffset.Now.AddMinutes(10);

            schedulerEvent.AddEndTrigger(fireTime);

            var end = await host.Quartz.Scheduler.GetTrigger(new TriggerKey("End", schedulerEvent.Identifier));
            Assert.Equal(fireTime.AddMinutes(90).UtcDateTime, end.StartTimeUtc.UtcDateTime, TimeSpan.FromSeconds(1));
            // the recurring begin trigger stays scheduled beside the end trigger
            Assert.NotNull(await BeginTriggerOf(host, schedulerEvent));
        }

        [Fact]
        public async Task RepositoryEditsReschedule()
        {
            await using var host = await AutomationHost.StartAsync();
            var schedulerEvent = NewEvent(host, Period.Monthly, e => e.MonthlyReccuringDay = 3);
            var jobKey = new JobKey("SchedulerEvent", schedulerEvent.Identifier);
            Assert.True(await host.Quartz.Scheduler.CheckExists(jobKey));

            schedulerEvent.Period = Period.Daily;
            schedulerEvent.DayPeriod = 1;
            schedulerEvent.Commit();
            Assert.IsAssignableFrom<ICalendarIntervalTrigger>(await BeginTriggerOf(host, schedulerEvent));

            Assert.True(host.Events.DeleteEvent(schedulerEvent));
            Assert.False(await host.Quartz.Scheduler.CheckExists(jobKey));
        }

        [Fact]
        public async Task UnlicensedJobLogsCriticalAndRunsNoAction()
        {
            await using var host = await AutomationHost.StartAsync();
            var groups = host.Provider.GetRequiredService<DaliGroupRepositoryImplementation>();
            var group = groups.CreateObject("DaliGroup", Guid.NewGuid().ToString());
            var schedulerEvent = NewEvent(host, Period.Daily, e => e.DayPeriod = 1);
            var action = host.Actions.CreateDaliGroupOnAction(Guid.NewGuid(), "on", "", Guid.Parse(group.Identifier));
            AddBeginAction(schedulerEvent, action);

            var logs = new ListLoggerProvider();
            using var loggerFactory = LoggerFactory.Create(b => b.AddProvider(logs));
            var job = new SchedulerJob(loggerFactory, host.Events, host.Provider.GetRequiredService<AutomationLicenses>());

            await job.Execute(JobContext.For(schedulerEvent, "Begin"));

            Assert.Contains(logs.Lines, l => l.Level == LogLevel.Critical && l.Text.Contains("unlicensed"));
            Assert.Empty(ActionTests.InvocationsOf(group.Identifier));
        }
    }

    public sealed class ListLoggerProvider : ILoggerProvider, ILogger
    {
        public ConcurrentQueue<(LogLevel Level, string Text)> Lines { get; } = new();
        public ILogger CreateLogger(string categoryName) => this;
        public void Dispose() { }
        public IDisposable BeginScope<TState>(TState state) => null;
        public bool IsEnabled(LogLevel logLevel) => true;
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            => Lines.Enqueue((logLevel, formatter(state, exception)));
    }

    /// <summary>
    /// The job execution context that Quartz hands to a job fired by the named trigger of the event.
    /// </summary>
    public class JobContext : DispatchProxy
    {
        private IJobDetail _jobDetail;
        private ITrigger _trigger;

        public static IJobExecutionContext For(SchedulerEvent schedulerEvent, string triggerName) => For(schedulerEvent.Identifier, triggerName);

        public static IJobExecutionContext For(string schedulerEventIdentifier, string triggerName)
        {
            var context = DispatchProxy.Create<IJobExecutionContext, JobContext>();
            var proxy = (JobContext)(object)context;
            proxy._jobDetail = JobBuilder.Create<SchedulerJob>().WithIdentity("SchedulerEvent", schedulerEventIdentifier)
                                         .UsingJobData(SchedulerJob.SchedulerEventIdentifier, schedulerEventIdentifier).Build();
            proxy._trigger = TriggerBuilder.Create().WithIdentity(triggerName, schedulerEventIdentifier).StartNow().Build();
            return context;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            return targetMethod.Name switch
            {
                "get_JobDetail" => _jobDetail,
                "get_Trigger" => _trigger,
                _ => targetMethod.ReturnType.IsValueType ? Activator.CreateInstance(targetMethod.ReturnType) : null,
            };
        }
    }
}
