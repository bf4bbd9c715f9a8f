/*
 * Mutable sender address pairing a controller id with an optional port index. PortId stays null
 * until it is assigned.
 */
namespace Torverex.Devices
{
	using System;
	using Torverex.Contracts.Rdm;

	internal sealed class RdmSenderId : IRdmSenderId
	{
		#region Constructor
		public RdmSenderId()
		{
		}
		#endregion

		#region IRdmSenderId Members
		public Guid ControllerId { get; set; }

		public byte? PortId { get; set; }
		#endregion
	}
}
