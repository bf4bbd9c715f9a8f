namespace InstanceMonitoring;

[HostedService]
internal sealed class InstanceStatusPublisher : IInterruptibleHostedService
{

    private readonly Torverex.Fundamentals.Information.IInstanceInformationProvider _instanceInformationProvider;
    private readonly IMqttAccessor _mqttAccessor;
    private readonly IHistoricalDataAccessor _historicalDataAccessor;
    private readonly Torverex.Fundamentals.Information.ISystemInformationProvider _systemInformationProvider;
    private readonly System.Timers.Timer _updateTimer;
    private readonly MqttApplicationMessage[] _appMessages;
    private readonly string _cpuLoadMeasurementId;
    private readonly string _memoryUsageMeasurementId;
    private bool _running;
    private long _lastSlowUpdate;

    #region Initialization

    public InstanceStatusPublisher(IMqttAccessor mqttAccessor, IHistoricalDataAccessor historicalDataAccessor, Torverex.Fundamentals.Information.IInstanceInformationProvider instanceInformationProvider, Torverex.Fundamentals.Information.ISystemInformationProvider systemInformationProvider)
    {
        _mqttAccessor = mqttAccessor;
        _historicalDataAccessor = historicalDataAccessor;
        _instanceInformationProvider = instanceInformationProvider;
        _systemInformationProvider = systemInformationProvider;
        _appMessages = new MqttApplicationMessage[]{
                new MqttApplicationMessageBuilder().WithTopic(_mqttAccessor.InstanceInformationTopic + MagicStrings.InstanceTypeRoute).WithPayload(_instanceInformationProvider.InstanceType).WithAtLeastOnceQoS().Build(),
                new MqttApplicationMessageBuilder().WithTopic(_mqttAccessor.InstanceInformationTopic + MagicStrings.InstanceVersionRoute).WithPayload(_instanceInformationProvider.InstanceVersion.ToString(3)).WithAtLeastOnceQoS().Build(),            
                new MqttApplicationMessageBuilder().WithTopic(_mqttAccessor.InstanceInformationTopic + MagicStrings.SystemDescriptionRoute).WithPayload(_systemInformationProvider.SystemDescription).WithAtLeastOnceQoS().Build(),
                new MqttApplicationMessageBuilder().WithTopic(_mqttAccessor.InstanceInformationTopic + MagicStrings.CpuModelNameRoute).WithPayload(_systemInformationProvider.CpuModelName).WithAtLeastOnceQoS().Build(),
                new MqttApplicationMessageBuilder().WithTopic(_mqttAccessor.InstanceInformationTopic + MagicStrings.CpuCoresRoute).WithPayload(_systemInformationProvider.CpuCores.ToString(CultureInfo.InvariantCulture)).WithAtLeastOnceQoS().Build(),
                new MqttApplicationMessageBuilder().WithTopic(_mqttAccessor.InstanceInformationTopic + MagicStrings.CpuSpeedRoute).WithPayload(_systemInformationProvider.CpuSpeed.ToString(CultureInfo.InvariantCulture) + MagicStrings.MHz).WithAtLeastOnceQoS().Build(),
                new MqttApplicationMessageBuilder().WithTopic(_mqttAccessor.InstanceInformationTopic + MagicStrings.MemoryTotalRoute).WithPayload(_systemInformationProvider.MemoryTotal.ToString(CultureInfo.InvariantCulture)).WithAtLeastOnceQoS().Build(),
                new MqttApplicationMessageBuilder().WithTopic(_mqttAccessor.InstanceInformationTopic + MagicStrings.DiskSpaceTotalRoute).WithPayload(_systemInformationProvider.DiskSpaceTotal.ToString(CultureInfo.InvariantCulture)).WithAtLeastOnceQoS().Build(),
            };
        _cpuLoadMeasurementId = string.Format(MagicStrings.CpuUsageRouteFormat, _instanceInformationProvider.InstanceId, _instanceInformationProvider.InstanceType.Replace(MagicStrings.Quotes, string.Empty).Replace(MagicStrings.RasterStellar, string.Empty));
        _memoryUsageMeasurementId = string.Format(MagicStrings.MemoryUsedRouteFormat, _instanceInformationProvider.InstanceId, _instanceInformationProvider.InstanceType.Replace(MagicStrings.Quotes, string.Empty).Replace(MagicStrings.RasterStellar, string.Empty));

        _updateTimer = new System.Timers.Timer(5000d) { AutoReset = true };
        _updateTimer.Elapsed += OnUpdateTimerElapsed;
    }
    public void Dispose()
    {
        _updateTimer.Dispose();
    }

