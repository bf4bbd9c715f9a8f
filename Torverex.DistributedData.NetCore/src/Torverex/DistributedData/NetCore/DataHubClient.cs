/*
 * Keeps this process connected to a remote SignalR data hub, so that repositories, configuration,
 * log entries and clock offsets are shared with other instances. Publish* methods are called
 * locally and forward changes to the hub when a connection exists; otherwise they apply the change
 * locally. Notify* methods are registered as hub callbacks and apply incoming changes to the
 * matching repository. UpdateConnection owns the single connection in _connection. It tears the
 * connection down when disabled or when the server changes, and builds a new one when needed.
 * Background tasks start the connection, resynchronize, and retry every five seconds after a
 * failure or close.
 */
using System.Collections.Concurrent;
using System.Net.Http.Json;
using System.Net.Security;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Timers;
using Torverex.DistributedData.NetCore.Properties;
using Torverex.Fundamentals;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Fundamentals.Information;
using Torverex.Fundamentals.Timing;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;

namespace Torverex.DistributedData.NetCore;

[SingletonService( typeof(InstanceRepositoryPool) )]
[RequireOption( "DataHubClient" )]
internal sealed class DataHubClient : ServerSideInstanceRepositoryPool
{
    /// <summary>
    /// Compared against HighResolutionCounter.ClockMicroseconds, so 200,000,000 is 200 seconds
    /// after startup. Until then, connection-lost and connecting-failed errors are not logged.
    /// </summary>
    private const long StartupLogGracePeriod = 200_000_000L;

    /// <summary>
    /// Reported to other instances in SendClientInformation; falls back to 1.0 when the entry
    /// assembly or its version is unavailable.
    /// </summary>
    private readonly Version _instanceVersion = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version( 1, 0 );

    /// <summary>
    /// Extra key/value pairs announced with the instance; a copy is taken on every
    /// SendClientInformation, so changes go out at the next announcement.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> _additionalInformation = new();

    private readonly IInstanceInformationProvider _instanceInformationProvider;
    private readonly IConfiguration _configuration;
    /// <summary>
    /// Null when the configuration is not an IConfigurationRoot or has no such provider; remote
    /// configure and reset requests are then ignored.
    /// </summary>
    private readonly DistributedDataConfigurationProvider? _configurationProvider;
    private readonly ILogger _logger;
    private readonly IDisposable? _optionsReloadToken;
    private readonly IDisposable? _instanceOptionsReloadToken;
    private readonly IDisposable? _configurationChangedNotificationToken;
    private readonly System.Timers.Timer _clientNotificationUpdateTimer;
    private readonly System.Timers.Timer _timeSyncTimer;
    private readonly HttpClient _httpClient;
    private readonly long _startupTime;

    /// <summary>
    /// Url records which server the connection was built for, so UpdateConnection can detect a
    /// changed Server option; both parts are cleared together when the connection is dropped.
    /// </summary>
    private (string? Url, HubConnection? Connection) _connection;
    /// <summary>
    /// Runtime switch set through IsEnabled; it is combined with the configured IsEnabled option.
    /// </summary>
    private bool _isEnabled;
    /// <summary>
    /// Incremented per time-sync request; replies carrying an older number are ignored in
    /// NotifyTimeSync.
    /// </summary>
    private int _timeSyncSequenceNumber;
    /// <summary>
    /// Rolling window of at most 30 clock offsets in microseconds, averaged into
    /// HighResolutionCounter.Offset and cleared on each new connection.
    /// </summary>
    private readonly Queue<long> _timeOffsets = new();
    /// <summary>
    /// Set by NotifyResynchronizeCompleted and cleared on connect, close and teardown; volatile
    /// because connection callbacks and property readers run on different threads.
    /// </summary>
    private volatile bool _isSynchronized;
    private DataHubClientOptions _options;
    private InstanceOptions? _instanceOptions;
    /// <summary>
    /// True after a failed attempt, so repeated retries log neither "connecting" nor repeated
    /// failure messages; reset once a connection is synchronized.
    /// </summary>
    private bool _lastConnectionFailed;
    /// <summary>
    /// Latches true once the startup grace period has elapsed, so the clock is not read again on
    /// later failures.
    /// </summary>
    private bool _logGracePeriodPassed;

    public DataHubClient(
        ILoggerFactory loggerFactory,
        IInstanceInformationProvider instanceInformationProvider,
        IConfiguration configuration,
        IOptionsMonitor<DataHubClientOptions> options,
        IOptionsMonitor<InstanceOptions> instanceOptions,
        IEnumerable<IHubContext<DataHub, IDataHubClient>> hubContext
        )
        : base( instanceInformationProvider.InstanceId, instanceInformationProvider.InstanceType, hubContext )
    {
        _instanceInformationProvider = instanceInformationProvider;
        _configuration = configuration;

        // Only the first matching provider is used for remote configuration updates.
        _configurationProvider = (configuration as IConfigurationRoot)?.Providers.OfType<DistributedDataConfigurationProvider>().FirstOrDefault();

        _logger = loggerFactory.CreateLogger( Resources.DataHubClient_Logger );

        // Options are subscribed and read before the HttpClient is built, because its certificate
        // callback reads _options when it runs.
        _optionsReloadToken = options.OnChange( ReloadOptions );
        _options = options.CurrentValue;

        _instanceOptionsReloadToken = instanceOptions.OnChange( ReloadInstanceOptions );
        _instanceOptions = instanceOptions.CurrentValue;

        // The handler is owned by the client (second argument true). The callback reads _options
        // on each validation, so a reload of IgnoreInvalidServerCertificates applies to later
        // requests.
        _httpClient = new HttpClient(
            new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = ( _, _, _, sslPolicyErrors ) => sslPolicyErrors == SslPolicyErrors.None || _options.IgnoreInvalidServerCertificates
            },
            true );

