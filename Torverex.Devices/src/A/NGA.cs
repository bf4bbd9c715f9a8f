/*
 * Issues a parameter request without a value through VYA.K, passing the device's unique id, port,
 * numeric parameter id and sub-device index. SGA builds it for set-event, comms-status and
 * factory-defaults attributes. E returns false if VYA.K throws.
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
	internal sealed class NGA : WGA
	{
		public NGA(RdmIdentifier identifier, OYA port, RdmParameterId parameterId) : base(identifier, port, parameterId)
		{
		}

		public override bool E()
		{
			try
			{
				VYA.K(base.Identifier.RdmUniqueId, base.Port, (ushort)base.ParameterId, base.Identifier.SubDeviceIndex);
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}
	}
}
