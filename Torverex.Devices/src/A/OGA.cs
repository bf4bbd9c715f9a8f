/*
 * Carries one or more 32-bit values for a parameter, and E sends the whole array through VYA.H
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
	internal sealed class OGA : PGA<uint>
	{
		public OGA(RdmIdentifier identifier, OYA port, RdmParameterId parameterId, uint[] values) : base(identifier, port, parameterId, values)
		{
		}

		public OGA(RdmIdentifier identifier, OYA port, RdmParameterId parameterId, uint value) : base(identifier, port, parameterId, value)
		{
		}

		/// <summary>
		/// Signed ints are reinterpreted bit for bit with no range check, so -1 becomes 4294967295
		/// and int.MinValue becomes 2147483648.
		/// </summary>
		public OGA(RdmIdentifier identifier, OYA port, RdmParameterId parameterId, int[] values) : this(identifier, port, parameterId, Array.ConvertAll<int, uint>(values, (int item) => (uint)item))
		{
		}

		/// <summary>
		/// A single int is wrapped in a one-element array so that it goes through the same
		/// conversion as the int[] overload.
		/// </summary>
		public OGA(RdmIdentifier identifier, OYA port, RdmParameterId parameterId, int value) : this(identifier, port, parameterId, new int[]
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
