using System;
using System.Net;
using Torverex.Contracts.Internal.KeyValueStore;
using StackExchange.Redis;

namespace Torverex.Sympholight.RedisKeyValueStore.Redis
{
    /// <summary>
    ///     Implementation of the connector endpoint for a Redis server
    /// </summary>
    internal sealed class ConnectorEndpoint : IConnectorEndpoint
    {
        /// <summary>
        ///     Whether the IP address is used to connect
        /// </summary>
        private readonly bool useIp;

        /// <summary>
        ///     The host address
        /// </summary>
        private readonly string host;

        /// <summary>
        ///     The host as IP
        /// </summary>
        private readonly IPAddress ip;

        /// <summary>
        ///     The servers port
        /// </summary>
        private readonly int port;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ConnectorEndpoint" /> class.
        /// </summary>
        /// <param name="ip">The host address as IP.</param>
        /// <param name="port">The servers port.</param>
        /// <exception cref="System.ArgumentNullException">ip</exception>
        public ConnectorEndpoint(IPAddress ip, int port)
        {
            if (ip == null)
                throw new ArgumentNullException(nameof(ip));

            // Only negative ports are rejected, so 0 and values above 65535 pass this check.
            if (port < 0)
                throw new ArgumentException(Resources.ArgumentExceptionPortBelowZero);

            this.ip = ip;
            this.port = port;
            // UseIp says which constructor ran, so only Ip is set here and Host stays null.
            useIp = true;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ConnectorEndpoint" /> class.
        /// </summary>
        /// <param name="host">The host address.</param>
        /// <param name="port">The servers port.</param>
        /// <exception cref="System.ArgumentNullException">host</exception>
        public ConnectorEndpoint(string host, int port)
        {
            // An empty host string passes this check, since only null is rejected.
            if (host == null)
                throw new ArgumentNullException(nameof(host));

            if (port < 0)
                throw new ArgumentException(Resources.ArgumentExceptionPortBelowZero);

            this.host = host;
            this.port = port;
            // This is the mirror of the IP constructor, so only Host is set and Ip stays null.
            // Callers must check UseIp before reading either one.
            useIp = false;
        }

        /// <summary>
        ///     Gets a value indicating whether to use <see cref="IConnectorEndpoint.Ip" /> instead of the
        ///     <see cref="IConnectorEndpoint.Host" /> to connect to the server.
        /// </summary>
        /// <value>
        ///     <c>true</c> if the <see cref="IConnectorEndpoint.Ip" /> should be used to connect to the server; otherwise,
        ///     <c>false</c> to connect via <see cref="IConnectorEndpoint.Host" />.
        /// </value>
        public bool UseIp => useIp;

        /// <summary>
        ///     Gets the host or IP address to connect to.
        /// </summary>
        /// <value>
        ///     The host or IP address to connect to.
        /// </value>
        public string Host => host;

        /// <summary>
        ///     Gets the host as an IP address to connect to.
        /// </summary>
        /// <value>
        ///     The host as an IP address to connect to.
        /// </value>
        public IPAddress Ip => ip;

        /// <summary>
        ///     Gets the port of the server.
        /// </summary>
        /// <value>
        ///     The port.
        /// </value>
        public int Port => port;
    }
}
