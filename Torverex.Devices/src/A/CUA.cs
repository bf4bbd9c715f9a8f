/*
 * Builds a sensor value request with the parameter fixed to SensorValue, keeps the index given at
 * construction unchanged, and lets E send it through the port and report the outcome as a boolean.
 */
using Torverex.Base.Utils;
using Torverex.Devices.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.AttributeDefinitions;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Structs;
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;

namespace A
{
	/// <summary>
	/// Asks for one sensor's value by index.
	/// </summary>
	internal sealed class CUA : WGA
	{
		public CUA(RdmIdentifier identifier, OYA port, byte sensorIndex) : base(identifier, port, RdmParameterId.SensorValue)
		{
			this.sensorIndex = sensorIndex;
		}

		public byte SensorIndex
		{
			get
			{
				return this.sensorIndex;
			}
		}

		public override bool E()
		{
			try
			{
				// The payload is the single sensor index byte, addressed to the identifier's
				// sub-device.
				VYA.H(base.Identifier.RdmUniqueId, base.Port, (ushort)base.ParameterId, new byte[]
				{
					this.SensorIndex
				}, base.Identifier.SubDeviceIndex);
			}
			catch (Exception)
			{
				// Send exceptions are swallowed and turned into false, so callers check the return
				// value instead of catching.
				return false;
			}
			return true;
		}

		/// <summary>
		/// Readonly and set once in the constructor, so every call to E sends the same index.
		/// </summary>
		private readonly byte sensorIndex;
	}
}
