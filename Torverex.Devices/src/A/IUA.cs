/*
 * Requests the StatusMessages parameter for a given status message type, sent as a single byte. E
 * passes sub-device 0 rather than the identifier's sub-device index and returns false if VYA.H
 * throws. Unlike BUA, the constructor accepts any status type, None included, and applies no
 * delay.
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
	internal sealed class IUA : WGA
	{
		public IUA(RdmIdentifier identifier, OYA port, RdmStatusMessageType statusType) : base(identifier, port, RdmParameterId.StatusMessages)
		{
			this.statusType = statusType;
		}

		public RdmStatusMessageType StatusType
		{
			get
			{
				return this.statusType;
			}
		}

		public override bool E()
		{
			try
			{
				VYA.H(base.Identifier.RdmUniqueId, base.Port, (ushort)base.ParameterId, new byte[]
				{
					(byte)this.StatusType
				}, 0);
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		private readonly RdmStatusMessageType statusType;
	}
}
