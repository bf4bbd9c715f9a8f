using System.Reflection;
using Torverex.DistributedData.NetCore.Mqtt.Command;
using Torverex.DistributedData.NetCore.Properties;
using Torverex.Fundamentals;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Fundamentals.Information;
using Torverex.Fundamentals.Licensing;
using Torverex.Fundamentals.Timing;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MQTTnet;
using MQTTnet.Packets;
using MQTTnet.Protocol;
using MQTTnet.Server;

namespace Torverex.DistributedData.NetCore.Mqtt;

/// <summary>
/// The MQTT access of an instance on MQTTnet 5: publishes to the remote broker (Mqtt:RemoteBroker, or the broker of the DataHub at "/mqtt")
/// while connected, otherwise to the embedded broker of this instance; receives from both. A publish that names a licensed feature is dropped
/// while the current licence lacks the feature.
/// </summary>
[SingletonService(typeof(IMqttAccessor))]
internal sealed class MqttClientAccessor : IMqttAccessor, IDisposable
{
    // the key and salt of DataHubClient: without a remote broker of its own, the password read here is DataHubClient:Password
    private static readonly byte[] _key = new byte[16];
    private static readonly byte[] _salt = new byte[16];
    private const long StartupLogGracePeriod = 200 * 1000000L;

    private readonly ILogger _logger;
    private readonly LicenseInformation _licenseInformation;
    private readonly MqttServer? _localMqttServer;
    private readonly IMqttClient _mqttClient;
    private readonly SemaphoreSlim _mqttSetupSemaphore = new(1, 1);
    private readonly IDisposable? _mqttOptionsReloadToken;
    private readonly IDisposable? _dataHubClientOptionsReloadToken;
    private readonly CancellationTokenSource _reconnectCancellation = new();
    private readonly List<MqttTopicFilter> _subscriptions = new();
    private readonly long _startupTime;
    private MqttOptions _mqttOptions;
    private DataHubClientOptions _dataHubClientOptions;
    private MqttOptions.RemoteBrokerOptions? _currentRemoteBrokerOptions;
    private MqttClientOptions? _currentClientOptions;
    private bool _lastConnectionFailed;
    private bool _logGracePeriodPassed;

    public MqttClientAccessor(ILoggerFactory loggerFactory, IInstanceInformationProvider instanceInformationProvider, LicenseInformation licenseInformation,
        IEnumerable<MqttServer> mqttServer, IOptionsMonitor<MqttOptions> mqttOptions, IOptionsMonitor<DataHubClientOptions> dataHubClientOptions)
    {
        _logger = loggerFactory.CreateLogger(Resources.Mqtt_Logger);
        _licenseInformation = licenseInformation;
        _localMqttServer = mqttServer.FirstOrDefault();
        _startupTime = HighResolutionCounter.ClockMicroseconds;

        InstanceInformationTopic = $"instances/{instanceInformationProvider.InstanceId}/" +
                                   (Assembly.GetEntryAssembly()?.GetName().Name?.ToLowerInvariant() ?? "unknown_type");
        VersionPrefixTopic = "v1";

        _mqttClient = new MqttClientFactory().CreateMqttClient(new MqttCustomLogger(loggerFactory.CreateLogger(Resources.MqttNet_Logger)) { IsEnabled = false });
        _mqttClient.ConnectedAsync += HandleConnectedAsync;
        _mqttClient.DisconnectedAsync += HandleDisconnectedAsync;
        _mqttClient.ApplicationMessageReceivedAsync += HandleRemoteMessageReceivedAsync;

        if (_localMqttServer is not null)
        {
            _localMqttServer.InterceptingPublishAsync += HandleLocalMessagePublishedAsync;
        }

        _mqttOptionsReloadToken = mqttOptions.OnChange(ReloadOptions);
        _mqttOptions = mqttOptions.CurrentValue;
        _dataHubClientOptionsReloadToken = dataHubClientOptions.OnChange(ReloadOptions);
        _dataHubClientOptions = dataHubClientOptions.CurrentValue;

        SetupClient();
    }

    public bool IsAvailable => _localMqttServer is not null || _mqttClient.IsConnected;

    public bool PublishServiceStatus => _mqttOptions.LiveData?.PublishServiceStatus ?? false;

    public string InstanceInformationTopic { get; }

    public string VersionPrefixTopic { get; }

    public event EventHandler<MqttMessageReceivedEventArgs>? ApplicationMessageReceived;

    public event EventHandler<MqttCommandReceivedArgs>? MqttCommandReceived;

    public void Dispose()
    {
        _reconnectCancellation.Cancel();
        _mqttOptionsReloadToken?.Dispose();
        _dataHubClientOptionsReloadToken?.Dispose();

        if (_localMqttServer is not null)
        {
            _localMqttServer.InterceptingPublishAsync -= HandleLocalMessagePublishedAsync;
        }

        _mqttClient.Dispose();
    }

