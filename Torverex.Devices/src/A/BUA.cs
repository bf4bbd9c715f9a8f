/*
 * Sends the status message type on the QueuedMesssage parameter as a single byte with sub-device
 * 0, and can hold the send back until a delay has passed. get_H gates E: while get_H is false, E
 * returns false without sending anything, and once get_H is true, E sends and returns false only
 * if VYA.H throws.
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
	internal sealed class BUA : WGA
	{
		public BUA(RdmIdentifier identifier, OYA port, RdmStatusMessageType statusType, int delaySeconds = 0) : base(identifier, port, RdmParameterId.QueuedMesssage)
		{
			// A status type of None is refused at construction, so every instance carries a type
			// other than None.
			if (statusType == RdmStatusMessageType.None)
			{
				throw new ArgumentException(KAE.H(26749), KAE.H(26852));
			}
			this.statusType = statusType;
			// The delay argument is multiplied by 1000, so the default of 0 makes get_H true at
			// once and an argument of 2 stores 2000.
			this.delayMicros = delaySeconds * 1000;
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
			if (!this.get_H())
			{
				return false;
			}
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

		public override bool get_H()
		{
			// The counter must move delayMicros past the value captured in createdMicros at
			// construction; created at 5000 with a delay of 2000, this is true from 7000 on.
			return this.delayMicros == 0L || HighResolutionCounter.MicrosValue >= this.createdMicros + this.delayMicros;
		}

		private readonly long delayMicros;

		private readonly RdmStatusMessageType statusType;

		private readonly long createdMicros = HighResolutionCounter.MicrosValue;
	}
}
