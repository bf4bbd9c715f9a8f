namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Output configuration of a dimmer (layer 2 <see cref="MessageLayer2Dim.ConfigData"/>, or
	/// <see cref="MessageLayer2Dim.AnalogConfigData"/> for an analog output): the ramp, the
	/// multiplier stages, the overlap and the curve (rise and fall, or levels) with its target and
	/// tolerance, to take effect at <see cref="SyncReference"/>.
	/// </summary>
	internal sealed class ENetMessageDimConfigData : ENet2Message
	{
		public MessageLayer1ENet MessageLayer1 = MessageLayer1ENet.Dim;
		public MessageLayer2Dim MessageLayer2 = MessageLayer2Dim.ConfigData;
		public byte Id;
		public byte Level;
		public DimmerRampRate Rate;
		public DimmerDurationType RateHighRes;
		public DimmerDurationType DurationType;
		public uint Duration;
		public uint Target;
		public uint Tolerance;
		public ushort FirstMultDuration;
		public ushort FirstMultFreq;
		public ushort SecondMultDuration;
		public ushort SecondMultFreq;
		public ushort Overlap;
		public ushort OverlapHighRes;
		public byte OverlapStart;
		public byte OverlapEnd;
		public uint SyncReference;
		public byte[] Rise;
		public byte[] Fall;
		public byte[] Levels;
	}
}