    public Task PublishAsync(MqttApplicationMessage applicationMessage, LicensableFeatures? requiredFeature = null)
    {
        if (requiredFeature is { } feature && (_licenseInformation.LicensedFeatureFlags & feature) != feature)
        {
            return Task.CompletedTask;
        }

        if (_mqttClient.IsConnected)
        {
            return _mqttClient.PublishAsync(applicationMessage, CancellationToken.None);
        }

        return _localMqttServer is not null && _localMqttServer.IsStarted
            ? _localMqttServer.InjectApplicationMessage(new InjectedMqttApplicationMessage(applicationMessage))
            : Task.CompletedTask;
    }

    public Task SubscribeAsync(params MqttTopicFilter[] topicFilters) => SubscribeAsync((IEnumerable<MqttTopicFilter>)topicFilters);

    public async Task SubscribeAsync(IEnumerable<MqttTopicFilter> topicFilters)
    {
        var topicFilterArray = topicFilters.ToArray();

        lock (_subscriptions)
        {
            _subscriptions.AddRange(topicFilterArray);
        }

        if (_mqttClient.IsConnected && topicFilterArray.Length > 0)
        {
            var subscribeOptions = new MqttClientSubscribeOptions { TopicFilters = topicFilterArray.ToList() };
            await _mqttClient.SubscribeAsync(subscribeOptions, CancellationToken.None);
        }
    }

    public Task UnsubscribeAsync(params string[] topics) => UnsubscribeAsync((IEnumerable<string>)topics);

    public async Task UnsubscribeAsync(IEnumerable<string> topics)
    {
        var topicArray = topics.ToArray();

        lock (_subscriptions)
        {
            _subscriptions.RemoveAll(filter => topicArray.Contains(filter.Topic));
        }

        if (_mqttClient.IsConnected && topicArray.Length > 0)
        {
            await _mqttClient.UnsubscribeAsync(new MqttClientUnsubscribeOptions { TopicFilters = topicArray.ToList() }, CancellationToken.None);
        }
    }

    private bool IsSubscribed(string topic)
    {
        lock (_subscriptions)
        {
            return _subscriptions.Any(filter => MqttTopicFilterComparer.Compare(topic, filter.Topic) == MqttTopicFilterCompareResult.IsMatch);
        }
    }

    private void OnMessageReceived(string clientId, MqttApplicationMessage applicationMessage)
    {
        var commandPrefix = InstanceInformationTopic + "/command/";
        if (applicationMessage.Topic.StartsWith(commandPrefix, StringComparison.Ordinal))
        {
            MqttCommandReceived?.Invoke(this, new MqttCommandReceivedArgs(applicationMessage.Topic.Substring(commandPrefix.Length), clientId, applicationMessage));
        }

        if (IsSubscribed(applicationMessage.Topic))
        {
            ApplicationMessageReceived?.Invoke(this, new MqttMessageReceivedEventArgs(clientId, applicationMessage));
        }
    }

    private Task HandleLocalMessagePublishedAsync(InterceptingPublishEventArgs e)
    {
        var clientId = e.ClientId;
        var applicationMessage = e.ApplicationMessage;

        // messages of local clients go on to the remote broker while it is connected
        if (_mqttClient.IsConnected && !string.IsNullOrEmpty(clientId))
        {
            _ = _mqttClient.PublishAsync(applicationMessage, CancellationToken.None);
        }

        return Task.Run(() => OnMessageReceived(clientId, applicationMessage));
    }

    private Task HandleRemoteMessageReceivedAsync(MqttApplicationMessageReceivedEventArgs e)
    {
        return Task.Run(() => OnMessageReceived(e.ClientId, e.ApplicationMessage));
    }

    private async Task HandleConnectedAsync(MqttClientConnectedEventArgs e)
    {
        _lastConnectionFailed = false;
        _logger.LogInformation(Resources.MqttClientConnected, _currentRemoteBrokerOptions?.Host);

        MqttTopicFilter[] subscriptions;
        lock (_subscriptions)
        {
            subscriptions = _subscriptions.ToArray();
        }

        if (subscriptions.Length > 0)
        {
            await _mqttClient.SubscribeAsync(new MqttClientSubscribeOptions { TopicFilters = subscriptions.ToList() }, CancellationToken.None);
        }
    }

    private Task HandleDisconnectedAsync(MqttClientDisconnectedEventArgs e)
    {
        if (e.ClientWasConnected)
        {
            _logger.LogInformation(Resources.MqttClientDisconnected);
        }
        else if (e.Exception != null)
        {
            OnConnectingFailed(e.Exception);
        }

        return Task.CompletedTask;
    }