        // Startup timestamp in microseconds, the reference point for StartupLogGracePeriod.
        _startupTime = HighResolutionCounter.ClockMicroseconds;

        if (!_options.IsEnabled)
        {
            _logger.LogInformation( Resources.DataHubClient_Disabled );
        }

        // Each configuration reload sends the full local configuration to the hub while connected.
        _configurationChangedNotificationToken = ChangeToken.OnChange( configuration.GetReloadToken, ReportLocalConfiguration );

        // Runs before the timers exist. Any connection start happens on a background task, so the
        // constructor does not wait for the server.
        UpdateConnection();

        // Re-announces this instance every 60 seconds (60 × 1000 ms).
        _clientNotificationUpdateTimer = new System.Timers.Timer( 60 * TimeSpan.MillisecondsPerSecond );
        _clientNotificationUpdateTimer.Elapsed += HandleClientNotificationUpdateTimerElapsed;
        _clientNotificationUpdateTimer.Start();

        // Sends a time-sync request every 5 seconds while connected.
        _timeSyncTimer = new System.Timers.Timer( 5 * TimeSpan.MillisecondsPerSecond );
        _timeSyncTimer.Elapsed += HandleTimeSyncTimerElapsed;
        _timeSyncTimer.Start();
    }

    public override bool IsEnabled
    {
        // A connection exists only while both the configured option and the runtime flag are true.
        get => _options.IsEnabled && _isEnabled;
        set
        {
            // Every change goes through UpdateConnection, so setting false closes the connection
            // synchronously and setting true starts one.
            _isEnabled = value;
            UpdateConnection();
        }
    }

    public override bool IsConnected => _connection.Connection?.State == HubConnectionState.Connected;

    /// <summary>
    /// Becomes true only after the hub has sent NotifyResynchronizeCompleted on the current
    /// connection.
    /// </summary>
    public override bool IsSynchronized => IsConnected && _isSynchronized;

    public override string BackendName => _options.Server;

    public override Task NotifyInstanceOnline(
        bool isNewlyConnected,
        Guid instanceId, string instanceName, string ipAddress, string instanceType, string environmentName,
        Version version, Dictionary<string, string> additionalInformation )
    {
        base.NotifyInstanceOnline( isNewlyConnected, instanceId, instanceName, ipAddress, instanceType, environmentName, version, additionalInformation );

        // Announcements echoing this instance's own id and type are not logged; repeated periodic
        // announcements (isNewlyConnected false) are not logged either.
        if (isNewlyConnected && (instanceId != InstanceId || instanceType != InstanceType))
        {
            _logger.LogInformation( Resources.DataHubClient_InstanceConnected, instanceType, environmentName, version, instanceName, ipAddress );
        }

        OnClientOnlineInformationReceived(
            new DataHubClientOnlineEventArgs(
                isNewlyConnected,
                instanceId, instanceName, ipAddress, instanceType, environmentName,
                version,
                additionalInformation ) );

        return Task.CompletedTask;
    }

    public override Task NotifyInstanceLogEntry( Guid instanceId, string instanceType, DistributedDataLogLevel logLevel, DateTime timestamp, string categoryName, string threadInfo, string message )
    {
        base.NotifyInstanceLogEntry( instanceId, instanceType, logLevel, timestamp, categoryName, threadInfo, message );

        OnRemoteLogMessageReceived( instanceId, instanceType, logLevel, categoryName, threadInfo, message );

        return Task.CompletedTask;
    }

    public override Task NotifyTimeSync( int sequenceNumber, long requestClientTimestamp, long requestServerTimestamp )
    {
        base.NotifyTimeSync( sequenceNumber, requestClientTimestamp, requestServerTimestamp );

        // Only the reply to the most recent request counts. A late reply from an earlier tick
        // would pair an old client timestamp with a new round trip.
        if (sequenceNumber == _timeSyncSequenceNumber)
        {
            // Latency is half the round trip. Example: request sent at 1,000,000 µs, reply read at
            // 1,000,800, server stamp 1,500,400. Latency is 400, and the enqueued offset is
            // 1,500,400 − 1,000,000 − 400 = 500,000 µs.
            var latency = (HighResolutionCounter.ClockMicroseconds - requestClientTimestamp) / 2;
            _timeOffsets.Enqueue( requestServerTimestamp - requestClientTimestamp - latency );

            // Caps the window at 30 samples, about 150 seconds at one request every 5 seconds.
            if (_timeOffsets.Count > 30)
            {
                _timeOffsets.Dequeue();
            }

            // The average is truncated to whole microseconds; samples from a previous connection
            // were cleared in SynchronizeConnection.
            HighResolutionCounter.Offset = (long) _timeOffsets.Average();
        }

        return Task.CompletedTask;
    }

    public override Task NotifyConfigureInstance( Guid targetInstance, string? instanceType, string optionKey, bool asList, string?[] values )
    {
        base.NotifyConfigureInstance( targetInstance, instanceType, optionKey, asList, values );

        // An empty key is ignored. Guid.Empty addresses every instance, and a null or empty type
        // matches every type; both filters must pass.
        if (_configurationProvider is not null && !string.IsNullOrEmpty( optionKey ))
        {
            if (targetInstance == Guid.Empty || targetInstance == InstanceId)
            {
                if (string.IsNullOrEmpty( instanceType ) || instanceType == InstanceType)
                {
                    _configurationProvider.UpdateFromPool( optionKey, asList, values );
                }
            }
        }

        return Task.CompletedTask;
    }

    public override Task NotifyResetInstanceConfiguration( Guid targetInstance, string? instanceType )
    {
        base.NotifyResetInstanceConfiguration( targetInstance, instanceType );

        if (_configurationProvider is not null)
        {
            if (targetInstance == Guid.Empty || targetInstance == InstanceId)
            {
                if (string.IsNullOrEmpty( instanceType ) || instanceType == InstanceType)
                {
                    _configurationProvider.ResetFromPool();
                }
            }
        }

        return Task.CompletedTask;
    }

    public override Task NotifyStartBulkUpdate( string repositoryName, int version )
    {
        base.NotifyStartBulkUpdate( repositoryName, version );

        var distributedRepository = GetRepository( repositoryName, version );

        // Repositories that keep local object lifetime start their bulk update themselves in
        // PublishStartBulkUpdate, so the hub's notification is ignored for them.
        if (!distributedRepository.EnforceLocalObjectLifetime)
        {
            distributedRepository.StartBulkUpdateFromPool();
        }

        return Task.CompletedTask;
    }

    public override Task NotifyRepositoryUpdated( string repositoryName, int oldVersion, int newVersion )
    {
        base.NotifyRepositoryUpdated( repositoryName, oldVersion, newVersion );

        // The repository is looked up by its old version; a rejected version change counts as an
        // inconsistency and forces a full reconnect and resynchronization.
        var distributedRepository = GetRepository( repositoryName, oldVersion );

        if (!distributedRepository.AcceptRepositoryUpdate( oldVersion, newVersion ))
        {
            NotifyRepositoryInconsistency( string.Format( Resources.RepositoryInconsistency_VersionMismatch, repositoryName ) );
        }

        return Task.CompletedTask;
    }

    public override Task NotifyCreateObject( string repositoryName, int version, string objectType, string objectIdentifier )
    {
        base.NotifyCreateObject( repositoryName, version, objectType, objectIdentifier );

        var distributedRepository = GetRepository( repositoryName, version );

        // Incoming changes pass false for the final flag, whereas the Publish* methods pass true
        // when applying their own changes.
        distributedRepository.CreateObjectFromPool( objectType, objectIdentifier, false );

        return Task.CompletedTask;
    }

    public override Task NotifyResynchronizeObjectList( string repositoryName, int version, bool removeExcessObjects, string[] objectTypes, string[] objectIdentifiers, byte[][] objectProperties )
    {
        base.NotifyResynchronizeObjectList( repositoryName, version, removeExcessObjects, objectTypes, objectIdentifiers, objectProperties );

        // The possibly large list synchronization runs off the connection's callback thread, and
        // the returned task completes when it is done.
        return Task.Run(
            () =>
            {
                var distributedRepository = GetRepository( repositoryName, version );

                if (!distributedRepository.EnforceLocalObjectLifetime)
                {
                    distributedRepository.SynchronizeObjectListWithPool( removeExcessObjects, objectTypes, objectIdentifiers, version, objectProperties );
                    _logger.LogDebug( Resources.DataHubClient_RepositorySynchronized, repositoryName );
                }
            } );
    }

    public override Task RequestEnumerateObjectList( string repositoryName, int version )
    {
        base.RequestEnumerateObjectList( repositoryName, version );

        // Answers the hub only for repositories that keep local object lifetime, by sending their
        // current objects.
        if (IsConnected)
        {
            var distributedRepository = GetRepository( repositoryName, version );

            if (distributedRepository.EnforceLocalObjectLifetime)
            {
                distributedRepository.EnumerateObjects( out var types, out var ids, out var properties );

                _connection.Connection?.InvokeAsync( "PublishExistingObjects", distributedRepository.Name, distributedRepository.Version, types, ids, properties );
            }
        }

        return Task.CompletedTask;
    }

    public override Task NotifyResynchronizeCompleted()
    {
        base.NotifyResynchronizeCompleted();

        // From here IsSynchronized reports true until the connection closes or is replaced.
        _isSynchronized = true;

        _logger.LogInformation( Resources.DataHubClient_Synchronized );

        return Task.CompletedTask;
    }

    public override Task NotifyChangeObjectProperty( string repositoryName, int version, string objectIdentifier, string changedProperty, byte[] newValue )
    {
        base.NotifyChangeObjectProperty( repositoryName, version, objectIdentifier, changedProperty, newValue );

        var distributedRepository = GetRepository( repositoryName, version );

        distributedRepository.ChangeObjectPropertyFromPool( objectIdentifier, changedProperty, newValue, false );

        return Task.CompletedTask;
    }

    public override Task NotifyChangeObjectProperties( string repositoryName, int version, string objectIdentifier, byte[] changedProperties )
    {
        base.NotifyChangeObjectProperties( repositoryName, version, objectIdentifier, changedProperties );

        var distributedRepository = GetRepository( repositoryName, version );

        distributedRepository.ChangeObjectPropertiesFromPool( objectIdentifier, changedProperties, false );

        return Task.CompletedTask;
    }

    public override Task NotifyInvokeObjectMethod( Guid targetInstance, string repositoryName, int version, string? objectIdentifier, string methodName, byte[] parameters )
    {
        base.NotifyInvokeObjectMethod( targetInstance, repositoryName, version, objectIdentifier, methodName, parameters );

        // Guid.Empty addresses every instance. The method runs on a pool thread, and this handler
        // returns without waiting for it.
        if (targetInstance == Guid.Empty || targetInstance == InstanceId)
        {
            Task.Run(
                () =>
                {
                    var distributedRepository = GetRepository( repositoryName, version );

                    distributedRepository.InvokeObjectMethodFromPool( objectIdentifier, methodName, parameters );
                } );
        }

        return Task.CompletedTask;
    }

    public override Task NotifyInvokeRepositoryMethod( Guid targetInstance, string repositoryName, int version, string methodName, byte[] parameters )
    {
        base.NotifyInvokeRepositoryMethod( targetInstance, repositoryName, version, methodName, parameters );

        // Same addressing and fire-and-forget pattern as NotifyInvokeObjectMethod, for
        // repository-level methods.
        if (targetInstance == Guid.Empty || targetInstance == InstanceId)
        {
            Task.Run(
                () =>
                {
                    var distributedRepository = GetRepository( repositoryName, version );

                    distributedRepository.InvokeRepositoryMethodFromPool( methodName, parameters );
                } );
        }

        return Task.CompletedTask;
    }

    public override Task NotifyDeleteObject( string repositoryName, int version, string objectIdentifier )
    {
        base.NotifyDeleteObject( repositoryName, version, objectIdentifier );

        var distributedRepository = GetRepository( repositoryName, version );

        distributedRepository.DeleteObjectFromPool( objectIdentifier, false );

        return Task.CompletedTask;
    }

    public override Task NotifyClearRepository( string repositoryName, int version )
    {
        base.NotifyClearRepository( repositoryName, version );

        var distributedRepository = GetRepository( repositoryName, version );

        distributedRepository.ClearRepositoryFromPool( false );

        return Task.CompletedTask;
    }

    public override Task NotifyEndBulkUpdate( string repositoryName, int version )
    {
        base.NotifyEndBulkUpdate( repositoryName, version );

        var distributedRepository = GetRepository( repositoryName, version );

        // Mirrors NotifyStartBulkUpdate: repositories with local lifetime end their bulk update in
        // PublishEndBulkUpdate.
        if (!distributedRepository.EnforceLocalObjectLifetime)
        {
            distributedRepository.EndBulkUpdateFromPool();
        }

        return Task.CompletedTask;
    }

    public override void PublishConfigureInstance( Guid targetInstance, string? instanceType, string optionKey, bool asList, string?[] values )
    {
        base.PublishConfigureInstance( targetInstance, instanceType, optionKey, asList, values );

        if (IsConnected)
        {
            // Sent to the hub unless both id and type equal this instance's own. Guid.Empty or
            // another type is always forwarded, for example to broadcast to all instances.
            if (targetInstance != InstanceId || instanceType != InstanceType)
            {
                _connection.Connection?.InvokeAsync( "PublishConfigureInstance", targetInstance, instanceType, optionKey, asList, values );
            }
            else
            {
                if (_configurationProvider is not null && !string.IsNullOrEmpty( optionKey ))
                {
                    if (targetInstance == Guid.Empty || targetInstance == InstanceId)
                    {
                        if (string.IsNullOrEmpty( instanceType ) || instanceType == InstanceType)
                        {
                            _configurationProvider.UpdateFromPool( optionKey, asList, values );
                        }
                    }
                }
            }
        }
        else
        {
            // While offline, the change is applied locally only when the target filters include
            // this instance.
            if (_configurationProvider is not null && !string.IsNullOrEmpty( optionKey ))
            {
                if (targetInstance == Guid.Empty || targetInstance == InstanceId)
                {
                    if (string.IsNullOrEmpty( instanceType ) || instanceType == InstanceType)
                    {
                        _configurationProvider.UpdateFromPool( optionKey, asList, values );
                    }
                }
            }
        }
    }

    public override void PublishResetInstanceConfiguration( Guid targetInstance, string? instanceType )
    {
        base.PublishResetInstanceConfiguration( targetInstance, instanceType );

        if (IsConnected)
        {
            // Same routing as PublishConfigureInstance, for resetting configuration supplied by
            // the pool.
            if (targetInstance != InstanceId || instanceType != InstanceType)
            {
                _connection.Connection?.InvokeAsync( "PublishResetInstanceConfiguration", targetInstance, instanceType );
            }
            else
            {
                if (_configurationProvider is not null)
                {
                    if (targetInstance == Guid.Empty || targetInstance == InstanceId)
                    {
                        if (string.IsNullOrEmpty( instanceType ) || instanceType == InstanceType)
                        {
                            _configurationProvider.ResetFromPool();
                        }
                    }
                }
            }
        }
        else
        {
            if (_configurationProvider is not null)
            {
                if (targetInstance == Guid.Empty || targetInstance == InstanceId)
                {
                    if (string.IsNullOrEmpty( instanceType ) || instanceType == InstanceType)
                    {
                        _configurationProvider.ResetFromPool();
                    }
                }
            }
        }
    }

    public override void SetAdditionalInformation( string key, string? value )
    {
        // A null value removes the key instead of storing null, so the announced dictionary never
        // holds null values.
        if (value is not null)
        {
            _additionalInformation[key] = value;
        }
        else
        {
            _additionalInformation.Remove( key, out _ );
        }
    }

    protected internal override void PublishRequestSynchronizeRepository( DistributedRepository distributedRepository )
    {
        base.PublishRequestSynchronizeRepository( distributedRepository );

        // While disconnected nothing is requested; the full resynchronization after the next
        // connect covers this repository.
        if (IsConnected)
        {
            _connection.Connection?.InvokeAsync( "RequestResynchronizeSingleRepository", distributedRepository.Name, distributedRepository.Version );
        }
    }

    protected internal override void PublishStartBulkUpdate( DistributedRepository distributedRepository )
    {
        base.PublishStartBulkUpdate( distributedRepository );

        // Publish* pattern: repositories with local lifetime apply the change immediately and also
        // send it. Others rely on the hub's Notify* callback to apply it, and apply it directly
        // only while offline.
        if (IsConnected)
        {
            if (distributedRepository.EnforceLocalObjectLifetime)
            {
                distributedRepository.StartBulkUpdateFromPool();
            }

            _connection.Connection?.InvokeAsync( "PublishStartBulkUpdate", distributedRepository.Name, distributedRepository.Version );
        }
        else
        {
            distributedRepository.StartBulkUpdateFromPool();
        }
    }

    protected internal override void PublishRepositoryUpdated( DistributedRepository distributedRepository, int oldVersion, int newVersion )
    {
        base.PublishRepositoryUpdated( distributedRepository, oldVersion, newVersion );

        // Only forwarded; the local repository is not touched here, and nothing happens while
        // disconnected.
        if (IsConnected)
        {
            _connection.Connection?.InvokeAsync( "PublishRepositoryUpdated", distributedRepository.Name, oldVersion, newVersion );
        }
    }

    protected internal override void PublishCreateObject( DistributedRepository distributedRepository, string objectType, string objectIdentifier )
    {
        base.PublishCreateObject( distributedRepository, objectType, objectIdentifier );

        if (IsConnected)
        {
            if (distributedRepository.EnforceLocalObjectLifetime)
            {
                distributedRepository.CreateObjectFromPool( objectType, objectIdentifier, true );
            }

            _connection.Connection?.InvokeAsync( "PublishCreateObject", distributedRepository.Name, distributedRepository.Version, objectType, objectIdentifier );
        }
        else
        {
            distributedRepository.CreateObjectFromPool( objectType, objectIdentifier, true );
        }
    }

    protected internal override void PublishChangeObjectProperty( DistributedRepository distributedRepository, string objectIdentifier, string changedProperty, byte[] newValue )
    {
        base.PublishChangeObjectProperty( distributedRepository, objectIdentifier, changedProperty, newValue );

        if (IsConnected)
        {
            if (distributedRepository.EnforceLocalObjectLifetime)
            {
                distributedRepository.ChangeObjectPropertyFromPool( objectIdentifier, changedProperty, newValue, true );
            }

            _connection.Connection?.InvokeAsync( "PublishChangeObjectProperty", distributedRepository.Name, distributedRepository.Version, objectIdentifier, changedProperty, newValue );
        }
        else
        {
            distributedRepository.ChangeObjectPropertyFromPool( objectIdentifier, changedProperty, newValue, true );
        }
    }

    protected internal override void PublishChangeObjectProperties( DistributedRepository distributedRepository, string objectIdentifier, byte[] changedProperties )
    {
        base.PublishChangeObjectProperties( distributedRepository, objectIdentifier, changedProperties );

        if (IsConnected)
        {
            if (distributedRepository.EnforceLocalObjectLifetime)
            {
                distributedRepository.ChangeObjectPropertiesFromPool( objectIdentifier, changedProperties, true );
            }

            _connection.Connection?.InvokeAsync( "PublishChangeObjectProperties", distributedRepository.Name, distributedRepository.Version, objectIdentifier, changedProperties );
        }
        else
        {
            distributedRepository.ChangeObjectPropertiesFromPool( objectIdentifier, changedProperties, true );
        }
    }

    protected internal override void PublishInvokeObjectMethod( Guid targetInstance, DistributedRepository distributedRepository, string? objectIdentifier, string methodName, byte[] parameters )
    {
        base.PublishInvokeObjectMethod( targetInstance, distributedRepository, objectIdentifier, methodName, parameters );

        // A call addressed to this instance is never sent to the hub and runs locally, as do all
        // calls while disconnected.
        if (IsConnected && targetInstance != InstanceId)
        {
            if (distributedRepository.EnforceLocalObjectLifetime)
            {
                distributedRepository.InvokeObjectMethodFromPool( objectIdentifier, methodName, parameters );
            }

            _connection.Connection?.InvokeAsync( "PublishInvokeObjectMethod", targetInstance, distributedRepository.Name, distributedRepository.Version, objectIdentifier, methodName, parameters );
        }
        else
        {
            distributedRepository.InvokeObjectMethodFromPool( objectIdentifier, methodName, parameters );
        }
    }

    protected internal override void PublishInvokeRepositoryMethod( Guid targetInstance, DistributedRepository distributedRepository, string methodName, byte[] parameters )
    {
        base.PublishInvokeRepositoryMethod( targetInstance, distributedRepository, methodName, parameters );

        if (IsConnected && targetInstance != InstanceId)
        {
            if (distributedRepository.EnforceLocalObjectLifetime)
            {
                distributedRepository.InvokeRepositoryMethodFromPool( methodName, parameters );
            }

            _connection.Connection?.InvokeAsync( "PublishInvokeRepositoryMethod", targetInstance, distributedRepository.Name, distributedRepository.Version, methodName, parameters );
        }
        else
        {
            distributedRepository.InvokeRepositoryMethodFromPool( methodName, parameters );
        }
    }

    protected internal override void PublishDeleteObject( DistributedRepository distributedRepository, string objectIdentifier )
    {
        base.PublishDeleteObject( distributedRepository, objectIdentifier );

        if (IsConnected)
        {
            if (distributedRepository.EnforceLocalObjectLifetime)
            {
                distributedRepository.DeleteObjectFromPool( objectIdentifier, true );
            }

            _connection.Connection?.InvokeAsync( "PublishDeleteObject", distributedRepository.Name, distributedRepository.Version, objectIdentifier );
        }
        else
        {
            distributedRepository.DeleteObjectFromPool( objectIdentifier, true );
        }
    }

    protected internal override void PublishClearRepository( DistributedRepository distributedRepository )
    {
        base.PublishClearRepository( distributedRepository );

        if (IsConnected)
        {
            if (distributedRepository.EnforceLocalObjectLifetime)
            {
                distributedRepository.ClearRepositoryFromPool( true );
            }

            _connection.Connection?.InvokeAsync( "PublishClearRepository", distributedRepository.Name, distributedRepository.Version );
        }
        else
        {
            distributedRepository.ClearRepositoryFromPool( true );
        }
    }

    protected internal override void PublishEndBulkUpdate( DistributedRepository distributedRepository )
    {
        base.PublishEndBulkUpdate( distributedRepository );

        if (IsConnected)
        {
            if (distributedRepository.EnforceLocalObjectLifetime)
            {
                distributedRepository.EndBulkUpdateFromPool();
            }

            _connection.Connection?.InvokeAsync( "PublishEndBulkUpdate", distributedRepository.Name, distributedRepository.Version );
        }
        else
        {
            distributedRepository.EndBulkUpdateFromPool();
        }
    }

    protected internal override void PublishLogMessage(
        Guid instanceId,
        string instanceType,
        DistributedDataLogLevel logLevel,
        DateTime timestamp,
        string categoryName, string threadInfo, string message
        )
    {
        base.PublishLogMessage( instanceId, instanceType, logLevel, timestamp, categoryName, threadInfo, message );

        if (IsConnected)
        {
            // SendAsync does not wait for the hub to process the message, unlike the InvokeAsync
            // calls used for data changes.
            _connection.Connection?.SendAsync(
                "PublishLogMessage",
                instanceId, instanceType, logLevel, timestamp, categoryName, threadInfo, message );
        }
        else
        {
            // While offline, the log entry is raised locally as if it had arrived from the hub.
            OnRemoteLogMessageReceived( instanceId, instanceType, logLevel, categoryName, threadInfo, message );
        }
    }

    protected internal override void NotifyRepositoryInconsistency( string details )
    {
        // The inconsistency is logged before the connection is rebuilt.
        _logger.LogError( details );

        // Reconnects off the connection's handler, since disposing the connection waits for its handlers.
        Task.Run( () =>
        {
            // Setting false tears the connection down through UpdateConnection; setting true
            // builds a fresh one whose SynchronizeConnection republishes and resynchronizes all
            // repositories.
            IsEnabled = false;
            IsEnabled = true;
        } );
    }

    protected internal override void ReportCurrentConfiguration( Guid sourceInstance, string? instanceType, Dictionary<string, string> configuration )
    {
        base.ReportCurrentConfiguration( sourceInstance, instanceType, configuration );

        // Configuration reports from other code are only forwarded; while disconnected they are
        // dropped.
        if (IsConnected)
        {
            _connection.Connection?.InvokeAsync(
                "ReportCurrentConfiguration",
                sourceInstance, instanceType, configuration );
        }
    }

    protected override void Dispose( bool disposing )
    {
        // Timers stop first so no announcement or time sync runs during teardown.
        _clientNotificationUpdateTimer.Dispose();
        _timeSyncTimer.Dispose();

        _optionsReloadToken?.Dispose();
        _instanceOptionsReloadToken?.Dispose();
        _configurationChangedNotificationToken?.Dispose();

        // Clearing the runtime flag makes UpdateConnection close the connection synchronously.
        // This happens before the HttpClient used by the token provider is disposed.
        _isEnabled = false;
        UpdateConnection();

        _httpClient.Dispose();

        base.Dispose( disposing );
    }

    private void ReloadOptions( DataHubClientOptions options )
    {
        // Checked against the old options through IsEnabled, so the message appears only when an
        // enabled client is turned off.
        if (!options.IsEnabled && IsEnabled)
        {
            _logger.LogInformation( Resources.DataHubClient_Disabled );
        }

        _options = options;
        // Applies a changed Server by closing the old connection and opening one to the new URL.
        UpdateConnection();
    }

    /// <summary>
    /// Only the environment name is read from these options, in SendClientInformation.
    /// </summary>
    private void ReloadInstanceOptions( InstanceOptions options )
    {
        _instanceOptions = options;
    }

    private void ReportLocalConfiguration()
    {
        if (IsConnected)
        {
            var dictionary = new Dictionary<string, string>();

            // Flattens every key from AsEnumerable, section keys included, into one dictionary
            // sent with this instance's id and type.
            foreach (var (key, value) in _configuration.AsEnumerable())
            {
                dictionary[key] = value!;
            }

            _connection.Connection?.InvokeAsync( "ReportCurrentConfiguration", _instanceInformationProvider.InstanceId, _instanceInformationProvider.InstanceType, dictionary );
        }
    }

    /// <summary>
    /// Used as the SignalR access token provider on each connection attempt. It posts the user name
    /// and the decrypted password as JSON and returns the top-level "token" string. A non-success
    /// status, a missing or non-string token, or any exception yields null.
    /// </summary>
    private async Task<string?> GetBearerToken( string userName, string password, string authUrl )
    {
        try
        {
            // The configured password is Base64 text that is decoded and decrypted with _key and
            // _salt before being sent.
            var content = new StringContent( JsonSerializer.Serialize( new { username = userName, password = AesEncryption.Decrypt( Convert.FromBase64String( password ), _key, _salt ) } ), System.Text.Encoding.UTF8, "application/json" );

            var response = await _httpClient.PostAsync( authUrl, content );
            if (response.IsSuccessStatusCode)
            {
                using var json = JsonDocument.Parse( await response.Content.ReadAsStringAsync() );

                foreach (var property in json.RootElement.EnumerateObject())
                {
                    if (property.Name == "token" && property.Value is { ValueKind: JsonValueKind.String })
                    {
                        return property.Value.GetString();
                    }
                }
            }
        }
        catch (Exception)
        {
            // server unavailable
        }

        return null;
    }

    private void UpdateConnection()
    {
        // The current connection is dropped when the client is disabled or when the Server option
        // differs from the URL it was built for.
        if (_options.Server != _connection.Url || !IsEnabled)
        {
            var (url, connection) = _connection;
            // The field is cleared before the old connection is disposed. IsConnected then reports
            // false at once, and the rebuild check below sees no connection.
            _connection = (null, null);

            _isSynchronized = false;

            if (connection is not null)
            {
                _logger.LogInformation( Resources.DataHubClient_ClosingConnection, url );

                // Blocks until the connection and its handlers have shut down; callers on the
                // connection's own handler must move off it first, as
                // NotifyRepositoryInconsistency does.
                connection.DisposeAsync().AsTask().GetAwaiter().GetResult();
            }
        }

        if (IsEnabled && _connection.Connection is null)
        {
            var newUrl = _options.Server;
            var newConnection = new HubConnectionBuilder().WithUrl(
                    newUrl,
                    config =>
                    {
                        // Both HTTP and WebSocket transports accept any server certificate when
                        // this option is set at connection build time.
                        if (_options.IgnoreInvalidServerCertificates)
                        {
                            config.HttpMessageHandlerFactory = handler =>
                            {
                                if (handler is HttpClientHandler httpClientHandler)
                                {
                                    httpClientHandler.ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator;
                                }

                                return handler;
                            };

                            config.WebSocketConfiguration = webSocketConfig =>
                            {
                                webSocketConfig.RemoteCertificateValidationCallback = ( _, _, _, _ ) => true;
                            };
                        }

                        // A token provider is installed only when both user name and password are
                        // set.
                        if (!string.IsNullOrEmpty( _options.UserName ) && !string.IsNullOrEmpty( _options.Password ))
                        {
                            var authUri = new Uri( newUrl, UriKind.Absolute );
                            // A ws scheme becomes http and wss becomes https. The login path
                            // /api/auth/login is then joined to the server's authority (host and
                            // port), and the hub's path is dropped.
                            var scheme = authUri.Scheme.Replace( "ws", "http", StringComparison.OrdinalIgnoreCase );

                            // Reads _options when called, so reloaded credentials are used on the
                            // next connection attempt.
                            config.AccessTokenProvider = () => GetBearerToken( _options.UserName, _options.Password, $"{scheme}://{authUri.Authority}/api/auth/login" );
                        }
                    } )
                .AddMessagePackProtocol()
                .Build();

            // Another caller may have installed a connection since the null check; in that case
            // the one built here is disposed and the existing one kept.
            if (Interlocked.CompareExchange( ref _connection.Connection, newConnection, null ) is not null)
            {
                newConnection.DisposeAsync().AsTask().GetAwaiter().GetResult();
            }
            else
            {
                _connection.Url = newUrl;

                // Each hub method name is bound to the matching Notify* override; the generic
                // arguments give the types the client deserializes the hub's arguments to.
                newConnection.On<bool, Guid, string?, string?, string?, string, Version, Dictionary<string, string>?>( "NotifyInstanceOnline", NotifyInstanceOnline );
                newConnection.On<Guid, string?, DistributedDataLogLevel, DateTime, string?, string?, string?>( "NotifyInstanceLogEntry", NotifyInstanceLogEntry );

                newConnection.On<int, long, long>( "NotifyTimeSync", NotifyTimeSync );

                newConnection.On<Guid, string?, string, bool, string?[]>( "NotifyConfigureInstance", NotifyConfigureInstance );
                newConnection.On<Guid, string?>( "NotifyResetInstanceConfiguration", NotifyResetInstanceConfiguration );

                newConnection.On<string, int>( "NotifyStartBulkUpdate", NotifyStartBulkUpdate );
                newConnection.On<string, int, int>( "NotifyRepositoryUpdated", NotifyRepositoryUpdated );
                newConnection.On<string, int, string, string>( "NotifyCreateObject", NotifyCreateObject );
                newConnection.On<string, int, bool, string[], string[], byte[][]>( "NotifyResynchronizeObjectList", NotifyResynchronizeObjectList );
                newConnection.On( "NotifyResynchronizeCompleted", NotifyResynchronizeCompleted );
                newConnection.On<string, int, string, string, byte[]>( "NotifyChangeObjectProperty", NotifyChangeObjectProperty );
                newConnection.On<string, int, string, byte[]>( "NotifyChangeObjectProperties", NotifyChangeObjectProperties );
                newConnection.On<Guid, string, int, string, string, byte[]>( "NotifyInvokeObjectMethod", NotifyInvokeObjectMethod );
                newConnection.On<Guid, string, int, string, byte[]>( "NotifyInvokeRepositoryMethod", NotifyInvokeRepositoryMethod );
                newConnection.On<string, int, string>( "NotifyDeleteObject", NotifyDeleteObject );
                newConnection.On<string, int>( "NotifyClearRepository", NotifyClearRepository );
                newConnection.On<string, int>( "NotifyEndBulkUpdate", NotifyEndBulkUpdate );

                // Raised when the connection closes for any reason, including errors.
                newConnection.Closed += exception =>
                {
                    // The previous state is captured before clearing it. Loss is reported only for
                    // a connection that had synchronized and only after the startup grace period.
                    var synchronized = _isSynchronized && _startupTime + StartupLogGracePeriod < HighResolutionCounter.ClockMicroseconds;

                    _isSynchronized = false;

                    if (IsEnabled)
                    {
                        if (synchronized)
                        {
                            _logger.LogError( Resources.DataHubClient_ConnectionLost, newUrl, exception is not null and not OperationCanceledException ? exception.Message : string.Empty );
                        }

                        // A disabled client does not reconnect. Otherwise ReconnectConnection
                        // restarts this same connection object after five seconds.
                        _ = Task.Run( ReconnectConnection );
                    }

                    return Task.CompletedTask;
                };

                // Suppressed on retries after a failure so a down server does not log every five
                // seconds.
                if (!_lastConnectionFailed)
                {
                    _logger.LogInformation( Resources.DataHubClient_Connecting, newUrl );
                }

                // Starting runs on a pool thread, so UpdateConnection returns before the handshake
                // completes.
                _ = Task.Run( InvokeConnection );

                async Task InvokeConnection()
                {
                    try
                    {
                        // Any failure to start or synchronize goes to HandleConnectionFailed,
                        // which discards this connection and builds a new one.
                        await newConnection.StartAsync();

                        await SynchronizeConnection( false );
                    }
                    catch (Exception)
                    {
                        await HandleConnectionFailed();
                    }
                }

                async Task ReconnectConnection()
                {
                    await Task.Delay( 5000 );

                    try
                    {
                        await newConnection.StartAsync();

                        await SynchronizeConnection( true );
                    }
                    catch (ObjectDisposedException)
                    {
                        // connection has been disposed meanwhile
                    }
                    catch (Exception)
                    {
                        await HandleConnectionFailed();
                    }
                }

                // afterFail only selects which message is logged: connection restored or first
                // connection.
                async Task SynchronizeConnection( bool afterFail )
                {
                    // Checks the connection held in _connection. If it has been replaced or
                    // cleared meanwhile, this counts as a failure.
                    if (IsConnected)
                    {
                        try
                        {
                            // Offsets measured against a previous connection are discarded.
                            _timeOffsets.Clear();

                            // isNewlyConnected true lets other instances log this instance as
                            // connected.
                            SendClientInformation( true );

                            _logger.LogInformation( afterFail ? Resources.DataHubClient_ConnectionRestored : Resources.DataHubClient_Connected, newUrl );

                            _isSynchronized = false;
                            _lastConnectionFailed = false;

                            // Objects of repositories that keep local lifetime are published
                            // before the resynchronize request, so the hub holds them when it
                            // sends lists back.
                            foreach (var distributedRepository in RegisteredRepositories.Values)
                            {
                                if (distributedRepository.EnforceLocalObjectLifetime)
                                {
                                    distributedRepository.EnumerateObjects( out var types, out var ids, out var properties );

                                    await newConnection.InvokeAsync( "PublishExistingObjects", distributedRepository.Name, distributedRepository.Version, types, ids, properties );
                                }
                            }

                            // The hub answers with NotifyResynchronizeObjectList calls and finally
                            // NotifyResynchronizeCompleted, which sets _isSynchronized.
                            await newConnection.InvokeAsync( "RequestResynchronize" );

                            ReportLocalConfiguration();
                        }
                        catch (Exception)
                        {
                            await HandleConnectionFailed();
                        }
                    }
                    else
                    {
                        await HandleConnectionFailed();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Periodic re-announcement with isNewlyConnected false; it does nothing while disconnected.
    /// </summary>
    private void HandleClientNotificationUpdateTimerElapsed( object? sender, ElapsedEventArgs e )
    {
        SendClientInformation( false );
    }

    private void HandleTimeSyncTimerElapsed( object? sender, ElapsedEventArgs e )
    {
        if (IsConnected)
        {
            // Each request gets a new number; NotifyTimeSync accepts only the reply with the
            // current one.
            _timeSyncSequenceNumber++;

            // The local clock is sent and echoed back by the hub together with its own timestamp.
            _ = _connection.Connection?.InvokeAsync( "SendTimeSync", _timeSyncSequenceNumber, HighResolutionCounter.ClockMicroseconds );
        }
    }

    private void SendClientInformation( bool isNewlyConnected )
    {
        if (IsConnected)
        {
            // A copy of the concurrent dictionary is sent, so later SetAdditionalInformation calls
            // cannot change the message being serialized.
            _ = _connection.Connection?.InvokeAsync(
                "PublishInstanceOnline",
                isNewlyConnected, InstanceId, _instanceInformationProvider.InstanceName, InstanceType, _instanceOptions?.EnvironmentName ?? string.Empty, _instanceVersion,
                new Dictionary<string, string>( _additionalInformation ) );
        }
    }

    private async Task HandleConnectionFailed()
    {
        // Previous values are captured before the flags change; the error is logged only for the
        // first failure of a series.
        var lastConnectionFailed = _lastConnectionFailed;
        var logGracePeriodPassed = _logGracePeriodPassed;

        _lastConnectionFailed = true;

        if (!_logGracePeriodPassed)
        {
            // Example: a failure 150 s after startup leaves the flag false, and nothing is logged.
            // A failure at 250 s sets it. The local lastConnectionFailed is then cleared once, so
            // this first failure after the grace period is logged even if earlier ones were
            // suppressed.
            logGracePeriodPassed = _logGracePeriodPassed = _startupTime + StartupLogGracePeriod < HighResolutionCounter.ClockMicroseconds;

            if (_logGracePeriodPassed)
            {
                lastConnectionFailed = false;
            }
        }

        var (url, connection) = _connection;
        // The field is cleared before disposal, so the UpdateConnection call below always builds a
        // new connection while the client is enabled.
        _connection = (null, null);

        if (connection is not null)
        {
            if (!lastConnectionFailed && logGracePeriodPassed)
            {
                _logger.LogError( Resources.DataHubClient_ConnectingFailed, url );
            }

            // The five-second pause applies only when there was a connection to drop; if the field
            // was already empty, the rebuild follows immediately.
            await connection.DisposeAsync();
            await Task.Delay( 5000 );
        }

        // Builds and starts a new connection if the client is still enabled, which starts the next
        // attempt of the retry loop.
        UpdateConnection();
    }

    /// <summary>
    /// Key passed to AesEncryption.Decrypt when reading the configured password in GetBearerToken.
    /// </summary>
    private static readonly byte[] _key =
    [
        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
    ];

    /// <summary>
    /// Salt passed with _key to AesEncryption.Decrypt in GetBearerToken.
    /// </summary>
    private static readonly byte[] _salt =
    [
        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
    ];
}
