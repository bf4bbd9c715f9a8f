/*
 * Declares the asynchronous calls of a data hub client, grouped by purpose: instance presence, log
 * entries and time sync; remote configuration of one target instance, where instanceType is
 * nullable; and repository replication. Each call that names a repository also carries an int
 * version, and NotifyRepositoryUpdated carries both the old and new versions. Object properties,
 * property changes and method parameters travel as raw byte arrays, so their encoding is not fixed
 * by this contract.
 */
namespace Torverex.DistributedData.NetCore;

public interface IDataHubClient
{
    Task NotifyInstanceOnline(
        bool isNewlyConnected,
        Guid instanceId,
        string instanceName,
        string? ipAddress,
        string instanceType,
        string environmentName,
        Version version, Dictionary<string, string> additionalInformation);

    Task NotifyInstanceLogEntry(
        Guid instanceId,
        string instanceType,
        DistributedDataLogLevel logLevel,
        DateTime timestamp,
        string categoryName,
        string threadInfo,
        string message);

    Task NotifyTimeSync(
        int sequenceNumber,
        long requestClientTimestamp,
        long requestServerTimestamp);

    Task NotifyConfigureInstance(
        Guid targetInstance,
        string? instanceType,
        string optionKey,
        bool asList,
        string[] values);

    Task NotifyResetInstanceConfiguration(
        Guid targetInstance,
        string? instanceType);

    Task NotifyStartBulkUpdate(
        string repositoryName,
        int version);

    Task NotifyRepositoryUpdated(
        string repositoryName,
        int oldVersion,
        int newVersion);

    Task NotifyCreateObject(
        string repositoryName,
        int version,
        string objectType,
        string? objectIdentifier);

    /// <summary>
    /// Objects travel as three separate arrays (types, identifiers and serialized property blobs)
    /// rather than as one array of records, and the byte[][] gives each object its own property
    /// bytes.
    /// </summary>
    Task NotifyResynchronizeObjectList(
        string repositoryName,
        int version,
        bool removeExcessObjects,
        string[] objectTypes,
        string[] objectIdentifiers,
        byte[][] objectProperties);

    Task RequestEnumerateObjectList(
        string repositoryName,
        int version);

    Task NotifyResynchronizeCompleted();

    Task NotifyChangeObjectProperty(
        string repositoryName,
        int version,
        string? objectIdentifier,
        string changedProperty,
        byte[] newValue);

    /// <summary>
    /// Unlike NotifyChangeObjectProperty, the identifier here is non-nullable, and all changed
    /// properties travel together in one byte array.
    /// </summary>
    Task NotifyChangeObjectProperties(
        string repositoryName,
        int version,
        string objectIdentifier,
        byte[] changedProperties);

    /// <summary>
    /// Method invocations name a targetInstance, unlike the other repository calls, and pass their
    /// parameters as raw bytes.
    /// </summary>
    Task NotifyInvokeObjectMethod(
        Guid targetInstance,
        string repositoryName,
        int version,
        string? objectIdentifier,
        string methodName,
        byte[] parameters);

    Task NotifyInvokeRepositoryMethod(
        Guid targetInstance,
        string repositoryName,
        int version,
        string methodName,
        byte[] parameters);

    Task NotifyDeleteObject(
        string repositoryName,
        int version,
        string? objectIdentifier);

    Task NotifyClearRepository(
        string repositoryName,
        int version);

    Task NotifyEndBulkUpdate(
        string repositoryName,
        int version);
}