    #endregion

    #region IHostedService implementation

    public Task StartAsync(CancellationToken _)
    {
        _running = true;
        _updateTimer.Start();
        return Task.CompletedTask;
    }
    public Task StopAsync(CancellationToken _)
    {
        _updateTimer.Stop();
        _running = false;
        return Task.CompletedTask;
    }

    #endregion
    #region IInterruptibleHostedService implementation

    public void Pause()
    {
        _running = false;
    }
    public void Continue()
    {
        _running = true;
    }

    #endregion

    #region Helper methods

    private void OnUpdateTimerElapsed(object _, System.Timers.ElapsedEventArgs __)
    {
        var CurrentTime = HighResolutionCounter.ClockMicroseconds;
        if ((CurrentTime - _lastSlowUpdate > 60000000L) && _mqttAccessor.IsAvailable)
        {
            var message1 = (_running ? (MagicStrings.InstanceStarted) : (MagicStrings.InstanceStopped));
            _ = _mqttAccessor.PublishAsync(new MqttApplicationMessageBuilder().WithTopic(_mqttAccessor.InstanceInformationTopic + MagicStrings.InstanceStateRoute).WithPayload(message1).WithAtLeastOnceQoS().Build(), CancellationToken.None);
            _ = _mqttAccessor.PublishAsync(new MqttApplicationMessageBuilder().WithTopic(_mqttAccessor.InstanceInformationTopic + MagicStrings.InstanceNameRoute).WithPayload(_instanceInformationProvider.InstanceName).WithAtLeastOnceQoS().Build(), CancellationToken.None);
            foreach (var message in _appMessages)
            {
                _ = _mqttAccessor.PublishAsync(message, CancellationToken.None);
            }
            _lastSlowUpdate = CurrentTime;
        }

        _ = _mqttAccessor.PublishAsync(new MqttApplicationMessageBuilder().WithTopic(_mqttAccessor.InstanceInformationTopic + MagicStrings.CpuUsageRoute).WithPayload(_systemInformationProvider.CpuLoad.ToString(CultureInfo.InvariantCulture)).WithAtLeastOnceQoS().Build(), CancellationToken.None);
        _ = _mqttAccessor.PublishAsync(new MqttApplicationMessageBuilder().WithTopic(_mqttAccessor.InstanceInformationTopic + MagicStrings.UptimeRoute).WithPayload(_systemInformationProvider.Uptime.ToString()).WithAtLeastOnceQoS().Build(), CancellationToken.None);
        _ = _mqttAccessor.PublishAsync(new MqttApplicationMessageBuilder().WithTopic(_mqttAccessor.InstanceInformationTopic + MagicStrings.MemoryUsedRoute).WithPayload(_systemInformationProvider.MemoryUsed.ToString(CultureInfo.InvariantCulture)).WithAtLeastOnceQoS().Build(), CancellationToken.None);
        _ = _mqttAccessor.PublishAsync(new MqttApplicationMessageBuilder().WithTopic(_mqttAccessor.InstanceInformationTopic + MagicStrings.DiskSpaceUsedRoute).WithPayload(_systemInformationProvider.DiskSpaceUsed.ToString(CultureInfo.InvariantCulture)).WithAtLeastOnceQoS().Build(), CancellationToken.None);

        _historicalDataAccessor.WriteCustomDataPoint<double>(_cpuLoadMeasurementId, _systemInformationProvider.CpuLoad);
        _historicalDataAccessor.WriteCustomDataPoint<long>(_memoryUsageMeasurementId, _systemInformationProvider.MemoryUsed);
    }

    #endregion

}
