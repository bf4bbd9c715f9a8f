namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// The device asks for the block of the given sequence number, which confirms the blocks
	/// before it.
	/// </summary>
	internal sealed class ENetStreamRequest : ENetStream
	{
		public ENetStreamRequest()
			: base(MessageLayer2Stream.Req)
		{
		}
	}
}
