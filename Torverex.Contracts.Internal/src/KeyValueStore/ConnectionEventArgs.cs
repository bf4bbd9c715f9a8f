using System;

namespace Torverex.Contracts.Internal.KeyValueStore
{
	/// <summary>
	/// Event data of a connection that was made or is about to be closed.
	/// </summary>
	public class ConnectionEventArgs : System.EventArgs
	{
		/// <summary>
		/// Initializes a new instance of <see cref="ConnectionEventArgs"/>.
		/// </summary>
		/// <param name="endpoints">The endpoints of the connection.</param>
		public ConnectionEventArgs( IConnectorEndpoint[] endpoints )
		{
			Endpoints = endpoints;
		}

		/// <summary>
		/// Gets the endpoints of the connection.
		/// </summary>
		public IConnectorEndpoint[] Endpoints { get; }
	}
}
