/*
 * Issues a parameter request that carries no value: E passes only the device's unique id, port,
 * numeric parameter id and sub-device index to VYA.I, returning false if that call throws and true
 * otherwise.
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
	internal sealed class EUA : WGA
	{
		public EUA(RdmIdentifier identifier, OYA port, RdmParameterId parameterId) : base(identifier, port, parameterId)
		{
		}

		public override bool E()
		{
			try
			{
				VYA.I(base.Identifier.RdmUniqueId, base.Port, (ushort)base.ParameterId, base.Identifier.SubDeviceIndex);
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}
	}
}
