/*
 * Carries one or more bytes for a parameter, and E sends the whole array through VYA.E with the
 * device's sub-device index, returning false if that call throws.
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
	internal sealed class VGA : PGA<byte>
	{
		public VGA(RdmIdentifier identifier, OYA port, RdmParameterId parameterId, byte value) : base(identifier, port, parameterId, value)
		{
		}

		public VGA(RdmIdentifier identifier, OYA port, RdmParameterId parameterId, byte[] values) : base(identifier, port, parameterId, values)
		{
		}

		/// <summary>
		/// A single sbyte is wrapped in an array and goes through the sbyte[] overload.
		/// </summary>
		public VGA(RdmIdentifier identifier, OYA port, RdmParameterId parameterId, sbyte value) : this(identifier, port, parameterId, new sbyte[]
		{
			value
		})
		{
		}

		/// <summary>
		/// Signed bytes are reinterpreted bit for bit, so -1 becomes 255 and -128 becomes 128.
		/// </summary>
		public VGA(RdmIdentifier identifier, OYA port, RdmParameterId parameterId, sbyte[] values) : this(identifier, port, parameterId, Array.ConvertAll<sbyte, byte>(values, (sbyte item) => (byte)item))
		{
		}

		public override bool E()
		{
			try
			{
				VYA.E(base.Identifier.RdmUniqueId, base.Port, (ushort)base.ParameterId, base.Values, base.Identifier.SubDeviceIndex);
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}
	}
}
