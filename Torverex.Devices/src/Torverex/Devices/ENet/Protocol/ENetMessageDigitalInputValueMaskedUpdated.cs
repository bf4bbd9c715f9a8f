namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Digital input values of a controller: <see cref="Values"/> for the inputs of <see cref="Mask"/>, <see cref="Changed"/> the inputs that changed.
	/// </summary>
	internal sealed class ENetMessageDigitalInputValueMaskedUpdated : ENet2Message
	{
		public MessageLayer1ENet MessageLayer1 = MessageLayer1ENet.Ecube;
		public MessageLayer2ECube MessageLayer2 = MessageLayer2ECube.Digitalio;
		public MessageLayer3EDigitalIo MessageLayer3 = MessageLayer3EDigitalIo.ValueMaskedUpdated;
		public uint Values;
		public uint Mask;
		public uint Changed;
	}
}
