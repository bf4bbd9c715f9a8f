using System;
using System.Collections.Generic;

namespace Torverex.DistributedData
{
    /// <summary>
    /// Provides details of the client that has just come online.
    /// </summary>
    public sealed class DataHubClientOnlineEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes the instance of the <see cref="DataHubClientOnlineEventArgs"/> class.
        /// </summary>
        /// <param name="isNewlyConnected">Value indicating whether the connection is new or was already established at some point.</param>
        /// <param name="instanceId">Unique identification of the client instance to which a new connection was made.</param>
        /// <param name="instanceName">A name of the client instance to which a new connection was made.</param>
        /// <param name="ipAddress">The IP address of the client instance from the perspective of the Data Hub. This may, but need not, be the address of the network interface the clients uses for Distributed Data communication.</param>
        /// <param name="instanceType">A label or name describing the type of the instance to which a new connection was made.</param>
        /// <param name="environmentName">The name of the environment of the instance to which the new connection was made (e.g. "test", "production", "development" or similar).</param>
        /// <param name="version">The version number of the Distributed Data API in use for the connection that was established.</param>
        /// <param name="additionalInformation">Read-only key-value parameters that were sent during connection establishment. Unlike other properties of the <see cref="DataHubClientOnlineEventArgs"/> class these parameters are not strictly defined and clients may provide implementation-specific information, too.</param>
        public DataHubClientOnlineEventArgs(
            bool isNewlyConnected,
            Guid instanceId,
            string instanceName,
            string ipAddress,
            string instanceType,
            string environmentName,
            Version version,
            IReadOnlyDictionary<string, string> additionalInformation)
        {
            // Nothing is validated here: every string, the version and the dictionary may be null
            // and are exposed exactly as passed.
            IsNewlyConnected = isNewlyConnected;
            // Being a Guid value, this can never be null, but Guid.Empty is accepted like any
            // other id.
            InstanceId = instanceId;
            InstanceName = instanceName;
            IpAddress = ipAddress;
            InstanceType = instanceType;
            EnvironmentName = environmentName;
            Version = version;
            // The dictionary reference is stored rather than copied. If the caller still holds a
            // mutable dictionary behind this read-only view, its later changes show through here.
            AdditionalInformation = additionalInformation;
        }

        /// <summary>
        /// Value indicating whether the connection is new or was already established at some point.
        /// </summary>
        public bool IsNewlyConnected { get; }

        /// <summary>
        /// Unique identification of the client instance to which a new connection was made.
        /// </summary>
        public Guid InstanceId { get; }

        /// <summary>
        /// A name of the client instance to which a new connection was made.
        /// </summary>
        public string InstanceName { get; }

        /// <summary>
        /// The IP address of the client instance from the perspective
        /// of the Data Hub. This may, but need not, be the address
        /// of the network interface the clients uses for
        /// Distributed Data communication.
        /// </summary>
        public string IpAddress { get; }

        /// <summary>
        /// A label or name describing the type of the instance to which a
        /// new connection was made.
        /// </summary>
        public string InstanceType { get; }

        /// <summary>
        /// The name of the environment of the instance to which the new
        /// connection was made (e.g. "test", "production", "development"
        /// or similar).
        /// </summary>
        public string EnvironmentName { get; }

        /// <summary>
        /// The version number of the Distributed Data API in use for the
        /// connection that was established.
        /// </summary>
        public Version Version { get; }

        /// <summary>
        /// Read-only key-value parameters that were sent during connection
        /// establishment. Unlike other properties of the
        /// <see cref="DataHubClientOnlineEventArgs"/> class these parameters
        /// are not strictly defined and clients may provide implementation-
        /// specific information, too.
        /// </summary>
        public IReadOnlyDictionary<string, string> AdditionalInformation { get; }
    }
}
