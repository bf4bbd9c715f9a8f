/*
 * Builds UdpReceiverRuntimeBlock instances for the UdpReceiverBlock type. It hands each one the
 * single UdpClientManager given to this factory, so every receiver block it creates registers its
 * listener with that same manager.
 */
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using System;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
	internal sealed class UdpReceiverRuntimeBlockFactory : RuntimeBlockFactory
	{
		private readonly UdpClientManager _udpClientManager;

		public UdpReceiverRuntimeBlockFactory(UdpClientManager udpClientManager)
			:base(UdpReceiverBlock.Type)
		{
			_udpClientManager = udpClientManager;
		}

		internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
		{
			// The workflow arguments are passed through unchanged; only the shared manager is
			// added.
			return new UdpReceiverRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, _udpClientManager, scheduleMode, scheduleInstance);
		}
	}
}
