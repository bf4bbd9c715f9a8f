/*
 * Carries one or more 16-bit values for a parameter, and E sends the whole array through VYA.H
 * with the device's sub-device index, returning false if that call throws.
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
	internal sealed class JGA : PGA<ushort>
	{
		public JGA(RdmIdentifier identifier, OYA port, RdmParameterId parameterId, ushort[] values) : base(identifier, port, parameterId, values)
		{
		}

		public JGA(RdmIdentifier identifier, OYA port, RdmParameterId parameterId, ushort value) : base(identifier, port, parameterId, value)
		{
		}

		/// <summary>
		/// Signed values are reinterpreted bit for bit rather than range-checked, so -1 becomes
		/// 65535 and -32768 becomes 32768.
		/// </summary>
		public JGA(RdmIdentifier identifier, OYA port, RdmParameterId parameterId, short[] values) : this(identifier, port, parameterId, Array.ConvertAll<short, ushort>(values, (short item) => (ushort)item))
		{
		}

		/// <summary>
		/// A single short is wrapped in a one-element array so that it takes the same conversion
		/// path as the short[] overload.
		/// </summary>
		public JGA(RdmIdentifier identifier, OYA port, RdmParameterId parameterId, short value) : this(identifier, port, parameterId, new short[]
		{
			value
		})
		{
		}

		public override bool E()
		{
			try
			{
				VYA.H(base.Identifier.RdmUniqueId, base.Port, (ushort)base.ParameterId, base.Values, base.Identifier.SubDeviceIndex);
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}
	}
}
