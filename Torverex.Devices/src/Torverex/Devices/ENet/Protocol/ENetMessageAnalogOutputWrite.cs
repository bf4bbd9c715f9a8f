namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Sets the analog outputs of a controller.
	/// </summary>
	internal sealed class ENetMessageAnalogOutputWrite : ENet2Message
	{
		public MessageLayer1ENet MessageLayer1 = MessageLayer1ENet.Ecube;
		public MessageLayer2ECube MessageLayer2 = MessageLayer2ECube.Analogio;
		public MessageLayer3EAnalogIo MessageLayer3 = MessageLayer3EAnalogIo.Write;
		public uint Values;
	}
}
