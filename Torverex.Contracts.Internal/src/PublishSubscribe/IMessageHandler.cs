namespace Torverex.Contracts.Internal.PublishSubscribe
{
	/// <summary>
	/// Handles one kind of repository message, told by its four-character prefix.
	/// </summary>
	public interface IMessageHandler
	{
		/// <summary>
		/// Gets the prefix of the messages this handler handles.
		/// </summary>
		string MessageIdentifier { get; }

		/// <returns>True if the message was valid and handled.</returns>
		bool HandleMessage( byte[] message, IRepositorySubscriptionObserver observer );
	}
}
