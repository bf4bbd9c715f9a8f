/*
 * Holds what a script supplies for one RDM command: a parameter id, a get-or-set flag and the
 * payload bytes. The constructor rejects a null payload and stores the given array reference.
 */
using Torverex.License.Contracts.Internal;
using Torverex.Contracts.Rdm;
using System;

namespace Torverex.Sympholight.Scripting.Api {
    internal sealed class RdmCommand : IRdmCommand {

		public RdmCommand(ushort pid, bool isGetCommand, byte[] payload) {

			if (payload == null) {
				throw new ArgumentNullException("payload");
			}

			Pid = pid;
			IsGetCommand = isGetCommand;
			Payload = payload;

		}

		#region Properties & Fields

		public ushort Pid { get; set; }

		public bool IsGetCommand { get; set; }

		public byte[] Payload { get; set; }

		#endregion
	}
}
