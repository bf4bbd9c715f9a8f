namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Asks a controller for the digital inputs of <see cref="Mask"/>, to be polled every <see cref="PollTime"/> ms.
	/// </summary>
	internal sealed class ENetMessageDigitalInputRead : ENet2Message
	{
		public MessageLayer1ENet MessageLayer1 = MessageLayer1ENet.Ecube;
		public MessageLayer2ECube MessageLayer2 = MessageLayer2ECube.Digitalio;
		public MessageLayer3EDigitalIo MessageLayer3 = MessageLayer3EDigitalIo.Read;
		public uint Mask;
		public uint PollTime;
	}
}
