using System;

namespace Torverex.Contracts.Internal.PublishSubscribe
{
	/// <summary>
	/// Publishes messages and delivers the messages of subscribed channels.
	/// </summary>
	public interface IPublishSubscribe
	{
		/// <summary>
		/// Raised with the new availability when the service becomes available or unavailable.
		/// </summary>
		event EventHandler<bool> IsPublishSubscribeServiceAvailableChanged;

		bool IsPublishSubscribeServiceAvailable { get; }

		bool IsSubscribed( IPubSubChannel channel );

		void Publish( IPubSubChannel channel, IPubSubValue message );

		void Publish( string channel, string message );

		void Subscribe( IPubSubChannel channel, Action<IPubSubChannel, IPubSubValue> handler );

		void Unsubscribe( IPubSubChannel channel, Action<IPubSubChannel, IPubSubValue> handler );

		void Unsubscribe( IPubSubChannel channel );

		void UnsubscribeAll();
	}
}
