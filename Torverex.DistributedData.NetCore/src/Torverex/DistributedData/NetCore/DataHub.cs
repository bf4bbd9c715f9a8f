/*
 * A SignalR hub, open only to the Administrator role, relays data-sync traffic between connected
 * instances and a server-side InstanceRepositoryPool. Each Publish method first applies the
 * message to the local pool through CallLocalPool, which raises a thread-static flag around the
 * call. It then awaits a broadcast of the same arguments to clients. If the local call throws, the
 * exception leaves the method before anything is sent. Resynchronize requests read the pool's
 * repositories and answer only the caller. Time sync answers the caller with the server's
 * microsecond counter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Torverex.DistributedData.NetCore.Properties;
using Torverex.Fundamentals.Timing;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;

namespace Torverex.DistributedData.NetCore;

#nullable enable

/// <summary>
/// Data sync server hub.
/// </summary>
[Authorize(Roles = "Administrator")]
public sealed class DataHub : Hub<IDataHubClient>, IDataHub
{
    /// <summary>
    /// Per-thread flag raised while a hub method calls the local pool; being [ThreadStatic], it is seen
    /// only by code on the thread that set it, so work inside Task.Run or after an await may run on
    /// another thread and find it false.
    /// </summary>
    [ThreadStatic] internal static bool IsHubMethodRunning;

    /// <summary>
    /// Calls the local pool with the flag raised on this thread, and lowers it again before the
    /// hub method awaits its send, also when the call throws.
    /// </summary>
    private static void CallLocalPool(Action call) {
        // Raised immediately before the call, so pool code reached synchronously from here can
        // read the flag on this thread.
        IsHubMethodRunning = true;
        try {
            call();
        } finally {
            IsHubMethodRunning = false;
        }
    }

    /// <summary>
    /// Injected pool shared by every hub method; each request resolves its repository in it by name
    /// and version.
    /// </summary>
    private readonly InstanceRepositoryPool _localPool;
    private readonly ILogger _logger;

    /// <summary>
    /// Creates a new <see cref="DataHub"/>.
    /// </summary>
    /// <param name="loggerFactory">Logger factory.</param>
    /// <param name="localPool">Factory to produce objects/object info for incoming types.</param>
    public DataHub(ILoggerFactory loggerFactory, InstanceRepositoryPool localPool) {
        // The category name for the logger comes from a resource string.
        _logger = loggerFactory.CreateLogger(Resources.DataHub_Logger);
        _localPool = localPool;
    }

    /// <inheritdoc />
    public async Task PublishInstanceOnline(bool isNewlyConnected, Guid instanceId, string instanceName, string instanceType, string environmentName, Version version, Dictionary<string, string> additionalInformation) {
        // Falls back to an empty string when the connection feature or its remote address is
        // missing, so the log entry, event args and broadcast never carry null here.
        var instanceIpAddress = Context.Features.Get<IHttpConnectionFeature>()?.RemoteIpAddress?.ToString() ?? string.Empty;
        // Only a fresh connection is logged; repeated online reports from an already connected
        // instance go to the pool and clients silently.
        if (isNewlyConnected) {
            _logger.LogInformation(Resources.DataHubClient_InstanceConnected, instanceType, environmentName, version, instanceName, instanceIpAddress);
        }
        
        // The event args receive the server-observed IP address, placed before instanceType, which
        // differs from the order in the hub method's parameters.
        CallLocalPool(() => _localPool.OnClientOnlineInformationReceived(new DataHubClientOnlineEventArgs(isNewlyConnected, instanceId, instanceName, instanceIpAddress, instanceType, environmentName, version, additionalInformation)));
        // Sent to All, so the reporting instance also receives its own announcement, now carrying
        // the address the server saw.
        await Clients.All.NotifyInstanceOnline(isNewlyConnected, instanceId, instanceName, instanceIpAddress, instanceType, environmentName, version, additionalInformation);
    }
    
    /// <inheritdoc />
    public async Task SendTimeSync(int sequenceNumber, long clientTimestamp) {
        // The sequence number and client timestamp are echoed unchanged beside the server counter,
        // so the reply can be matched to its request.
        await Clients.Caller.NotifyTimeSync(sequenceNumber, clientTimestamp, HighResolutionCounter.Microseconds);
    }
    
    /// <inheritdoc />
    public async Task RequestResynchronize() {
        // The repositories are enumerated on a thread-pool thread; the notify calls inside are
        // awaited, so NotifyResynchronizeCompleted is sent only after every object list has been
        // sent.
        await Task.Run(async () => {
            // Every repository in the pool is sent in turn, each with its current Version and the
            // flag set to true.
            foreach (var (repositoryName, repository) in _localPool.Repositories) {
                repository.EnumerateObjects(out var types, out var ids, out var properties);
                await Clients.Caller.NotifyResynchronizeObjectList(repositoryName, repository.Version, true, types, ids, properties);
            }

            // Sent only after the loop, because each list send above is awaited first.
            await Clients.Caller.NotifyResynchronizeCompleted();
        });
    }

    /// <inheritdoc />
    public async Task RequestResynchronizeSingleRepository(string repositoryName, int version) {
        // Looks up a single repository on a thread-pool thread, outside CallLocalPool, so the flag
        // is not raised here.
        await Task.Run(() => {
            var repository = _localPool.GetRepository(repositoryName, version);
            repository.EnumerateObjects(out var types, out var ids, out var properties);
            // The reply carries the repository's own Version property rather than the version
            // argument used for the lookup.
            Clients.Caller.NotifyResynchronizeObjectList(repositoryName, repository.Version, true, types, ids, properties);
        });
    }

    /// <inheritdoc />
    public async Task PublishConfigureInstance(Guid targetInstance, string instanceType, string optionKey, bool asList, string?[]? values) {
        // targetInstance and the option data are passed unchanged both to the pool and to the
        // broadcast.
        CallLocalPool(() => _localPool.PublishConfigureInstance(targetInstance, instanceType, optionKey, asList, values));
        await Clients.All.NotifyConfigureInstance(targetInstance, instanceType, optionKey, asList, values);
    }

    /// <inheritdoc />
    public async Task PublishResetInstanceConfiguration(Guid targetInstance, string? instanceType) {
        // A null instanceType is passed through to the pool and to clients as is.
        CallLocalPool(() => _localPool.PublishResetInstanceConfiguration(targetInstance, instanceType));
        await Clients.All.NotifyResetInstanceConfiguration(targetInstance, instanceType);
    }
    
    /// <inheritdoc />
    public async Task ReportCurrentConfiguration(Guid sourceInstance, string instanceType, Dictionary<string, string> configuration) {
        // Runs on a thread-pool thread without CallLocalPool and broadcasts nothing, so the report
        // reaches only the local pool.
        await Task.Run(() => {
            _localPool.ReportCurrentConfiguration(sourceInstance, instanceType, configuration);
        });
    }
    
    /// <inheritdoc />
    public async Task PublishStartBulkUpdate(string repositoryName, int version) {
        // The repository is looked up inside the lambda, so a failed lookup also throws with the
        // flag raised and stops the broadcast.
        CallLocalPool(() => _localPool.PublishStartBulkUpdate(_localPool.GetRepository(repositoryName, version)));
        await Clients.All.NotifyStartBulkUpdate(repositoryName, version);
    }

    /// <inheritdoc />
    public async Task PublishRepositoryUpdated(string repositoryName, int oldVersion, int newVersion) {
        // The lookup uses oldVersion; both versions travel on to the pool call and to clients.
        CallLocalPool(() => _localPool.PublishRepositoryUpdated(_localPool.GetRepository(repositoryName, oldVersion), oldVersion, newVersion));
        await Clients.All.NotifyRepositoryUpdated(repositoryName, oldVersion, newVersion);
    }

    /// <inheritdoc />
    public async Task PublishCreateObject(string repositoryName, int version, string objectType, string objectIdentifier) {
        // The object is created in the local repository before clients are told, so the server's
        // copy already holds it when the broadcast goes out.
        CallLocalPool(() => _localPool.PublishCreateObject(_localPool.GetRepository(repositoryName, version), objectType, objectIdentifier));
        await Clients.All.NotifyCreateObject(repositoryName, version, objectType, objectIdentifier);
    }

    /// <inheritdoc />
    public async Task PublishExistingObjects(string repositoryName, int version, string[] objectTypes, string[] objectIdentifiers, byte[][] objectProperties) {
        // The incoming list is merged into the local repository with the flag false, unlike the
        // true used when the server answers resynchronize requests.
        CallLocalPool(() => _localPool.GetRepository(repositoryName, version).SynchronizeObjectListWithPool(false, objectTypes, objectIdentifiers, version, objectProperties));
        // Sent to Others rather than All, so the publishing instance does not get its own object
        // list back.
        await Clients.Others.NotifyResynchronizeObjectList(repositoryName, version, false, objectTypes, objectIdentifiers, objectProperties);
    }

    /// <inheritdoc />
    public async Task PublishChangeObjectProperty(string repositoryName, int version, string objectIdentifier, string changedProperty, byte[] newValue) {
        // A single property value is applied locally and then broadcast as raw bytes.
        CallLocalPool(() => _localPool.PublishChangeObjectProperty(_localPool.GetRepository(repositoryName, version), objectIdentifier, changedProperty, newValue));
        await Clients.All.NotifyChangeObjectProperty(repositoryName, version, objectIdentifier, changedProperty, newValue);
    }

    /// <inheritdoc />
    public async Task PublishChangeObjectProperties(string repositoryName, int version, string objectIdentifier, byte[] changedProperties) {
        // The whole changed-properties payload is forwarded as one byte array, both to the pool
        // and to clients.
        CallLocalPool(() => _localPool.PublishChangeObjectProperties(_localPool.GetRepository(repositoryName, version), objectIdentifier, changedProperties));
        await Clients.All.NotifyChangeObjectProperties(repositoryName, version, objectIdentifier, changedProperties);
    }

    /// <inheritdoc />
    public async Task PublishInvokeObjectMethod(Guid targetInstance, string repositoryName, int version, string objectIdentifier, string methodName, byte[] parameters) {
        // targetInstance is forwarded to the pool and broadcast to All with the method name and
        // parameter bytes.
        CallLocalPool(() => _localPool.PublishInvokeObjectMethod(targetInstance, _localPool.GetRepository(repositoryName, version), objectIdentifier, methodName, parameters));
        await Clients.All.NotifyInvokeObjectMethod(targetInstance, repositoryName, version, objectIdentifier, methodName, parameters);
    }

    /// <inheritdoc />
    public async Task PublishInvokeRepositoryMethod(Guid targetInstance, string repositoryName, int version, string methodName, byte[] parameters) {
        // Same flow as object invocation, but addressed to the repository instead of a single
        // object.
        CallLocalPool(() => _localPool.PublishInvokeRepositoryMethod(targetInstance, _localPool.GetRepository(repositoryName, version), methodName, parameters));
        await Clients.All.NotifyInvokeRepositoryMethod(targetInstance, repositoryName, version, methodName, parameters);
    }

    /// <inheritdoc />
    public async Task PublishDeleteObject(string repositoryName, int version, string objectIdentifier) {
        // The object is removed locally before the deletion is broadcast.
        CallLocalPool(() => _localPool.PublishDeleteObject(_localPool.GetRepository(repositoryName, version), objectIdentifier));
        await Clients.All.NotifyDeleteObject(repositoryName, version, objectIdentifier);
    }

    /// <inheritdoc />
    public async Task PublishClearRepository(string repositoryName, int version) {
        // The local repository is cleared first, then all clients are told to clear theirs.
        CallLocalPool(() => _localPool.PublishClearRepository(_localPool.GetRepository(repositoryName, version)));
        await Clients.All.NotifyClearRepository(repositoryName, version);
    }

    /// <inheritdoc />
    public async Task PublishEndBulkUpdate(string repositoryName, int version) {
        // Closes the bulk update begun by PublishStartBulkUpdate, using the same name-and-version
        // lookup.
        CallLocalPool(() => _localPool.PublishEndBulkUpdate(_localPool.GetRepository(repositoryName, version)));
        await Clients.All.NotifyEndBulkUpdate(repositoryName, version);
    }
    
    /// <inheritdoc />
    public async Task PublishLogMessage(Guid instanceId, string instanceType, DistributedDataLogLevel logLevel, DateTime timestamp, string categoryName, string threadInfo, string message) {
        // The log entry goes into the pool first and is then fanned out to every client as
        // NotifyInstanceLogEntry.
        CallLocalPool(() => _localPool.PublishLogMessage(instanceId, instanceType, logLevel, timestamp, categoryName, threadInfo, message));
        await Clients.All.NotifyInstanceLogEntry(instanceId, instanceType, logLevel, timestamp, categoryName, threadInfo, message);
    }
}
