namespace Torverex.Contracts.Internal.PublishSubscribe
{
	/// <summary>
	/// Subscribes the channels of repositories and engine configurations and hands their messages
	/// to the registered observers.
	/// </summary>
	public interface ISubscriptionObserver
	{
		void RegisterRepositoryObserver( IRepositorySubscriptionObserver repositoryObserver );

		void RegisterConfigurationObserver( IEngineInstanceId id, IConfigurationSubscriptionObserver configurationObserver );
	}
}
