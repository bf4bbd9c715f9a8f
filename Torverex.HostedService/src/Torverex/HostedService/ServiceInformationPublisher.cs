/*
 * Publishes host and service status over MQTT on a five-second timer, and records CPU load and
 * memory usage as historical data points on every tick. The constructor builds a cached array of
 * rarely changing facts: type, version, system, CPU, memory total and disk capacity. That array is
 * rebuilt under a lock whenever the instance information provider raises its name-change event.
 * Each tick publishes the status, the name and the cached facts at most once per minute, the live
 * CPU, uptime, memory and disk figures on every tick when status publishing is enabled, and the
 * license summary whenever MQTT is available. StartAsync and StopAsync run and halt the timer,
 * while Pause and Continue only flip the state reported in the status payload.
 */
using System.Globalization;

using Torverex.DistributedData;
using Torverex.DistributedData.NetCore.Mqtt;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Fundamentals.Information;
using Torverex.Fundamentals.Licensing;
using Torverex.Fundamentals.Timing;

using Microsoft.Extensions.Hosting;

using MQTTnet;
using MQTTnet.Protocol;
using System.Text;
using System.Timers;

namespace Torverex.HostedService;

/// <summary>
/// Service for regularly publishing information about the service.
/// </summary>
[HostedService]
internal sealed class ServiceInformationPublisher : IInterruptibleHostedService
{
    #region Fields - Constant

    private readonly IInstanceInformationProvider _instanceInformationProvider;
    private readonly IMqttAccessor _mqttAccessor;
    private readonly IHistoricalDataAccessor _historicalDataAccessor;
    private readonly ISystemInformationProvider _systemInformationProvider;
    private readonly LicenseInformation _licenseInformation;
    /// <summary>
    /// Fires every 5000 ms once StartAsync starts it; without a synchronizing object Elapsed runs
    /// on a thread-pool thread, so a tick may overlap with a name-change rebuild.
    /// </summary>
    private readonly System.Timers.Timer _updateTimer;
    /// <summary>
    /// Tag strings for the historical data points, fixed at construction, shaped like
    /// instance=&lt;32 hex digits&gt;,instanceType=&lt;type&gt;,data=cpuLoad.
    /// </summary>
    private readonly string _cpuLoadTags;
    private readonly string _memoryUsageTags;

    #endregion

    #region Fields - Variables

    /// <summary>
    /// Reported as "online" or "paused" in the status message; Pause does not stop the timer, so
    /// ticks and historical writes go on while this is false.
    /// </summary>
    private bool _isActive;
    /// <summary>
    /// Clock reading in microseconds of the last full instance-info publish; since it starts at
    /// zero, the first tick whose clock reading exceeds 60,000,000 publishes.
    /// </summary>
    private long _lastInstanceInfoPublished;

    #endregion

    #region Fields - Messages

    /// <summary>
    /// Built in the constructor before the timer exists, so the tick handler treats it as non-null;
    /// it is replaced as a whole and never edited in place.
    /// </summary>
    private MqttApplicationMessage[]? _constantMessages;
    /// <summary>
    /// Guards swapping the array against a tick that is iterating over it.
    /// </summary>
    private object _constantMessagesLock = new object();

    /// <summary>
    /// These hold the last built message of each kind; each tick replaces them with new instances.
    /// </summary>
    private MqttApplicationMessage _statusMessage = new MqttApplicationMessage();
    private MqttApplicationMessage _cpuLoadMessage = new MqttApplicationMessage();
    private MqttApplicationMessage _nameMessage = new MqttApplicationMessage();
    private MqttApplicationMessage _uptimeMessage = new MqttApplicationMessage();
    private MqttApplicationMessage _memoryUsedMessage = new MqttApplicationMessage();
    private MqttApplicationMessage _diskUsedMessage = new MqttApplicationMessage();
    private MqttApplicationMessage _licensingStatusMessage = new MqttApplicationMessage();

