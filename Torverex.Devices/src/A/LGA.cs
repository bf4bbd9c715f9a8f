/*
 * Sends a bit array as a parameter value by expanding it to bytes and passing them to VYA.E with
 * the sub-device index; E returns false if building or sending throws.
 */
using Torverex.Base.Utils;
using Torverex.Devices.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.AttributeDefinitions;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Structs;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;

namespace A
{
	internal sealed class LGA : PGA<BitArray>
	{
		public LGA(RdmIdentifier identifier, OYA port, RdmParameterId parameterId, BitArray value) : base(identifier, port, parameterId, value)
		{
		}

		public override bool E()
		{
			try
			{
				BitArray bitArray = base.Values[0];
				// Each bit becomes a whole byte of 0 or 1 rather than a packed bit, so bits true,
				// false, true yield {1, 0, 1}, and an empty bit array sends no bytes.
				byte[] array = new byte[bitArray.Length];
				for (int i = 0; i < bitArray.Length; i++)
				{
					array[i] = Convert.ToByte(bitArray[i]);
				}
				VYA.E(base.Identifier.RdmUniqueId, base.Port, (ushort)base.ParameterId, array, base.Identifier.SubDeviceIndex);
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}
	}
}
