using System;
using Torverex.Contracts.Internal.KeyValueStore;

namespace Torverex.Contracts.Internal.PublishSubscribe
{
	/// <summary>
	/// Opens and closes the connection of the publish/subscribe service.
	/// </summary>
	public interface IPublishSubscribeConnector
	{
		/// <summary>
		/// Connects the publish/subscribe service.
		/// </summary>
		/// <returns>True if the connection was established, false otherwise.</returns>
		bool Connect();

		/// <summary>
		/// Closes the connection.
		/// </summary>
		void Close();

		/// <summary>
		/// Gets a value indicating whether the publish/subscribe service is connected.
		/// </summary>
		bool IsPublishSubscribeServiceConnected { get; }

		/// <summary>
		/// Raised after the publish/subscribe service connected.
		/// </summary>
		event EventHandler<ConnectionEventArgs> PublishSubscribeServiceConnected;

		/// <summary>
		/// Raised before the publish/subscribe service disconnects.
		/// </summary>
		event EventHandler<ConnectionEventArgs> PublishSubscribeServiceDisconnecting;
	}
}