    private void OnConnectingFailed(Exception exception)
    {
        var lastConnectionFailed = _lastConnectionFailed;
        var logGracePeriodPassed = _logGracePeriodPassed;
        _lastConnectionFailed = true;

        if (!_logGracePeriodPassed)
        {
            logGracePeriodPassed = _logGracePeriodPassed = _startupTime + StartupLogGracePeriod < HighResolutionCounter.ClockMicroseconds;

            if (_logGracePeriodPassed)
            {
                lastConnectionFailed = false;
            }
        }

        if (!lastConnectionFailed && logGracePeriodPassed)
        {
            _logger.LogError(Resources.MqttClientConnectingFailed, exception.Message);
        }
    }

    private void ReloadOptions(MqttOptions options)
    {
        _mqttOptions = options;
        SetupClient();
    }

    private void ReloadOptions(DataHubClientOptions options)
    {
        _dataHubClientOptions = options;
        SetupClient();
    }

    private void SetupClient()
    {
        _ = Task.Run(async () =>
        {
            if (!await _mqttSetupSemaphore.WaitAsync(0))
            {
                return;
            }

            try
            {
                var newOptions = _mqttOptions.RemoteBroker is { Enabled: true } remoteBroker && !string.IsNullOrEmpty(remoteBroker.Host) ? remoteBroker : null;

                // without a remote broker of its own, the instance uses the broker of its DataHub
                if (newOptions is null && _dataHubClientOptions is { IsEnabled: true } && !string.IsNullOrEmpty(_dataHubClientOptions.Server))
                {
                    var dataHubUri = new Uri(_dataHubClientOptions.Server);
                    var secure = dataHubUri.Scheme is "https" or "wss";
                    newOptions = new MqttOptions.RemoteBrokerOptions
                    {
                        Enabled = true,
                        Host = (secure ? "wss://" : "ws://") + dataHubUri.Authority + "/mqtt",
                        UseWebSockets = true,
                        UseTls = secure,
                        UserName = _dataHubClientOptions.UserName,
                        Password = _dataHubClientOptions.Password,
                        IgnoreInvalidServerCertificates = _dataHubClientOptions.IgnoreInvalidServerCertificates
                    };
                }

                if (MqttOptions.RemoteBrokerOptions.Equals(newOptions, _currentRemoteBrokerOptions))
                {
                    return;
                }

                _currentClientOptions = null;
                if (_mqttClient.IsConnected)
                {
                    await _mqttClient.DisconnectAsync(new MqttClientDisconnectOptions(), CancellationToken.None);
                }

                _currentRemoteBrokerOptions = newOptions;

                if (newOptions is null)
                {
                    return;
                }

                var clientOptionsBuilder = new MqttClientOptionsBuilder()
                    .WithTimeout(TimeSpan.FromSeconds(newOptions.ConnectionTimeoutSeconds))
                    .WithWillTopic(InstanceInformationTopic + "/status")
                    .WithWillPayload("offline")
                    .WithWillQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce);

                if (newOptions.UseWebSockets)
                {
                    clientOptionsBuilder.WithWebSocketServer(webSocket => webSocket.WithUri(newOptions.Host));
                }
                else
                {
                    clientOptionsBuilder.WithTcpServer(newOptions.Host, newOptions.TcpPort);
                }

                if (newOptions.UseTls)
                {
                    clientOptionsBuilder.WithTlsOptions(tls =>
                    {
                        tls.UseTls();
                        if (newOptions.IgnoreInvalidServerCertificates)
                        {
                            tls.WithCertificateValidationHandler(_ => true);
                        }
                    });
                }

                if (!string.IsNullOrEmpty(newOptions.UserName) && !string.IsNullOrEmpty(newOptions.Password))
                {
                    clientOptionsBuilder.WithCredentials(newOptions.UserName, AesEncryption.Decrypt(Convert.FromBase64String(newOptions.Password), _key, _salt));
                }

                _currentClientOptions = clientOptionsBuilder.Build();
                _logger.LogInformation(Resources.MqttClientConnecting, newOptions.Host);
            }
            catch (Exception ex)
            {
                _currentClientOptions = null;
                OnConnectingFailed(ex);
            }
            finally
            {
                _mqttSetupSemaphore.Release();
            }

            await KeepConnectedAsync(_currentClientOptions);
        });
    }

    /// <summary>
    /// Connects with the given options and reconnects every five seconds until other options replace them.
    /// </summary>
    private async Task KeepConnectedAsync(MqttClientOptions? clientOptions)
    {
        while (clientOptions != null && ReferenceEquals(clientOptions, _currentClientOptions) && !_reconnectCancellation.IsCancellationRequested)
        {
            if (!_mqttClient.IsConnected)
            {
                try
                {
                    await _mqttClient.ConnectAsync(clientOptions, _reconnectCancellation.Token);
                }
                catch (Exception ex) when (!_reconnectCancellation.IsCancellationRequested)
                {
                    OnConnectingFailed(ex);
                }
                catch (Exception)
                {
                    return;
                }
            }

            try
            {
                await Task.Delay(TimeSpan.FromSeconds(5), _reconnectCancellation.Token);
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }
    }
}