    #endregion

    #region Construction and Destruction

    /// <summary>
    /// Initializes a new instance of the service.
    /// </summary>
    /// <param name="mqttAccessor">The MQTT accessor to use.</param>
    /// <param name="historicalDataAccessor">The historical data accessor to use.</param>
    /// <param name="instanceInformationProvider">The instance information provider to use.</param>
    /// <param name="systemInformationProvider">The system information provider to use.</param>
    /// <param name="licenseInformation">The system licensing information.</param>
    public ServiceInformationPublisher(
        IMqttAccessor mqttAccessor,
        IHistoricalDataAccessor historicalDataAccessor,
        IInstanceInformationProvider instanceInformationProvider,
        ISystemInformationProvider systemInformationProvider,
        LicenseInformation licenseInformation)
    {
        _mqttAccessor = mqttAccessor;
        _historicalDataAccessor = historicalDataAccessor;
        _instanceInformationProvider = instanceInformationProvider;
        _systemInformationProvider = systemInformationProvider;
        _licenseInformation = licenseInformation;

        // Subscribed before the first build; Dispose removes this handler so the provider stops
        // calling into a disposed publisher.
        instanceInformationProvider.InstanceNameChanged += HandleInstanceNameChanged;

        // Must run before the timer is created and started, because the tick handler dereferences
        // the array with the null-forgiving operator.
        PrepareConstantMessages();

        // The N format writes the instance id as 32 hex digits without hyphens; the instance type
        // has a fixed text and every space removed, so a type of "My Service" yields
        // instanceType=MyService.
        _cpuLoadTags = $"instance={_instanceInformationProvider.InstanceId:N},instanceType={_instanceInformationProvider.InstanceType.Replace("e:cue SYMPHOLIGHT", string.Empty).Replace(" ", string.Empty)},data=cpuLoad";
        _memoryUsageTags = $"instance={_instanceInformationProvider.InstanceId:N},instanceType={_instanceInformationProvider.InstanceType.Replace("e:cue SYMPHOLIGHT", string.Empty).Replace(" ", string.Empty)},data=memoryUsage";

        _updateTimer = new System.Timers.Timer(5000) { AutoReset = true };
        _updateTimer.Elapsed += HandleUpdateTimerElapsed;
    }

    /// <summary>
    /// Cleans up all resources that are being used.
    /// </summary>
    public void Dispose()
    {
        _instanceInformationProvider.InstanceNameChanged -= HandleInstanceNameChanged;
        _updateTimer.Dispose();
    }

    #endregion

    #region Methods - Construction and Destruction

