using System;
using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// A sensor reading averaged by the device (environment detector): <see cref="Value"/> scaled
	/// by <see cref="Prefix"/> in <see cref="Unit"/>.
	/// </summary>
	[Serializable]
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public sealed class ENetECubeSensorAveragedValue
	{
		public ECubeSensorType SensorType;
		public ECubeSensorUnit Unit;
		public ECubeSensorPrefix Prefix;
		public int Value;
	}
}
