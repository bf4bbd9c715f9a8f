/*
 * Keeps locally registered distributed repositories in step with a SignalR hub and relays
 * configuration, log, time-sync and MQTT traffic through it. Hub messages are bound in
 * UpdateConnection to the Notify* handlers, which look up the repository with GetRepository and
 * apply the change with doPublish false. The Publish* methods send local changes to the hub while
 * connected and otherwise apply them straight to the repository. The connection field holds the
 * live HubConnection and its URL, and UpdateConnection, the Closed handler and
 * RestartConnectionAsync tear it down and rebuild it with 5-second pauses. Time-sync replies are
 * averaged into HighResolutionCounter.Offset.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Torverex.DistributedData;
using Torverex.DistributedData.NetCore;
using Torverex.DistributedData.NetCore.Properties;
using Torverex.Fundamentals;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Fundamentals.Information;
using Torverex.Fundamentals.Timing;

namespace RemoteDataHub {
#nullable enable
  /// <summary>
  /// Represents a distributed data hub that is linked with a ASP.NET Core SignalR backend.
  /// </summary>
  [SingletonService(typeof(InstanceRepositoryPool))]
  [RequireOption("DataHubClient", null)]
  internal sealed partial class DataHubClient : DataHubClientBase {
    /// <summary>
    /// Static AES key and IV that RequestAccessTokenAsync passes to AesEncryption.Decrypt to
    /// recover the configured password from its Base64 form.
    /// </summary>
    private static readonly byte[] PasswordKey;
    private static readonly byte[] PasswordIv;
    private readonly IInstanceInformationProvider instanceInformation;
    private readonly IConfiguration configuration;
    private readonly ConfigurationSink? configurationSink;
    private readonly ILogger logger;
    private readonly IDisposable? optionsChangeRegistration;
    private readonly IDisposable? instanceOptionsChangeRegistration;
    private readonly IDisposable? configurationChangeRegistration;
    /// <summary>
    /// Periodic timer whose elapsed handler, OnOnlineTimerElapsed, re-announces this instance with
    /// isNewlyConnected false.
    /// </summary>
    private readonly System.Timers.Timer onlineTimer;
    /// <summary>
    /// Periodic timer whose elapsed handler, OnTimeSyncTimerElapsed, sends a numbered time-sync
    /// request while connected.
    /// </summary>
    private readonly System.Timers.Timer timeSyncTimer;
    private readonly Version applicationVersion;
    /// <summary>
    /// Key/value pairs sent with every online announcement. It is concurrent because
    /// SetAdditionalInformation can write while AnnounceOnline takes a snapshot.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> additionalInformationValues;
    /// <summary>
    /// Holds at most the 30 latest clock-offset samples, and HighResolutionCounter.Offset is their
    /// average. SynchronizeAsync clears it on each new connection.
    /// </summary>
    private readonly Queue<long> timeOffsets;
    private readonly HttpClient httpClient;
    /// <summary>
    /// Reference point for the startup window: the code treats a moment as past startup once
    /// creationTimestamp + 200000000 is less than ClockMicroseconds.
    /// </summary>
    private readonly long creationTimestamp;
    /// <summary>
    /// Item1 is the server URL the connection was built for and Item2 the hub connection. Both are
    /// null when there is none. Code that detaches the connection swaps in a whole new null tuple,
    /// so readers copy Item2 into a local before use.
    /// </summary>
    private ValueTuple<string?, HubConnection?> connection;
    private bool isEnabled;
    /// <summary>
    /// Incremented before each time-sync request. NotifyTimeSync ignores any reply whose number
    /// differs, so a late answer to an older request is dropped.
    /// </summary>
    private int timeSyncSequenceNumber;
    /// <summary>
    /// Set only by NotifyResynchronizeCompleted and cleared on every disconnect, rebuild or new
    /// synchronization round. It is volatile because hub callbacks and the Closed handler run on
    /// other threads.
    /// </summary>
    private volatile bool isSynchronized;
    private DataHubClientOptions options;
    private InstanceOptions? instanceOptions;
    /// <summary>
    /// True while a failed connection is being retried. It suppresses the "connecting" log line and
    /// repeated failure errors, and SynchronizeAsync clears it after a successful start.
    /// </summary>
    private bool isRetrying;
    /// <summary>
    /// Latched once the startup window has passed, so the time comparison in RestartConnectionAsync
    /// stops being made.
    /// </summary>
    private bool startupPeriodElapsed;

    static DataHubClient() {
      PasswordKey = new byte[16];
      PasswordIv = new byte[16];
    }


    /// <summary>
    /// Both the configured option and the local flag must be true. Setting the flag calls
    /// UpdateConnection at once, so assigning false closes the connection synchronously and
    /// assigning true builds one if none exists.
    /// </summary>
    public override bool IsEnabled {
      get {
        return (this.options.IsEnabled && this.isEnabled);
      } set {
        this.isEnabled = value;
        this.UpdateConnection();
      }
    }

    public override bool IsConnected {
      get {
        // Item2 is read once into a local, so a concurrent swap of the tuple cannot null it
        // between the check and the State read. No connection counts as not connected.
        var n = this.connection.Item2;

        return (((n)?.State == HubConnectionState.Connected));
      }
    }

    public override bool IsSynchronized {
      get {
        // The flag alone is not enough, since a dropped connection may leave it set until the
        // Closed handler runs.
        return ((this.IsConnected && this.isSynchronized));
      }
    }


    public override string BackendName {
      get {
        return (this.options.Server);
      }
    }

    public override Task NotifyInstanceOnline(bool isNewlyConnected, Guid instanceId, string? instanceName, string? ipAddress, string instanceType, string? environmentName, Version? version, Dictionary<string, string>? additionalInformation) {
      // Each handler calls the base implementation first and then does its own work.
      base.NotifyInstanceOnline(isNewlyConnected, instanceId, instanceName, ipAddress, instanceType, environmentName, version, additionalInformation);

      // The log line is written only for the first announcement of a connection, and never for
      // this instance's own echo. Any announcement whose id or type differs from this instance is
      // logged. The event below is raised for every announcement.
      if ((isNewlyConnected)) {
        if (((instanceId != this.InstanceId) || (instanceType != this.InstanceType))) {
          this.logger.LogInformation((Resources.DataHubClient_InstanceConnected), instanceType, environmentName, version, instanceName, ipAddress);
        }
      }

      this.OnClientOnlineInformationReceived(new DataHubClientOnlineEventArgs(isNewlyConnected, instanceId, instanceName, ipAddress, instanceType, environmentName, version, additionalInformation));
      return Task.CompletedTask;
    }

    public override Task NotifyInstanceLogEntry(Guid instanceId, string instanceType, DistributedDataLogLevel logLevel, DateTime timestamp, string categoryName, string threadInfo, string message) {
      base.NotifyInstanceLogEntry(instanceId, instanceType, logLevel, timestamp, categoryName, threadInfo, message);
      this.OnRemoteLogMessageReceived(instanceId, instanceType, logLevel, categoryName, threadInfo, message);
      return Task.CompletedTask;
    }

    /// <summary>
    /// Offset estimate, for example: the request left at client time C=1000, the server stamped
    /// S=1600 and the reply arrives at 1400. Half the round trip is t=(1400-1000)/2=200, so the
    /// sample is (1600-1000)-200=400. The average over the queue is then truncated to a long.
    /// </summary>
    public override Task NotifyTimeSync(int sequenceNumber, long requestClientTimestamp, long requestServerTimestamp) {
      base.NotifyTimeSync(sequenceNumber, requestClientTimestamp, requestServerTimestamp);

      if ((this.timeSyncSequenceNumber == sequenceNumber)) {
        var t = ((HighResolutionCounter.ClockMicroseconds - requestClientTimestamp) / 2);
        this.timeOffsets.Enqueue((((requestServerTimestamp - requestClientTimestamp) - t)));
      // Caps the sample window at 30: the 31st enqueue drops the oldest sample.
      if ((timeOffsets.Count > 30)) {
          this.timeOffsets.Dequeue();
        }

        HighResolutionCounter.Offset = (long)(Enumerable.Average(timeOffsets));
      }

      return Task.CompletedTask;
    }

    public override Task NotifyConfigureInstance(Guid targetInstance, string? instanceType, string? optionKey, bool asList, string?[]? values) {
      base.NotifyConfigureInstance(targetInstance, instanceType, optionKey, asList, values);

        var cfgService = this.configurationSink;

      // Applies only when a configuration sink exists and a key is given. The target must be this
      // instance or Guid.Empty, which acts as "any instance". An empty type matches every type.
      if (((cfgService != null) && !String.IsNullOrEmpty(optionKey))) {
        if (((targetInstance == Guid.Empty) || (targetInstance == this.InstanceId))) {
          if (((String.IsNullOrEmpty(instanceType) || (instanceType == this.InstanceType)))) {
            cfgService.UpdateFromPool(((String?)optionKey), asList, values);
          }
        }
      }

      return Task.CompletedTask;
    }

    public override Task NotifyResetInstanceConfiguration(Guid targetInstance, string instanceType) {
      base.NotifyResetInstanceConfiguration(targetInstance, instanceType);

        var cfgService = this.configurationSink;

      // Same targeting rules as NotifyConfigureInstance, but with no key check, since the whole
      // configuration is reset.
      if ((cfgService != null)) {
        if (((targetInstance == Guid.Empty) || (targetInstance == this.InstanceId))) {
          if (((String.IsNullOrEmpty(instanceType) || (instanceType == this.InstanceType)))) {
            cfgService.ResetFromPool();
          }
        }
      }

      return Task.CompletedTask;
    }

    public override Task NotifyStartBulkUpdate(string repositoryName, int version) {
      base.NotifyStartBulkUpdate(repositoryName, version);

      // Bulk markers are ignored for repositories that enforce local object lifetime. Those
      // repositories run their own bulk update from PublishStartBulkUpdate and
      // PublishEndBulkUpdate instead.
      var distributedRepository = this.GetRepository(repositoryName, version);

      if (!(distributedRepository.EnforceLocalObjectLifetime)) {
        distributedRepository.StartBulkUpdateFromPool();
      }

      return Task.CompletedTask;
    }

    public override Task NotifyRepositoryUpdated(string repositoryName, int oldVersion, int newVersion) {
      base.NotifyRepositoryUpdated(repositoryName, oldVersion, newVersion);

      // The repository is looked up under the old version. If it refuses the transition,
      // NotifyRepositoryInconsistency logs the message and forces a full reconnect.
      if (!(this.GetRepository(repositoryName, oldVersion).AcceptRepositoryUpdate(oldVersion, newVersion))

      ) {
        this.NotifyRepositoryInconsistency(((String)(String)String.Format((Resources.RepositoryInconsistency_VersionMismatch), repositoryName))

        );
      }

      return Task.CompletedTask;
    }

    public override Task NotifyCreateObject(string repositoryName, int version, string objectType, string objectIdentifier) {
      base.NotifyCreateObject(repositoryName, version, objectType, objectIdentifier);
      // doPublish false applies the change from the hub to the local repository only.
      this.GetRepository(repositoryName, version).CreateObjectFromPool(objectType, objectIdentifier, doPublish: false);
      return Task.CompletedTask;
    }

    public override Task NotifyResynchronizeObjectList(string repositoryName, int version, bool removeExcessObjects, string?[]? objectTypes, string?[]? objectIdentifiers, byte[]?[]? objectProperties) {
      base.NotifyResynchronizeObjectList(repositoryName, version, removeExcessObjects, objectTypes, objectIdentifiers, objectProperties);

      // The returned task covers the whole resynchronization, so the caller can await it, while
      // the list work runs on the thread pool.
      return (Task.Run(() => {

        var repository = this.GetRepository(repositoryName, version);

        // Repositories that enforce local object lifetime push their own object list in
        // SynchronizeAsync, so the hub's list is not applied to them.
        if (!(repository.EnforceLocalObjectLifetime)

        ) {
          repository.SynchronizeObjectListWithPool(removeExcessObjects, objectTypes, objectIdentifiers, version, objectProperties);
          this.logger.LogDebug((Resources.DataHubClient_RepositorySynchronized), repositoryName);
        }
      }));
    }

    public override Task NotifyMqttMessageReceived(string topic, byte[] payload, string senderId) {
      base.NotifyMqttMessageReceived(topic, payload, senderId);
      var eventArgs = new MqttMessageReceivedEventArgs(topic, payload, senderId);
      this.OnMqttMessageReceived(eventArgs);
      return Task.CompletedTask;
    }

    public override Task RequestEnumerateObjectList(string repositoryName, int version) {
      base.RequestEnumerateObjectList(repositoryName, version);

      // Answers the hub's enumeration request only for repositories that enforce local object
      // lifetime, and only while connected. Other repositories get no reply.
      if (this.IsConnected) {
        var distributedRepository = this.GetRepository(repositoryName, version);

        if (distributedRepository.EnforceLocalObjectLifetime) {
          distributedRepository.EnumerateObjects(out var objectTypes, out var objectIdentifiers, out var objectProperties);

          // The invocation is started but not awaited, so this handler completes at once.
          var n = this.connection.Item2;

          ((n)?.InvokeAsync(StringResolver.x1LRrDs6L2(1122232530 ^ 1122232530), distributedRepository.Name, distributedRepository.Version, objectTypes, objectIdentifiers, objectProperties))
          ;
        }
      }

      return Task.CompletedTask;
    }

    public override Task NotifyResynchronizeCompleted() {
      base.NotifyResynchronizeCompleted();
      // The only place the synchronized flag is set. IsSynchronized becomes true here, once the
      // hub has finished sending the lists requested at the end of SynchronizeAsync.
      this.isSynchronized = true;
      this.logger.LogInformation((Resources.DataHubClient_Synchronized));
      return Task.CompletedTask;
    }

    public override Task NotifyChangeObjectProperty(string repositoryName, int version, string objectIdentifier, string changedProperty, byte[]? newValue) {
      base.NotifyChangeObjectProperty(repositoryName, version, objectIdentifier, changedProperty, newValue);
      this.GetRepository(repositoryName, version).ChangeObjectPropertyFromPool(objectIdentifier, changedProperty, newValue, doPublish: false);
      return Task.CompletedTask;
    }

    public override Task NotifyChangeObjectProperties(string repositoryName, int version, string objectIdentifier, byte[]? changedProperties) {
      base.NotifyChangeObjectProperties(repositoryName, version, objectIdentifier, changedProperties);
      this.GetRepository(repositoryName, version).ChangeObjectPropertiesFromPool(objectIdentifier, changedProperties, doPublish: false);
      return Task.CompletedTask;
    }

    public override Task NotifyInvokeObjectMethod(Guid targetInstance, string repositoryName, int version, string objectIdentifier, string methodName, byte[]? parameters) {
      base.NotifyInvokeObjectMethod(targetInstance, repositoryName, version, objectIdentifier, methodName, parameters);

      // The method runs when the message targets this instance or carries Guid.Empty. Task.Run
      // lets the hub handler return without waiting for the invoked method.
      if (((targetInstance == Guid.Empty) || (targetInstance == this.InstanceId))) {
        Task.Run(() => {

          this.GetRepository(repositoryName, version).InvokeObjectMethodFromPool(objectIdentifier, methodName, parameters);
        })
        ;
      }

      return Task.CompletedTask;
    }

    public override Task NotifyInvokeRepositoryMethod(Guid targetInstance, string repositoryName, int version, string methodName, byte[]? parameters) {

      base.NotifyInvokeRepositoryMethod(targetInstance, repositoryName, version, methodName, parameters);

      // Same targeting and thread-pool handoff as NotifyInvokeObjectMethod, applied to a
      // repository-level method.
      if (((targetInstance == Guid.Empty) || (targetInstance == this.InstanceId))) {
        Task.Run(() => {

          this.GetRepository(repositoryName, version).InvokeRepositoryMethodFromPool(methodName, parameters);
        });
      }

      return Task.CompletedTask;
    }

    public override Task NotifyDeleteObject(string repositoryName, int version, string objectIdentifier) {
      base.NotifyDeleteObject(repositoryName, version, objectIdentifier);
      this.GetRepository(repositoryName, version).DeleteObjectFromPool(objectIdentifier, doPublish: false);
      return Task.CompletedTask;
    }

    public override Task NotifyClearRepository(string repositoryName, int version) {
      base.NotifyClearRepository(repositoryName, version);
      this.GetRepository(repositoryName, version).ClearRepositoryFromPool(doPublish: false);
      return Task.CompletedTask;
    }

    public override Task NotifyEndBulkUpdate(string repositoryName, int version) {
      base.NotifyEndBulkUpdate(repositoryName, version);

      var distributedRepository = this.GetRepository(repositoryName, version);

      // Mirrors NotifyStartBulkUpdate, so a repository that skipped the start marker also skips
      // this end marker.
      if (!(distributedRepository.EnforceLocalObjectLifetime)) {
        distributedRepository.EndBulkUpdateFromPool();
      }

      return Task.CompletedTask;
    }


    public override void PublishConfigureInstance(Guid targetInstance, string? instanceType, string? optionKey, bool asList, string?[]? values) {
      base.PublishConfigureInstance(targetInstance, instanceType, optionKey, asList, values);

      // While connected, a request aimed anywhere other than exactly this instance and type is
      // sent to the hub and nothing is applied locally. A Guid.Empty target counts as "elsewhere"
      // here because it never equals InstanceId. Otherwise the change is applied locally under the
      // same rules as NotifyConfigureInstance.
      if ((this.IsConnected)

      ) {
        if (((targetInstance != this.InstanceId) || (instanceType != this.InstanceType)

        )) {
  
          // The call is not awaited, so the method returns before the hub receives it.
          var n = this.connection.Item2;

          ((n)?.InvokeAsync(StringResolver.x1LRrDs6L2(-338711790 ^ -338711774), targetInstance, instanceType, optionKey, asList, values))
          ;
          return;
        }
      }

        var cfgService = this.configurationSink; 

      if ((cfgService != null) && !String.IsNullOrEmpty(optionKey)) {
        if ((targetInstance == Guid.Empty) || (targetInstance == this.InstanceId)) {
          if (((String.IsNullOrEmpty(instanceType) || (instanceType == this.InstanceType)))) {
            cfgService.UpdateFromPool(((String?)optionKey), asList, values);
          }
        }
      }
    }

    public override void PublishResetInstanceConfiguration(Guid targetInstance, string instanceType) {
      base.PublishResetInstanceConfiguration(targetInstance, instanceType);

      // Same routing as PublishConfigureInstance: a request for another instance or type goes to
      // the hub while connected, and everything else is handled locally.
      if ((this.IsConnected)

        ) {
        if ((targetInstance != this.InstanceId) || (instanceType != this.InstanceType)

        ) {
  
          var n = this.connection.Item2;

          ((n)?.InvokeAsync(StringResolver.x1LRrDs6L2(773382734 ^ 773382698), targetInstance, instanceType))
          ;
          return;
        }
      }

        var cfgService = this.configurationSink;

      if ((cfgService != null)) {
        if ((targetInstance == Guid.Empty) || (targetInstance == this.InstanceId)) {
          if (((String.IsNullOrEmpty(instanceType) || (instanceType == this.InstanceType)))) {
            cfgService.ResetFromPool();
          }
        }
      }
    }

    public override void SetAdditionalInformation(string key, string? value) {
      // A null value removes the key, so the next AnnounceOnline no longer sends it. A non-null
      // value adds or overwrites the entry.
      if ((value != null)) {
        this.additionalInformationValues[key] = value;
      }

      else {
        this.additionalInformationValues.TryRemove(key, out _);
      }
    }

    protected internal override void PublishRequestSynchronizeRepository(DistributedRepository distributedRepository) {
      base.PublishRequestSynchronizeRepository(distributedRepository);

      // When disconnected, nothing is sent and the request is dropped. After a reconnect,
      // SynchronizeAsync runs its own full synchronization round.
      if (this.IsConnected)

      {
        var n = this.connection.Item2;

        ((n)?.InvokeAsync(StringResolver.x1LRrDs6L2(1317035463 ^ 943113225 ^ 1991678308), distributedRepository.Name, distributedRepository.Version))
        ;
      }
    }

    protected internal override void PublishStartBulkUpdate(DistributedRepository distributedRepository) {
      base.PublishStartBulkUpdate(distributedRepository);

      // The pattern shared by the Publish* repository methods: while connected, a repository that
      // enforces local object lifetime applies the change at once with doPublish true, and the
      // call then goes to the hub. Other repositories are not changed here but through the
      // matching Notify* handler. When disconnected, the change is applied locally in every case.
      if (this.IsConnected)

      {
        if (distributedRepository.EnforceLocalObjectLifetime) {
          distributedRepository.StartBulkUpdateFromPool();
        }


        var n = this.connection.Item2;

        ((n)?.InvokeAsync(StringResolver.x1LRrDs6L2(423009980 ^ 423009866), distributedRepository.Name, distributedRepository.Version))
        ;
      }

      else {
        distributedRepository.StartBulkUpdateFromPool();
      }
    }

    protected internal override void PublishRepositoryUpdated(DistributedRepository distributedRepository, int oldVersion, int newVersion) {
      base.PublishRepositoryUpdated(distributedRepository, oldVersion, newVersion);

      // Only a connected client reports version changes; when disconnected nothing is recorded for
      // later.
      if (this.IsConnected)

      {
        var n = this.connection.Item2;

        ((n)?.InvokeAsync(StringResolver.x1LRrDs6L2(391636223 ^ 391636441), distributedRepository.Name, oldVersion, newVersion))
        ;
      }
    }

    protected internal override void PublishCreateObject(DistributedRepository distributedRepository, string objectType, string objectIdentifier) {
      base.PublishCreateObject(distributedRepository, objectType, objectIdentifier);

      // Create follows the shared pattern: local-lifetime repositories create the object before
      // the hub call. Without a connection every repository creates it directly.
      if (this.IsConnected)

      {
        if (distributedRepository.EnforceLocalObjectLifetime) {
          distributedRepository.CreateObjectFromPool(objectType, objectIdentifier, doPublish: true);
        }


        var n = this.connection.Item2;

        ((n)?.InvokeAsync(StringResolver.x1LRrDs6L2(unchecked(-482700127 - -919682066) ^ 436982249), distributedRepository.Name, distributedRepository.Version, objectType, objectIdentifier))
        ;
      }

      else {
        distributedRepository.CreateObjectFromPool(objectType, objectIdentifier, doPublish: true);
      }
    }

    protected internal override void PublishChangeObjectProperty(DistributedRepository distributedRepository, string objectIdentifier, string changedProperty, byte[]? newValue) {
      base.PublishChangeObjectProperty(distributedRepository, objectIdentifier, changedProperty, newValue);

      if (this.IsConnected)

      {
        if (distributedRepository.EnforceLocalObjectLifetime) {
          distributedRepository.ChangeObjectPropertyFromPool(objectIdentifier, changedProperty, newValue, doPublish: true);
        }


        var n = this.connection.Item2;

        ((n)?.InvokeAsync(StringResolver.x1LRrDs6L2(unchecked(266912112 + -28324417) ^ 238587563), distributedRepository.Name, distributedRepository.Version, objectIdentifier, changedProperty, newValue))
        ;
      }

      else {
        distributedRepository.ChangeObjectPropertyFromPool(objectIdentifier, changedProperty, newValue, doPublish: true);
      }
    }

    protected internal override void PublishChangeObjectProperties(DistributedRepository distributedRepository, string objectIdentifier, byte[]? changedProperties) {
      base.PublishChangeObjectProperties(distributedRepository, objectIdentifier, changedProperties);

      if (this.IsConnected)

      {
        if (distributedRepository.EnforceLocalObjectLifetime) {
          distributedRepository.ChangeObjectPropertiesFromPool(objectIdentifier, changedProperties, doPublish: true);
        }


        var n = this.connection.Item2;

        ((n)?.InvokeAsync(StringResolver.x1LRrDs6L2(-999275024 << 3 ^ 595734078), distributedRepository.Name, distributedRepository.Version, objectIdentifier, changedProperties))
        ;
      }

      else {
        distributedRepository.ChangeObjectPropertiesFromPool(objectIdentifier, changedProperties, doPublish: true);
      }
    }

    protected internal override void PublishInvokeObjectMethod(Guid targetInstance, DistributedRepository distributedRepository, string objectIdentifier, string methodName, byte[]? parameters) {
      base.PublishInvokeObjectMethod(targetInstance, distributedRepository, objectIdentifier, methodName, parameters);

      // A call aimed at this very instance never goes through the hub and is invoked locally
      // below. Calls to another instance, or to Guid.Empty, are forwarded while connected.
      if ((this.IsConnected && (targetInstance != this.InstanceId)))

      {
        if (distributedRepository.EnforceLocalObjectLifetime) {
          distributedRepository.InvokeObjectMethodFromPool(objectIdentifier, methodName, parameters);
        }


        var n = this.connection.Item2;

        ((n)?.InvokeAsync(StringResolver.x1LRrDs6L2(737107883 << 1 ^ 1474215594), targetInstance, distributedRepository.Name, distributedRepository.Version, objectIdentifier, methodName, parameters))
        ;
      }

      else {
        distributedRepository.InvokeObjectMethodFromPool(objectIdentifier, methodName, parameters);
      }
    }

    protected internal override void PublishInvokeRepositoryMethod(Guid targetInstance, DistributedRepository distributedRepository, string methodName, byte[]? parameters) {
      base.PublishInvokeRepositoryMethod(targetInstance, distributedRepository, methodName, parameters);

      // Same routing as PublishInvokeObjectMethod, applied to a repository-level method.
      if ((this.IsConnected && (targetInstance != this.InstanceId)))

      {
        if (distributedRepository.EnforceLocalObjectLifetime) {
          distributedRepository.InvokeRepositoryMethodFromPool(methodName, parameters);
        }


        var n = this.connection.Item2;

        ((n)?.InvokeAsync(StringResolver.x1LRrDs6L2(773382734 ^ 773382268), targetInstance, distributedRepository.Name, distributedRepository.Version, methodName, parameters))
        ;
      }

      else {
        distributedRepository.InvokeRepositoryMethodFromPool(methodName, parameters);
      }
    }

    /// <summary>
    /// The change is sent or applied on the same terms as the other repository publishers.
    /// </summary>
    protected internal override void PublishDeleteObject(DistributedRepository distributedRepository, string objectIdentifier) {
      base.PublishDeleteObject(distributedRepository, objectIdentifier);

      if (this.IsConnected)

      {
        if (distributedRepository.EnforceLocalObjectLifetime) {
          distributedRepository.DeleteObjectFromPool(objectIdentifier, doPublish: true);
        }


        var n = this.connection.Item2;

        ((n)?.InvokeAsync(StringResolver.x1LRrDs6L2(~1161544052 ^ -1161544453), distributedRepository.Name, distributedRepository.Version, objectIdentifier))
        ;
      }

      else {
        distributedRepository.DeleteObjectFromPool(objectIdentifier, doPublish: true);
      }
    }

    protected internal override void PublishClearRepository(DistributedRepository distributedRepository) {
      base.PublishClearRepository(distributedRepository);

      if (this.IsConnected)

      {
        if (distributedRepository.EnforceLocalObjectLifetime) {
          distributedRepository.ClearRepositoryFromPool(doPublish: true);
        }


        var n = this.connection.Item2;

        ((n)?.InvokeAsync(StringResolver.x1LRrDs6L2(unchecked(266912112 + -28324417) ^ 238587317), distributedRepository.Name, distributedRepository.Version))
        ;
      }

      else {
        distributedRepository.ClearRepositoryFromPool(doPublish: true);
      }
    }

    protected internal override void PublishEndBulkUpdate(DistributedRepository distributedRepository) {
      base.PublishEndBulkUpdate(distributedRepository);

      if (this.IsConnected)

      {
        if (distributedRepository.EnforceLocalObjectLifetime) {
          distributedRepository.EndBulkUpdateFromPool();
        }


        var n = this.connection.Item2;

        ((n)?.InvokeAsync(StringResolver.x1LRrDs6L2(-999275024 << 3 ^ 595733834), distributedRepository.Name, distributedRepository.Version))
        ;
      }

      else {
        distributedRepository.EndBulkUpdateFromPool();
      }
    }


    /// <summary>
    /// The subscription update is sent only while connected and is not queued for later.
    /// </summary>
    public override void PublishUpdateMqttSubscription(IEnumerable<string>? topics) {
      if (this.IsConnected) {

        var n = this.connection.Item2;

        ((n)?.InvokeAsync(StringResolver.x1LRrDs6L2(-338711790 ^ -338712092), topics))
        ;
      }
    }

    public override void PublishToMqtt(string topic, byte[] payload) {
      if (this.IsConnected) {

        // SendAsync does not wait for the hub method to complete, unlike the InvokeAsync calls
        // used elsewhere. Messages published while disconnected are dropped.
        var n = this.connection.Item2;

        ((n)?.SendAsync(StringResolver.x1LRrDs6L2(-733089663 ^ -697057531 ^ 37637296), topic, payload))
        ;
      }
    }

    public override void PublishToMqttRetain(string topic, byte[] payload, bool retain) {
      if (this.IsConnected) {

        // Like PublishToMqtt, with the retain flag passed through to the hub.
        var n = this.connection.Item2;

        ((n)?.SendAsync(StringResolver.x1LRrDs6L2(~242190577 ^ -242191276), topic, payload, retain))
        ;
      }
    }

    protected internal override void PublishLogMessage(Guid instanceId, string instanceType, DistributedDataLogLevel logLevel, DateTime timestamp, string categoryName, string threadInfo, string message) {
      base.PublishLogMessage(instanceId, instanceType, logLevel, timestamp, categoryName, threadInfo, message);

      // When disconnected, the entry is raised through the local remote-log event, so subscribers
      // still see this instance's own messages.
      if (this.IsConnected)

      {
        var n = this.connection.Item2;

        ((n)?.SendAsync(StringResolver.x1LRrDs6L2(678888793 ^ 678889173), instanceId, instanceType, logLevel, timestamp, categoryName, threadInfo, message))
        ;
      }

      else {
        this.OnRemoteLogMessageReceived(instanceId, instanceType, logLevel, categoryName, threadInfo, message);
      }
    }

    /// <summary>
    /// Toggling the property off and on first disposes the connection and then builds a fresh one.
    /// The fresh connection reruns SynchronizeAsync and rebuilds every repository's state. The
    /// toggle runs on the thread pool because disposing blocks.
    /// </summary>
    protected internal override void NotifyRepositoryInconsistency(string message) {
      this.logger.LogError(message);
      Task.Run(() => {
        this.IsEnabled = (false);
        this.IsEnabled = (true);
      });
    }

    protected internal override void ReportCurrentConfiguration(Guid sourceInstance, string? instanceType, Dictionary<string, string> configuration) {
      base.ReportCurrentConfiguration(sourceInstance, instanceType, configuration);

      // Reported only while connected; otherwise the report is dropped.
      if ((this.IsConnected)) {

        var n = this.connection.Item2;

        ((n)?.InvokeAsync(StringResolver.x1LRrDs6L2(~1056747746 ^ -1056748369), sourceInstance, instanceType, configuration))
        ;
      }
    }
    
    protected override void Dispose(bool disposing) {
      // Timers and change registrations are stopped first, so that nothing calls UpdateConnection
      // again after the connection is closed here.
      this.onlineTimer.Dispose();
      this.timeSyncTimer.Dispose();
      this.optionsChangeRegistration?.Dispose();
      this.instanceOptionsChangeRegistration?.Dispose();
      this.configurationChangeRegistration?.Dispose();
      // With the flag false, UpdateConnection only disposes the current connection and builds no
      // new one.
      this.isEnabled = (false);
      this.UpdateConnection();
      // Disposed after the connection, because the access-token provider of the open connection
      // uses this client.
      this.httpClient.Dispose();
      base.Dispose(disposing);
    }



    private void OnOptionsChanged(DataHubClientOptions t) {
      // Logs only on a change from enabled to disabled. The new options are stored before
      // UpdateConnection, which compares them with the current connection's URL.
      if ((!t.IsEnabled && this.IsEnabled)) {
        this.logger.LogInformation((Resources.DataHubClient_Disabled));
      }

      this.options = (t);
      this.UpdateConnection();
    }

    private void OnInstanceOptionsChanged(InstanceOptions options) {
      this.instanceOptions = (options);
    }

    private void SendCurrentConfiguration() {
      if ((this.IsConnected)) {
        // Flattens every configuration key, including section keys that have null values, into one
        // dictionary reported under this instance's id and type.
        var dictionary = new Dictionary<string, string?>();

        foreach ((var key, var value) in this.configuration.AsEnumerable()) {
          dictionary[key] = (value);
        }

        var i = this.connection.Item2;

        ((i)?.InvokeAsync(StringResolver.x1LRrDs6L2(-1476918299 << 3 ^ 1069554842), this.instanceInformation.InstanceId, this.instanceInformation.InstanceType, dictionary))
        ;
      }
    }

    private async Task<string?> RequestAccessTokenAsync(string userName, string password, string? authUrl) {
      // Builds an OAuth2 password-grant form. The stored password is Base64 text that is decrypted
      // here, and both user name and password are URL-escaped.
      var content = new StringContent("grant_type=password&username=" + Uri.EscapeDataString(userName) + "&password=" + Uri.EscapeDataString(AesEncryption.Decrypt(Convert.FromBase64String(password), PasswordKey, PasswordIv)) + "&scope=offline_access", Encoding.UTF8, "application/x-www-form-urlencoded");

      // Any non-success status yields null. A network error, or a body that is not valid JSON,
      // raises an exception to the caller instead.
      var response = await this.httpClient.PostAsync(authUrl, content);

      if ((response.IsSuccessStatusCode)) {
        var str = await response.Content.ReadAsStringAsync();
        using var jsonDocument = JsonDocument.Parse(str);
        // Returns the first top-level "access_token" property that holds a string; any other shape
        // yields null.
        foreach (var jsonProperty in jsonDocument.RootElement.EnumerateObject()) {
          if ((jsonProperty.Name == (string)(String)("access_token")) && (jsonProperty.Value.ValueKind == JsonValueKind.String)) {
            return jsonProperty.Value.GetString();
          }
        }
      }

      return null;
    }

    private void UpdateConnection() {
      // First phase: if the server URL changed or the client is disabled, detach the current
      // connection and dispose it synchronously. For example, moving from server A to B while
      // enabled disposes A here and builds B in the second phase.
      if ((((this.options.Server != this.connection.Item1)) || !this.IsEnabled)) {

        var k = this.connection;
        var oldUrl = k.Item1;
        var hubConnection = k.Item2;

        // The tuple is cleared before disposing, so IsConnected turns false at once and the second
        // phase sees no connection.
        this.connection = new ValueTuple<string?, HubConnection?>(null, null);

        this.isSynchronized = (false);

        if (((hubConnection != null))) {
          this.logger.LogInformation((Resources.DataHubClient_ClosingConnection), oldUrl);
          hubConnection.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }
      }

      // Second phase: build a connection only if enabled and none is present. Calling this again
      // while a connection exists changes nothing.
      if (((this.IsEnabled && (((this.connection.Item2 == null)))))) {
        var newUrl = (this.options.Server);

        var newConnection = new HubConnectionBuilder().WithUrl((string)newUrl, config => {
          // When this option is set, both the HTTP transports and the WebSocket transport accept
          // any server certificate.
          if ((this.options.IgnoreInvalidServerCertificates)) {
            config.HttpMessageHandlerFactory = (handler => {
              if ((handler is HttpClientHandler httpClientHandler)) {
                httpClientHandler.ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator;
              }

              return handler;
            });

            config.WebSocketConfiguration = (webSocketConfig => webSocketConfig.RemoteCertificateValidationCallback = static (o, cert, chain, errors) => true);
          }

          // A token provider is attached only when both user name and password are set. The token
          // URL reuses the server's authority with a rewritten scheme and fixed path strings.
          if (!String.IsNullOrEmpty(this.options.UserName) && !String.IsNullOrEmpty(this.options.Password)) {
            var authUri = new Uri(newUrl, UriKind.Absolute);

            var scheme = authUri.Scheme.Replace(StringResolver.x1LRrDs6L2(1337996176 ^ 1337998278), StringResolver.x1LRrDs6L2(1587135187 << 4 ^ -375642770), StringComparison.OrdinalIgnoreCase);

            // The provider is called whenever the connection needs a token, and it reads the
            // current options each time.
            config.AccessTokenProvider = () => this.RequestAccessTokenAsync(this.options.UserName, this.options.Password, scheme + (string)StringResolver.x1LRrDs6L2(unchecked(-(-1019862228)) ^ 1019860158) + authUri.Authority + (string)StringResolver.x1LRrDs6L2(-1653662015 ^ -1653664791));
          }
        }).AddMessagePackProtocol().Build();

        // If another thread stored a connection first, this one is disposed and the other is kept,
        // so at most one connection is live.
        if ((Interlocked.CompareExchange(ref this.connection.Item2, newConnection, comparand: null) != null)) {
          newConnection.DisposeAsync().AsTask().GetAwaiter().GetResult();
          return;
        }

        // The URL is recorded only after the connection has been claimed, so the next
        // UpdateConnection can detect a server change.
        this.connection.Item1 = (newUrl);

        // Each hub method name is bound to the Notify* handler with the matching parameter list.
        newConnection.On<bool, Guid, string?, string?, string?, string?, Version?, Dictionary<string, string>>(StringResolver.x1LRrDs6L2(-816172068 << 6 ^ -695405334), this.NotifyInstanceOnline);
        newConnection.On<Guid, string, DistributedDataLogLevel, DateTime, string, string, string>(StringResolver.x1LRrDs6L2(-497037227 ^ -497036221), this.NotifyInstanceLogEntry);
        newConnection.On<int, long, long>(StringResolver.x1LRrDs6L2(1100731475 ^ 1100730389), this.NotifyTimeSync);
        newConnection.On<Guid, string?, string?, bool, string?[]?>(StringResolver.x1LRrDs6L2(-1653662015 ^ -1653663065), this.NotifyConfigureInstance);
        newConnection.On<Guid, string>(StringResolver.x1LRrDs6L2(unchecked(-(767462509)) ^ -767461621), this.NotifyResetInstanceConfiguration);
        newConnection.On<string, int>(StringResolver.x1LRrDs6L2(unchecked(-482700127 - -919682066) ^ 436982895), this.NotifyStartBulkUpdate);
        newConnection.On<string, int, int>(StringResolver.x1LRrDs6L2(~242190577 ^ -242191868), this.NotifyRepositoryUpdated);
        newConnection.On<string, int, string, string>(StringResolver.x1LRrDs6L2(1125795684 ^ 1125794392), this.NotifyCreateObject);
        newConnection.On<string, int, bool, string?[]?, string?[]?, byte[]?[]?>(StringResolver.x1LRrDs6L2(-2004751443 ^ -2004750647), this.NotifyResynchronizeObjectList);
        newConnection.On(StringResolver.x1LRrDs6L2(1815406432 ^ -1675174237 ^ -267240351), this.NotifyResynchronizeCompleted);
        newConnection.On<string, int, string, string, byte[]?>(StringResolver.x1LRrDs6L2(-448887059 ^ -448888013), this.NotifyChangeObjectProperty);
        newConnection.On<string, int, string, byte[]?>(StringResolver.x1LRrDs6L2(unchecked(-(939198155)) ^ -939196637), this.NotifyChangeObjectProperties);
        newConnection.On<Guid, string, int, string, string, byte[]?>(StringResolver.x1LRrDs6L2(unchecked(-482700127 - -919682066) ^ 436983521), this.NotifyInvokeObjectMethod);
        newConnection.On<Guid, string, int, string, byte[]?>(StringResolver.x1LRrDs6L2(-1721052704 ^ -1721051290), this.NotifyInvokeRepositoryMethod);
        newConnection.On<string, int, string>(StringResolver.x1LRrDs6L2(unchecked(2139462370 - -1992897760) ^ -162608896), this.NotifyDeleteObject);
        newConnection.On<string, int>(StringResolver.x1LRrDs6L2(-760733749 ^ -760735455), this.NotifyClearRepository);
        newConnection.On<string, int>(StringResolver.x1LRrDs6L2(842133389 ^ 842131605), this.NotifyEndBulkUpdate);
        newConnection.On<string, byte[], string>(StringResolver.x1LRrDs6L2(-69976415 ^ -69977629), this.NotifyMqttMessageReceived);

        newConnection.Closed += exception => {
          // A loss is logged as an error only if the connection had finished synchronizing and the
          // startup window is over. Early drops and drops during synchronization stay quiet.
          var isConnectionLost = (this.isSynchronized && (((this.creationTimestamp + 200000000L) < HighResolutionCounter.ClockMicroseconds)));

          this.isSynchronized = (false);

          // When disabled, the connection was closed on purpose, so no reconnect is attempted.
          if ((this.IsEnabled)) {
            if ((isConnectionLost)) {
              this.logger.LogError((Resources.DataHubClient_ConnectionLost), newUrl, exception is not null and not OperationCanceledException ? exception.Message : String.Empty);
            }

            // Restarts the same connection object after 5 seconds. An ObjectDisposedException
            // means the connection was disposed in the meantime and is ignored. Any other failure
            // goes to RestartConnectionAsync, which builds a new connection.
            Task.Run(async () => {

              await Task.Delay(5 * 1000);

              try {
                await newConnection.StartAsync();
                await SynchronizeAsync(afterFail: true);
              }

              catch (ObjectDisposedException) {
              }

              catch (Exception) {
                await this.RestartConnectionAsync();
              }
            });
          }

          return Task.CompletedTask;
        };

        // During retries the "connecting" line is not repeated on every attempt.
        if ((!this.isRetrying)) {
          this.logger.LogInformation((Resources.DataHubClient_Connecting), newUrl);
        }

        // Starts in the background, and on any failure falls back to RestartConnectionAsync, which
        // waits and rebuilds.
        Task.Run(async () => {

          try {
            await newConnection.StartAsync();
            await SynchronizeAsync(afterFail: false);
          }

          catch (Exception) {
            await this.RestartConnectionAsync();
          }
        });

        // Runs after each successful start. Old time samples are discarded, the instance is
        // announced as newly connected and the retry state is cleared. Local-lifetime repositories
        // push their object lists, a final hub call is invoked, and the configuration is reported.
        // isSynchronized becomes true only when NotifyResynchronizeCompleted arrives.
        async Task SynchronizeAsync(bool afterFail) {
          if ((this.IsConnected)) {
            try {
              this.timeOffsets.Clear();

              this.AnnounceOnline(true);

              this.logger.LogInformation((afterFail ? Resources.DataHubClient_ConnectionRestored : Resources.DataHubClient_Connected), newUrl);

              this.isSynchronized = (false);
              this.isRetrying = (false);

              // Each list is awaited in turn, so the hub receives every local-lifetime repository
              // before the final call below.
              foreach (var repository in this.RegisteredRepositories.Values) {
                if ((repository.EnforceLocalObjectLifetime)) {
                  repository.EnumerateObjects(out var objectTypes1, out var objectIdentifiers1, out var objectProperties1);

                  await newConnection.InvokeAsync(StringResolver.x1LRrDs6L2(unchecked(-732683472 + 1521149642) ^ 788466170), repository.Name, repository.Version, objectTypes1, objectIdentifiers1, objectProperties1);
                }
              }

              await newConnection.InvokeAsync(StringResolver.x1LRrDs6L2(-645026715 ^ -645029299));

              this.SendCurrentConfiguration();
            }

            catch (Exception) {
              await this.RestartConnectionAsync();
            }
          }

          else {
            await this.RestartConnectionAsync();
          }
        }
      }
    }

    private void OnOnlineTimerElapsed(object? sender, ElapsedEventArgs e) {
      this.AnnounceOnline(false);
    }

    private void OnTimeSyncTimerElapsed(object? sender, ElapsedEventArgs e) {
      // Requests are sent only while connected. The sequence number lets NotifyTimeSync match the
      // reply to this request's timestamp.
      if ((this.IsConnected)) {
        this.timeSyncSequenceNumber++;
  
        var i = this.connection.Item2;

        ((i)?.InvokeAsync(StringResolver.x1LRrDs6L2(274025975 >> 1 ^ 137011587), this.timeSyncSequenceNumber, HighResolutionCounter.ClockMicroseconds))
        ;
      }
    }

    private async Task RestartConnectionAsync() {
      // Captures whether a retry was already running, so the failure error below is logged once
      // per outage rather than on every attempt.
      var wasRetrying = (this.isRetrying);
      var hasStartupElapsed = (this.startupPeriodElapsed);

      this.isRetrying = (true);

      // The first failure seen after the startup window latches the flag. It also resets
      // wasRetrying, so that failure is logged even if quiet retries began during startup.
      if ((!this.startupPeriodElapsed)) {
        hasStartupElapsed = this.startupPeriodElapsed = ((this.creationTimestamp + 200000000L) < HighResolutionCounter.ClockMicroseconds);

        if ((this.startupPeriodElapsed)) {
          wasRetrying = (false);
        }
      }

      var k = this.connection;
      var oldUrl = k.Item1;
      var hubConnection = k.Item2;

      // The shared tuple is cleared before disposal, so UpdateConnection below finds no connection
      // and builds a new one.
      this.connection = new ValueTuple<string?, HubConnection?>(null, null);

      if ((hubConnection != null)) {
        // Errors are reported only once the startup window is over and this is the first failure
        // of a retry run.
        if ((!wasRetrying && hasStartupElapsed)) {
          this.logger.LogError((Resources.DataHubClient_ConnectingFailed), oldUrl);
        }

        await hubConnection.DisposeAsync();

        // The 5-second pause between attempts applies only when a connection was actually torn
        // down.
        await Task.Delay(5 * 1000);
      }

      // Rebuilds from the current options. If the client has been disabled in the meantime, no new
      // connection is made.
      this.UpdateConnection();
    }

    private void AnnounceOnline(bool isNewlyConnected) {
      // Sends this instance's identity and version, the environment name (empty when no instance
      // options have arrived) and a copy of the additional information, so later edits do not
      // affect a message already being sent.
      if ((this.IsConnected)) {
  
        var n = this.connection.Item2;

        ((n)?.InvokeAsync(StringResolver.x1LRrDs6L2(~1161544052 ^ -1161545441), isNewlyConnected, base.InstanceId, this.instanceInformation.InstanceName, base.InstanceType, (instanceOptions?.EnvironmentName ?? String.Empty), applicationVersion, new Dictionary<string, string>(additionalInformationValues)))
        ;
      }
    }
  }
}
