/*
 * Connects the application to MQTT through a managed client for a remote broker, and, when a local
 * MQTT server is registered, bridges that server with the remote broker. The constructor wires
 * client and server handlers, reads both option sets, subscribes to their reloads and calls
 * SetupClient. SetupClient takes broker settings from MqttOptions or builds them from
 * DataHubClientOptions, and restarts the client only when they change. With a local server, remote
 * messages are republished locally, local publishes from other clients go to the remote broker
 * while it is connected, and local subscriptions are mirrored remotely. Publishing prefers the
 * remote client and falls back to the local server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Torverex.DistributedData.NetCore.Properties;
using Torverex.Fundamentals;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Fundamentals.Information;
using Torverex.Fundamentals.Timing;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MQTTnet;
using MQTTnet.Client.Connecting;
using MQTTnet.Client.Disconnecting;
using MQTTnet.Client.Options;
using MQTTnet.Client.Publishing;
using MQTTnet.Client.Receiving;
using MQTTnet.Extensions.ManagedClient;
using MQTTnet.Protocol;
using MQTTnet.Server;

namespace Torverex.DistributedData.NetCore
{
  [SingletonService(typeof(IMqttAccessor))]
  internal sealed class MqttAccessor : IMqttAccessor, IDisposable, IApplicationMessagePublisher, IMqttApplicationMessageReceivedHandler, IMqttServerApplicationMessageInterceptor
  {
    private static readonly byte[] _key = new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d, 0x0e, 0x0f };
    private static readonly byte[] _salt = new byte[] { 0x0f, 0x0e, 0x0d, 0x0c, 0x0b, 0x0a, 0x09, 0x08, 0x07, 0x06, 0x05, 0x04, 0x03, 0x02, 0x01, 0x00 };
    /// <summary>
    /// Added to _startupTime and compared with HighResolutionCounter.ClockMicroseconds, so it is in
    /// the same units as that counter: 200 * 1000000 = 200,000,000.
    /// </summary>
    private const long StartupLogGracePeriod = 200 * 1000000;

    private readonly IDisposable _dataHubClientOptionsReloadToken;
    private readonly IMqttServer _localMqttServer;
    private readonly ILogger _logger;
    private readonly IManagedMqttClient _managedMqttClient;
    private readonly IDisposable _mqttOptionsReloadToken;
    /// <summary>
    /// Created with a count of one, so at most one SetupClient run rebuilds the client at a time.
    /// </summary>
    private readonly SemaphoreSlim _mqttSetupSemaphore;
    private readonly long _startupTime;
    private MqttOptions.RemoteBrokerOptions _currentRemoteBrokerOptions;
    private DataHubClientOptions _dataHubClientOptions;
    private MqttOptions _mqttOptions;

    /// <summary>
    /// Suppresses repeated connection-failure logs: set by each failure and cleared by OnConnected.
    /// </summary>
    private bool _lastConnectionFailed = false;
    private bool _logGracePeriodPassed = false;

    public MqttAccessor(ILoggerFactory loggerFactory, IInstanceInformationProvider instanceInformationProvider,
      IEnumerable<IMqttServer> mqttServer, IOptionsMonitor<MqttOptions> mqttOptions,
      IOptionsMonitor<DataHubClientOptions> dataHubClientOptions)
    {
      _logger = loggerFactory.CreateLogger(Resources.Mqtt_Logger);
      _mqttSetupSemaphore = new SemaphoreSlim(1, 1);
      _localMqttServer = mqttServer.FirstOrDefault();
      _managedMqttClient = new MqttFactory().CreateManagedMqttClient();
      _managedMqttClient.ConnectedHandler = new MqttClientConnectedHandlerDelegate(OnConnected);
      _managedMqttClient.DisconnectedHandler = new MqttClientDisconnectedHandlerDelegate(OnDisconnected);
      _managedMqttClient.ConnectingFailedHandler = new ConnectingFailedHandlerDelegate(OnConnectingFailed);
      _startupTime = HighResolutionCounter.ClockMicroseconds;
      // The topic is "instances/{InstanceId}/" plus the lowercased entry assembly name, falling
      // back to the executing assembly name and then to "unknown_type"; SetupClient appends
      // "/status" to it for the will message.
      InstanceInformationTopic = $"instances/{instanceInformationProvider.InstanceId}/" +
                                 (Assembly.GetEntryAssembly()?.GetName().Name?.ToLowerInvariant() ??
                                  Assembly.GetExecutingAssembly().GetName().Name?.ToLowerInvariant() ??
                                  "unknown_type");

      // Only the first registered server is used, and bridging is set up only if one exists;
      // otherwise remote messages go straight to ApplicationMessageReceived.
      if (_localMqttServer is not null)
      {
        // Remote messages are republished into the local server rather than raised directly, so
        // they reach local subscribers and then this class through the server's received handler.
        _managedMqttClient.ApplicationMessageReceivedHandler = new RemoteServerMessageForwarder(this);
        _localMqttServer.ApplicationMessageReceivedHandler = this;
        _localMqttServer.ClientSubscribedTopicHandler = new MqttServerClientSubscribedHandlerDelegate(OnClientSubscribedTopic);
        _localMqttServer.ClientUnsubscribedTopicHandler = new MqttServerClientUnsubscribedTopicHandlerDelegate(OnClientUnsubscribedTopic);
      }
      else
      {
        _managedMqttClient.ApplicationMessageReceivedHandler = this;
      }

      // Reload handlers are registered before the current values are read, so a change made in
      // between still triggers SetupClient.
      _mqttOptionsReloadToken = mqttOptions.OnChange(ReloadOptions);
      _mqttOptions = mqttOptions.CurrentValue;
      _dataHubClientOptionsReloadToken = dataHubClientOptions.OnChange(ReloadOptions);
      _dataHubClientOptions = dataHubClientOptions.CurrentValue;
      MqttLocalServerMessageForwarder.Interceptor = this;

      SetupClient();
    }

    public void Dispose()
    {
      // Reload tokens are disposed first so no option change can start a new setup on the client
      // being disposed.
      _mqttOptionsReloadToken?.Dispose();
      _dataHubClientOptionsReloadToken?.Dispose();
      _managedMqttClient.Dispose();
      _mqttSetupSemaphore.Dispose();
    }

    public Task<MqttClientPublishResult> PublishAsync(MqttApplicationMessage applicationMessage, CancellationToken cancellationToken)
    {
      // The remote broker takes priority while connected; the local server is used only as a
      // fallback.
      if (_managedMqttClient.IsConnected)
      {
        return _managedMqttClient.PublishAsync(applicationMessage, cancellationToken);
      }

      return _localMqttServer is not null
        ? _localMqttServer.PublishAsync(applicationMessage, cancellationToken)
        : Task.FromResult(new MqttClientPublishResult { ReasonCode = MqttClientPublishReasonCode.UnspecifiedError });
    }

    /// <summary>
    /// True whenever a local server exists, even while the remote broker is unreachable.
    /// </summary>
    public bool IsAvailable => _localMqttServer is not null || _managedMqttClient.IsConnected;

    public event EventHandler<MqttApplicationMessageReceivedEventArgs> ApplicationMessageReceived;

    public Task SubscribeAsync(params MqttTopicFilter[] topicFilters)
    {
      return SubscribeAsync((IEnumerable<MqttTopicFilter>)topicFilters);
    }

    public string InstanceInformationTopic { get; }

    public async Task SubscribeAsync(IEnumerable<MqttTopicFilter> topicFilters)
    {
      var topicFilterArray = topicFilters.ToArray();
      // The subscription is added on the local server for its own client id, and the returned task
      // is not awaited; only the remote subscription is awaited.
      _localMqttServer?.SubscribeAsync(_localMqttServer.Options.ClientId, topicFilterArray);
      await _managedMqttClient.SubscribeAsync(topicFilterArray);
    }

    public Task UnsubscribeAsync(params string[] topics)
    {
      return UnsubscribeAsync((IEnumerable<string>)topics);
    }

    public async Task UnsubscribeAsync(IEnumerable<string> topics)
    {
      var topicFilterArray = topics.ToArray();
      _localMqttServer?.UnsubscribeAsync(_localMqttServer.Options.ClientId, topicFilterArray);
      await _managedMqttClient.UnsubscribeAsync(topicFilterArray);
    }

    public Task InterceptApplicationMessagePublishAsync(MqttApplicationMessageInterceptorContext context)
    {
      // Publishes from the local server's own client id stay local, which keeps messages
      // republished from the remote broker from being sent back to it.
      if (!context.ClientId.Equals(_localMqttServer.Options.ClientId, StringComparison.Ordinal) &&
          _managedMqttClient.IsConnected)
      {
        // Rejecting the publish locally and sending it to the remote broker instead means local
        // subscribers receive it only if the remote broker returns it through a subscription.
        context.AcceptPublish = false;
        return _managedMqttClient.PublishAsync(context.ApplicationMessage, CancellationToken.None);
      }

      return Task.CompletedTask;
    }

    public Task HandleApplicationMessageReceivedAsync(MqttApplicationMessageReceivedEventArgs eventArgs)
    {
      // Subscribers run on the thread pool, and the returned task completes when every handler has
      // returned.
      return Task.Run(() => ApplicationMessageReceived?.Invoke(this, eventArgs));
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

    private void OnConnected(MqttClientConnectedEventArgs e)
    {
      _lastConnectionFailed = false;
      _logger.LogInformation(Resources.MqttClientConnected, _currentRemoteBrokerOptions?.Host);
    }

    private void OnDisconnected(MqttClientDisconnectedEventArgs e)
    {
      if (e.ClientWasConnected)
      {
        _logger.LogInformation(Resources.MqttClientDisconnected);
      }
    }

    private void OnConnectingFailed(ManagedProcessFailedEventArgs e)
    {
      // Works on copies so the shared flag can be marked failed at once while the logging decision
      // still uses the earlier state.
      var lastConnectionFailed = _lastConnectionFailed;
      var logGracePeriodPassed = _logGracePeriodPassed;
      _lastConnectionFailed = true;

      if (!_logGracePeriodPassed)
      {
        // Until the counter passes _startupTime + StartupLogGracePeriod, failures are never
        // logged; this is checked only until it first becomes true.
        logGracePeriodPassed = _logGracePeriodPassed = _startupTime + StartupLogGracePeriod < HighResolutionCounter.ClockMicroseconds;

        if (_logGracePeriodPassed)
        {
          // The first failure after the grace period is logged even if earlier failures were
          // suppressed during it.
          lastConnectionFailed = false;
        }
      }

      // Logs only the first failure of a run. Example: after a connection, three failed retries
      // log once, and nothing more is logged until OnConnected clears the flag and a failure
      // follows.
      if (!lastConnectionFailed && logGracePeriodPassed)
      {
        _logger.LogError(Resources.MqttClientConnectingFailed, e.Exception.Message);
      }
    }

    private void OnClientSubscribedTopic(MqttServerClientSubscribedTopicEventArgs e)
    {
      // Mirrors each local client's subscription on the remote broker so matching remote messages
      // are forwarded to the local server.
      _managedMqttClient.SubscribeAsync(e.TopicFilter);
    }

    private void OnClientUnsubscribedTopic(MqttServerClientUnsubscribedTopicEventArgs e)
    {
      _managedMqttClient.UnsubscribeAsync(e.TopicFilter);
    }

    private void SetupClient()
    {
      Task.Run(async () =>
      {
        // Waiting with a zero timeout makes a call that arrives while another setup holds the
        // semaphore return at once without doing anything.
        if (!await _mqttSetupSemaphore.WaitAsync(0))
        {
          return;
        }

        try
        {
          var newOptions = _mqttOptions.RemoteBroker;

          // A RemoteBroker without a host counts as unset, and settings are then built from
          // DataHubClientOptions.Server, if present.
          if (string.IsNullOrEmpty(newOptions?.Host))
          {
            newOptions = null;

            if (!string.IsNullOrEmpty(_dataHubClientOptions?.Server))
            {
              var dataHubUri = new Uri(_dataHubClientOptions.Server);
              newOptions = new MqttOptions.RemoteBrokerOptions
              {
                Host = dataHubUri.Scheme + "://" + dataHubUri.Authority + "/mqtt",
                UseWebSockets = true,
                UseTls = _dataHubClientOptions.Server.StartsWith("https://", StringComparison.Ordinal) ||
                         _dataHubClientOptions.Server.StartsWith("wss://", StringComparison.Ordinal),
                UserName = _dataHubClientOptions.UserName,
                Password = _dataHubClientOptions.Password,
                IgnoreInvalidServerCertificates = _dataHubClientOptions.IgnoreInvalidServerCertificates
              };
            }
          }

          // Unchanged settings leave the running client connected instead of restarting it.
          if (MqttOptions.RemoteBrokerOptions.Equals(newOptions, _currentRemoteBrokerOptions))
          {
            return;
          }

          // The client is stopped before the new settings are stored; with no settings it stays
          // stopped.
          await _managedMqttClient.StopAsync();
          _currentRemoteBrokerOptions = newOptions;

          if (newOptions is null)
          {
            return;
          }

          var clientOptionsBuilder = new MqttClientOptionsBuilder();

          if (newOptions.UseWebSockets)
          {
            clientOptionsBuilder.WithWebSocketServer(newOptions.Host);
          }
          else
          {
            clientOptionsBuilder.WithTcpServer(newOptions.Host, newOptions.TcpPort);
          }

          if (newOptions.UseTls)
          {
            if (newOptions.IgnoreInvalidServerCertificates)
            {
              clientOptionsBuilder.WithTls(new MqttClientOptionsBuilderTlsParameters
              {
                UseTls = true,
                CertificateValidationHandler = _ => true
              });
            }
            else
            {
              clientOptionsBuilder.WithTls();
            }
          }

          // Credentials are set only when both the user name and the password are non-empty.
          if (!string.IsNullOrEmpty(newOptions.UserName) && !string.IsNullOrEmpty(newOptions.Password))
          {
            clientOptionsBuilder.WithCredentials(newOptions.UserName,
              AesEncryption.Decrypt(Convert.FromBase64String(newOptions.Password), _key, _salt));
          }

          // The broker publishes "offline" to the instance status topic if this client disconnects
          // without a clean disconnect.
          clientOptionsBuilder.WithWillMessage(new MqttApplicationMessageBuilder()
            .WithTopic(InstanceInformationTopic + "/status")
            .WithPayload("offline")
            .WithAtLeastOnceQoS()
            .Build());

          // Retries the connection every 5 seconds and queues up to 10,000 unsent messages; once
          // full, the oldest queued message is dropped.
          var managedClientOptionsBuilder = new ManagedMqttClientOptionsBuilder()
            .WithAutoReconnectDelay(TimeSpan.FromSeconds(5))
            .WithMaxPendingMessages(10000)
            .WithPendingMessagesOverflowStrategy(MqttPendingMessagesOverflowStrategy.DropOldestQueuedMessage)
            .WithClientOptions(clientOptionsBuilder.Build());
          var managedClientOptions = managedClientOptionsBuilder.Build();

          _logger.LogInformation(Resources.MqttClientConnecting, newOptions.Host);
          await _managedMqttClient.StartAsync(managedClientOptions);
        }
        finally
        {
          _mqttSetupSemaphore.Release();
        }
      });
    }

    private sealed class RemoteServerMessageForwarder : IMqttApplicationMessageReceivedHandler
    {
      private readonly MqttAccessor _parent;

      public RemoteServerMessageForwarder(MqttAccessor parent)
      {
        _parent = parent;
      }

      public Task HandleApplicationMessageReceivedAsync(MqttApplicationMessageReceivedEventArgs eventArgs)
      {
        // Republishes remote messages into the local server, where subscribers, including this
        // class's own subscriptions, receive them.
        return _parent._localMqttServer.PublishAsync(eventArgs.ApplicationMessage);
      }
    }
  }
}
