using System;

namespace Torverex.Contracts.Internal.KeyValueStore
{
	/// <summary>
	/// Opens and closes the connection of the key-value data store.
	/// </summary>
	public interface IDataStoreConnector
	{
		/// <summary>
		/// Connects the data store client.
		/// </summary>
		/// <returns>True if the connection was established, false otherwise.</returns>
		bool Connect();

		/// <summary>
		/// Closes the connection.
		/// </summary>
		void Close();

		/// <summary>
		/// Gets a value indicating whether the data store client is connected.
		/// </summary>
		bool IsDataStoreClientConnected { get; }

		/// <summary>
		/// Raised after the data store client connected.
		/// </summary>
		event EventHandler<ConnectionEventArgs> DataStoreConnected;

		/// <summary>
		/// Raised before the data store client disconnects.
		/// </summary>
		event EventHandler<ConnectionEventArgs> DataStoreDisconnecting;
	}
}
