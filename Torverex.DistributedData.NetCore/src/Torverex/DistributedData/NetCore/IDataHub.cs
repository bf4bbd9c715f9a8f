namespace Torverex.DistributedData.NetCore;

#nullable enable

/// <summary>
/// The methods that clients call on the DataHub.
/// </summary>
public interface IDataHub
{
    Task PublishInstanceOnline(bool isNewlyConnected, Guid instanceId, string instanceName, string instanceType, string environmentName, Version version, Dictionary<string, string> additionalInformation);

    Task SendTimeSync(int sequenceNumber, long clientTimestamp);

    Task RequestResynchronize();

    Task RequestResynchronizeSingleRepository(string repositoryName, int version);

    Task PublishConfigureInstance(Guid targetInstance, string instanceType, string optionKey, bool asList, string?[]? values);

    Task PublishResetInstanceConfiguration(Guid targetInstance, string? instanceType);

    Task ReportCurrentConfiguration(Guid sourceInstance, string instanceType, Dictionary<string, string> configuration);

    Task PublishStartBulkUpdate(string repositoryName, int version);

    Task PublishRepositoryUpdated(string repositoryName, int oldVersion, int newVersion);

    Task PublishCreateObject(string repositoryName, int version, string objectType, string objectIdentifier);

    Task PublishExistingObjects(string repositoryName, int version, string[] objectTypes, string[] objectIdentifiers, byte[][] objectProperties);

    Task PublishChangeObjectProperty(string repositoryName, int version, string objectIdentifier, string changedProperty, byte[] newValue);

    Task PublishChangeObjectProperties(string repositoryName, int version, string objectIdentifier, byte[] changedProperties);

    Task PublishInvokeObjectMethod(Guid targetInstance, string repositoryName, int version, string objectIdentifier, string methodName, byte[] parameters);

    Task PublishInvokeRepositoryMethod(Guid targetInstance, string repositoryName, int version, string methodName, byte[] parameters);

    Task PublishDeleteObject(string repositoryName, int version, string objectIdentifier);

    Task PublishClearRepository(string repositoryName, int version);

    Task PublishEndBulkUpdate(string repositoryName, int version);

    Task PublishLogMessage(Guid instanceId, string instanceType, DistributedDataLogLevel logLevel, DateTime timestamp, string categoryName, string threadInfo, string message);
}
