namespace Torverex.Contracts.Internal.PublishSubscribe
{
	/// <summary>
	/// A publish/subscribe channel; a name with wildcards ('?', '*') is a channel pattern.
	/// </summary>
	public interface IPubSubChannel
	{
		string Name { get; }
	}
}
