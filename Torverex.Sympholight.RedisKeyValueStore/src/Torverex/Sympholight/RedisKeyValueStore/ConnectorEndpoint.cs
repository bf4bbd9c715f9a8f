/*
 * Holds a validated network endpoint given either as an IP address or as a host name, with UseIp
 * telling which of Ip or Host was set; the other one stays null.
 */
using System.Net;

namespace Torverex.Sympholight.RedisKeyValueStore
{
	using System;
	using Contracts.Internal.KeyValueStore;
	using Torverex.Sympholight.RedisKeyValueStore.Properties;

	internal class ConnectorEndpoint : IConnectorEndpoint
	{
		public ConnectorEndpoint(IPAddress ip, int port)
		{
			if (ip == null)
			{
				throw new ArgumentNullException("ip");
			}

			// Only negative ports are rejected, so zero and values above 65535 pass.
			if (port < 0)
			{
				throw new ArgumentException(Resources.ArgumentExceptionPortBelowZero);
			}

			this.Ip = ip;
			this.Port = port;
			this.UseIp = true;
		}

		public ConnectorEndpoint(string host, int port)
		{
			if (host == null)
			{
				throw new ArgumentNullException("host");
			}

			if (port < 0)
			{
				throw new ArgumentException(Resources.ArgumentExceptionPortBelowZero);
			}

			this.Host = host;
			this.Port = port;
			this.UseIp = false;
		}

		public bool UseIp { get; }

		public string Host { get; }

		public IPAddress Ip { get; }

		public int Port { get; }
	}
}
