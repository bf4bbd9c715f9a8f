/*
 * Sends one DateTime as a parameter value: E passes the first entry of Values, built from the
 * constructor's single value, to VYA.H with the device's unique id, port, parameter id and
 * sub-device index, returning false if that call throws.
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
	internal sealed class RGA : PGA<DateTime>
	{
		public RGA(RdmIdentifier identifier, OYA port, RdmParameterId parameterId, DateTime value) : base(identifier, port, parameterId, value)
		{
		}

		public override bool E()
		{
			try
			{
				VYA.H(base.Identifier.RdmUniqueId, base.Port, (ushort)base.ParameterId, base.Values[0], base.Identifier.SubDeviceIndex);
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}
	}
}
