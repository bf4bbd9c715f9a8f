/*
 * Mirrors the input port for event-out descriptors, raising OutputEventExecutionRequested on each
 * OnOutputEventExecutionRequested call.
 */
using System;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model
{
	public sealed class DesignTimeEventOutPort : DesignTimePort, IDesignTimeEventOutPort
	{
		public DesignTimeEventOutPort(EventOutPortDescriptor portDescriptor, IDesignTimeBlock owner)
			: base(portDescriptor, owner)
		{
		}

		public event EventHandler? OutputEventExecutionRequested;

		public void OnOutputEventExecutionRequested()
		{
			// With no subscribers this does nothing; handlers receive this port as sender.
			OutputEventExecutionRequested?.Invoke(this, EventArgs.Empty);
		}
	}
}
