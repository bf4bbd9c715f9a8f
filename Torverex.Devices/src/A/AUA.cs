/*
 * Sends a single struct value of type T as a parameter to the identified device: E passes the
 * first entry of Values to VYA.H<T>, together with the device's unique id, port, numeric parameter
 * id and sub-device index, and returns false if that call throws, true otherwise.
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
	internal sealed class AUA<T> : PGA<T> where T : struct
	{
		public AUA(RdmIdentifier identifier, OYA port, RdmParameterId parameterId, T value) : base(identifier, port, parameterId, value)
		{
		}

		public override bool E()
		{
			try
			{
				VYA.H<T>(base.Identifier.RdmUniqueId, base.Port, (ushort)base.ParameterId, base.Values[0], base.Identifier.SubDeviceIndex);
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}
	}
}
