namespace Torverex.Contracts.Internal.PublishSubscribe
{
	/// <summary>
	/// A message sent over a publish/subscribe channel.
	/// </summary>
	public interface IPubSubValue
	{
		byte[] Message { get; }
	}
}
