using System.Net;

namespace Torverex.Contracts.Internal.KeyValueStore
{
	/// <summary>
	/// One network endpoint of the key-value store server.
	/// </summary>
	public interface IConnectorEndpoint
	{
		/// <summary>
		/// Gets a value indicating whether <see cref="Ip"/> is used instead of <see cref="Host"/>.
		/// </summary>
		bool UseIp { get; }

		/// <summary>
		/// Gets the host name of the endpoint.
		/// </summary>
		string Host { get; }

		/// <summary>
		/// Gets the IP address of the endpoint.
		/// </summary>
		IPAddress Ip { get; }

		/// <summary>
		/// Gets the port of the endpoint.
		/// </summary>
		int Port { get; }
	}
}
