using System;
using System.Globalization;

namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// A sensor value of an ECube controller as its configuration shows it: whole numbers scaled
	/// by <see cref="Prefix"/> (a power of ten) in <see cref="Unit"/>. A new value is built for
	/// every reading.
	/// </summary>
	[Serializable]
	public sealed class ENetECubeSensorValue
	{
		public ECubeSensorType SensorType;
		public ECubeSensorUnit Unit;
		public ECubeSensorPrefix Prefix;
		public int Value;

		/// <summary>
		/// A value of 0 for a sensor that has not reported yet.
		/// </summary>
		public ENetECubeSensorValue(ECubeSensorType sensorType, ECubeSensorUnit unit)
		{
			SensorType = sensorType;
			Unit = unit;
		}

		public ENetECubeSensorValue(ENetECubeSensorData data)
		{
			SensorType = data.SensorType;
			Unit = data.Unit;
			Prefix = data.Prefix;
			Value = data.Value;
		}

		public ENetECubeSensorValue(ENetECubeSensorAveragedValue value)
		{
			SensorType = value.SensorType;
			Unit = value.Unit;
			Prefix = value.Prefix;
			Value = value.Value;
		}

		/// <summary>
		/// The value in the unit, e.g. 1500 with Milli gives 1.5.
		/// </summary>
		public double ToDouble()
		{
			return Value * Math.Pow(10, (sbyte)Prefix);
		}

		public override string ToString()
		{
			string unit = Unit.ToUnitString();
			string text = ToDouble().ToString(CultureInfo.InvariantCulture);
			return unit.Length == 0 ? text : text + " " + unit;
		}
	}
}
