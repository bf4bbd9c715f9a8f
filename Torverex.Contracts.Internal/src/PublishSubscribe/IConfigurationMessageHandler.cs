using System.Collections.Generic;

namespace Torverex.Contracts.Internal.PublishSubscribe
{
	/// <summary>
	/// Handles the messages of the engine configuration channel.
	/// </summary>
	public interface IConfigurationMessageHandler
	{
		/// <summary>
		/// Gets the prefix of the messages this handler handles.
		/// </summary>
		string MessageIdentifier { get; }

		/// <returns>True if the message was valid and handled.</returns>
		bool HandleMessage( byte[] message, IGlobalConfigurationSubscriptionObserver globalConfigurationSubscriptionObserver, IDictionary<IEngineInstanceId, IConfigurationSubscriptionObserver> registeredConfigurationObservers );
	}
}