    /// <summary>
    /// This method is called when the hosted service starts.
    /// </summary>
    /// <param name="cancellationToken">Indicates that the start process has been aborted.</param>
    public Task StartAsync(CancellationToken cancellationToken)
    {
        // Set before the timer starts so the first status message reports online.
        _isActive = true;

        _updateTimer.Start();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Triggered when the application host is performing a graceful shutdown.
    /// </summary>
    /// <param name="cancellationToken">Indicates that the shutdown process should no longer be graceful.</param>
    public Task StopAsync(CancellationToken cancellationToken)
    {
        // A tick already running when Stop is called may still finish and publish.
        _updateTimer.Stop();

        _isActive = false;

        return Task.CompletedTask;
    }

    #endregion

    #region IInterruptibleHostedService Members

    /// <summary>
    /// Pauses the execution of the hosted service temporarily.
    /// </summary>
    public void Pause()
    {
        // Only changes the status payload; publishing and data point writes continue.
        _isActive = false;
    }

    /// <summary>
    /// Continues the execution of the hosted service after being paused.
    /// </summary>
    public void Continue()
    {
        _isActive = true;
    }

    #endregion

    #region Methods

    private void HandleInstanceNameChanged(object? sender, EventArgs e)
    {
        PrepareConstantMessages();
    }

    /// <summary>
    /// Called when the local update timer elapsed.
    /// </summary>
    /// <param name="sender">The origin of the event.</param>
    /// <param name="e">The details of the event.</param>
    private void HandleUpdateTimerElapsed(object? sender, ElapsedEventArgs e)
    {
        // All MQTT publishing is skipped while the accessor is unavailable, but the historical
        // writes at the end of the handler still run.
        if (_mqttAccessor.IsAvailable)
        {
            var timestamp = HighResolutionCounter.ClockMicroseconds;

            // A gap of 60,000,000 microseconds is one minute, so with five-second ticks this block
            // runs about every twelfth tick. While PublishServiceStatus is false the timestamp is
            // not updated, so the block runs on the first tick after it turns true.
            if (timestamp - _lastInstanceInfoPublished > 60000000 && _mqttAccessor.PublishServiceStatus)
            {
                _statusMessage = new MqttApplicationMessageBuilder()
                    .WithTopic($"{_mqttAccessor.InstanceInformationTopic}/status")
                    .WithPayload(Encoding.UTF8.GetBytes(_isActive ? "online" : "paused"))
                    .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtMostOnce)
                    .Build();

                // The returned task is discarded, so the tick neither waits for delivery nor sees
                // its outcome; the same holds for every publish in this handler.
                _ = _mqttAccessor.PublishAsync(_statusMessage);

                _nameMessage = new MqttApplicationMessageBuilder()
                    .WithTopic($"{_mqttAccessor.InstanceInformationTopic}/name")
                    .WithPayload(Encoding.UTF8.GetBytes(_instanceInformationProvider.InstanceName))
                    .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtMostOnce)
                    .Build();

                _ = _mqttAccessor.PublishAsync(_nameMessage);

                // Held during the loop, which reads the field on every pass, so a concurrent
                // PrepareConstantMessages cannot swap the array mid-loop.
                lock (_constantMessagesLock)
                {
                    for (var i = 0; i < _constantMessages!.Length; ++i)
                    {
                        _ = _mqttAccessor.PublishAsync(_constantMessages[i]);
                    }
                }

                // Set only after all messages are queued, so the next full publish is due one
                // minute after this tick.
                _lastInstanceInfoPublished = timestamp;
            }

            // Live figures go out on every tick, five seconds apart, independent of the one-minute
            // gate.
            if (_mqttAccessor.PublishServiceStatus)
            {
                // The invariant culture keeps any decimal separator a period whatever the host
                // locale.
                _cpuLoadMessage = new MqttApplicationMessageBuilder()
                    .WithTopic($"{_mqttAccessor.InstanceInformationTopic}/cpu_load")
                    .WithPayload(Encoding.UTF8.GetBytes(_systemInformationProvider.CpuLoad.ToString(CultureInfo.InvariantCulture)))
                    .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtMostOnce)
                    .Build();

                _ = _mqttAccessor.PublishAsync(_cpuLoadMessage);

                _uptimeMessage = new MqttApplicationMessageBuilder()
                    .WithTopic($"{_mqttAccessor.InstanceInformationTopic}/uptime")
                    .WithPayload(Encoding.UTF8.GetBytes(_systemInformationProvider.Uptime.ToString()))
                    .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtMostOnce)
                    .Build();

                _ = _mqttAccessor.PublishAsync(_uptimeMessage);

