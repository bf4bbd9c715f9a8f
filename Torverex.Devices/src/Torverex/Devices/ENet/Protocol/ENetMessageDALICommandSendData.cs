namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// A DALI frame for device <see cref="DeviceAddress"/> to be sent out by a controller, with
	/// <see cref="NumberOfArgumentBytes"/> further bytes.
	/// </summary>
	internal sealed class ENetMessageDALICommandSendData : ENetMessageDALI
	{
		public byte DeviceAddress;
		public Selector ControlSelector;
		public uint Value;
		public byte IsTransmitting;
		public byte NumberOfArgumentBytes;
		public byte[] AdditionalByteFields;

		public ENetMessageDALICommandSendData()
		{
			MessageLayer3 = MessageLayer3EDali.Command;
		}
	}
}
