using Torverex.DistributedData;

namespace Torverex.Sympholight.PublicApi.Information;

/// <summary>
/// Defines information about a connected component.
/// </summary>
public class ConnectedServiceInfo
{
    /// <summary>
    /// The wrapper keeps the client info by reference, so each property reads the latest values at
    /// serialisation time.
    /// </summary>
    private readonly DataHubClientOnlineInfo _dataHubClientOnlineInfo;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="dataHubClientOnlineInfo"><see cref="DataHubClientOnlineInfo"/> object containing service information.</param>
    /// <exception cref="ArgumentNullException"><paramref name="dataHubClientOnlineInfo"/> cannot be <c>null</c>.</exception>
    public ConnectedServiceInfo(DataHubClientOnlineInfo dataHubClientOnlineInfo)
    {
        // A null argument fails here at construction rather than later when a property is
        // serialised.
        _dataHubClientOnlineInfo = dataHubClientOnlineInfo ?? throw new ArgumentNullException(nameof(dataHubClientOnlineInfo));
    }

    /// <summary>
    /// Gets the instance identifier of the service to which this object refers.
    /// </summary>
    public string InstanceId => _dataHubClientOnlineInfo.LastOnlineNotificationData.InstanceId.ToString();

    /// <summary>
    /// Gets the instance type.
    /// </summary>
    public string InstanceType => _dataHubClientOnlineInfo.LastOnlineNotificationData.InstanceType;

    /// <summary>
    /// Gets the instance name.
    /// </summary>
    public string InstanceName => _dataHubClientOnlineInfo.LastOnlineNotificationData.InstanceName;

    /// <summary>
    /// Gets the IP address used by the service when the online notification was sent.
    /// </summary>
    public string IpAddress => _dataHubClientOnlineInfo.LastOnlineNotificationData.IpAddress;

    /// <summary>
    /// Gets a textual description of the environment on which the instance is running.
    /// </summary>
    public string SystemDescription => _dataHubClientOnlineInfo.LastOnlineNotificationData.EnvironmentName;

    /// <summary>
    /// Gets the version numbern of the service.
    /// </summary>
    public string Version => _dataHubClientOnlineInfo.LastOnlineNotificationData.Version.ToString(3);

    /// <summary>
    /// Timestamp indicating the last time the service issued an online notification.
    /// </summary>
    public DateTime LastSeen => _dataHubClientOnlineInfo.LastSeen;

    /// <summary>
    /// Gets a dictionary containing extra information issued by the service.
    /// </summary>
    public IReadOnlyDictionary<string, string> AdditionalInformation => _dataHubClientOnlineInfo.LastOnlineNotificationData.AdditionalInformation;
}