                _memoryUsedMessage = new MqttApplicationMessageBuilder()
                    .WithTopic($"{_mqttAccessor.InstanceInformationTopic}/memory_used")
                    .WithPayload(Encoding.UTF8.GetBytes(_systemInformationProvider.MemoryUsed.ToString(CultureInfo.InvariantCulture)))
                    .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtMostOnce)
                    .Build();

                _ = _mqttAccessor.PublishAsync(_memoryUsedMessage);

                _diskUsedMessage = new MqttApplicationMessageBuilder()
                    .WithTopic($"{_mqttAccessor.InstanceInformationTopic}/disk_used")
                    .WithPayload(Encoding.UTF8.GetBytes(_systemInformationProvider.DiskSpaceUsed.ToString(CultureInfo.InvariantCulture)))
                    .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtMostOnce)
                    .Build();

                _ = _mqttAccessor.PublishAsync(_diskUsedMessage);
            }

            // Sent on every tick where MQTT is available, regardless of PublishServiceStatus; a
            // null summary becomes an empty payload.
            _licensingStatusMessage = new MqttApplicationMessageBuilder()
                .WithTopic($"{_mqttAccessor.InstanceInformationTopic}/license")
                .WithPayload(Encoding.UTF8.GetBytes(_licenseInformation.LicenseSummary ?? ""))
                .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtMostOnce)
                .Build();

            _ = _mqttAccessor.PublishAsync(_licensingStatusMessage);
        }

        // Written on every tick, even when MQTT is unavailable or the service is paused; this
        // reads the provider again rather than reusing the value just published.
        _historicalDataAccessor.WriteCustomDataPoint($"{_cpuLoadTags}", _systemInformationProvider.CpuLoad);
        _historicalDataAccessor.WriteCustomDataPoint($"{_memoryUsageTags}", _systemInformationProvider.MemoryUsed);
    }

    /// <summary>
    /// Builds the eight rarely changing facts into a new array and swaps it in under the lock; each
    /// topic uses InstanceInformationTopic as read at build time.
    /// </summary>
    private void PrepareConstantMessages()
    {
        lock (_constantMessagesLock)
        {
            _constantMessages =
            [
                new MqttApplicationMessageBuilder()
                    .WithTopic($"{_mqttAccessor.InstanceInformationTopic}/type")
                    .WithPayload(_instanceInformationProvider.InstanceType)
                    .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtMostOnce)
                    .Build(),

                new MqttApplicationMessageBuilder()
                    .WithTopic($"{_mqttAccessor.InstanceInformationTopic}/version")
                    .WithPayload(_instanceInformationProvider.InstanceVersion.ToString(3))
                    .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtMostOnce)
                    .Build(),

                new MqttApplicationMessageBuilder()
                    .WithTopic($"{_mqttAccessor.InstanceInformationTopic}/system")
                    .WithPayload(_systemInformationProvider.SystemDescription)
                    .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtMostOnce)
                    .Build(),

                new MqttApplicationMessageBuilder()
                    .WithTopic($"{_mqttAccessor.InstanceInformationTopic}/cpu_type")
                    .WithPayload(_systemInformationProvider.CpuModelName)
                    .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtMostOnce)
                    .Build(),

                new MqttApplicationMessageBuilder()
                    .WithTopic($"{_mqttAccessor.InstanceInformationTopic}/cpu_cores")
                    .WithPayload(_systemInformationProvider.CpuCores.ToString(CultureInfo.InvariantCulture))
                    .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtMostOnce)
                    .Build(),

                new MqttApplicationMessageBuilder()
                    .WithTopic($"{_mqttAccessor.InstanceInformationTopic}/cpu_speed")
                    .WithPayload($"{_systemInformationProvider.CpuSpeed.ToString(CultureInfo.InvariantCulture)} MHz")
                    .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtMostOnce)
                    .Build(),

                new MqttApplicationMessageBuilder()
                    .WithTopic($"{_mqttAccessor.InstanceInformationTopic}/memory_total")
                    .WithPayload(_systemInformationProvider.MemoryTotal.ToString(CultureInfo.InvariantCulture))
                    .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtMostOnce)
                    .Build(),

                new MqttApplicationMessageBuilder()
                    .WithTopic($"{_mqttAccessor.InstanceInformationTopic}/disk_capacity")
                    .WithPayload(_systemInformationProvider.DiskSpaceTotal.ToString(CultureInfo.InvariantCulture))
                    .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtMostOnce)
                    .Build()
            ];
        }
    }

    #endregion
}
