using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// A temperature reading with its range, as ENet devices report it: whole numbers scaled by
	/// <see cref="Prefix"/> (Milli: thousandths) in <see cref="Unit"/>.
	/// </summary>
	[Serializable]
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public sealed class ENetTemperature
	{
		public int Value;
		public int MinValue;
		public int MaxValue;
		public ENetPrefix Prefix;
		public ENetUnit Unit;

		/// <summary>
		/// The value in the unit, e.g. 45123 milli Centigrade gives "45.123 °C".
		/// </summary>
		public string GetTemperatureString(int value)
		{
			double divisor = Prefix switch
			{
				ENetPrefix.Deci => 10.0,
				ENetPrefix.Centi => 100.0,
				ENetPrefix.Milli => 1000.0,
				_ => 1.0
			};
			string text = (value / divisor).ToString(CultureInfo.InvariantCulture);
			return Unit == ENetUnit.Centigrade ? text + " °C" : text;
		}

		/// <summary>
		/// The value in the unit, e.g. 45123 milli Centigrade gives 45.123.
		/// </summary>
		public double ToDouble()
		{
			double divisor = Prefix switch
			{
				ENetPrefix.Deci => 10.0,
				ENetPrefix.Centi => 100.0,
				ENetPrefix.Milli => 1000.0,
				_ => 1.0
			};
			return Value / divisor;
		}

		public override string ToString() => GetTemperatureString(Value);
	}
}
