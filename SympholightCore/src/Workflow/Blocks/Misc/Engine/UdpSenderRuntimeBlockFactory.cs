/*
 * Builds UdpSenderRuntimeBlock instances for the UdpSenderBlock type. It gives every block it
 * creates the one UdpClientManager passed to this factory, so sender blocks with a fixed sender
 * port register with the same manager as the receiver blocks that share it.
 */
using Torverex.Base.Utils;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using System;
using System.Net.Sockets;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
	internal sealed class UdpSenderRuntimeBlockFactory : RuntimeBlockFactory
	{
		private readonly UdpClientManager _udpClientManager;

		public UdpSenderRuntimeBlockFactory(UdpClientManager udpClientManager)
			: base(UdpSenderBlock.Type)
		{
			_udpClientManager = udpClientManager;
		}

		internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
		{
			// The workflow arguments are forwarded as given, and the shared manager is added so
			// each block can register its source port.
			return new UdpSenderRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, _udpClientManager, scheduleMode, scheduleInstance);
		}
	}
}
