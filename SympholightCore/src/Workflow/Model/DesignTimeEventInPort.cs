/*
 * Builds a port from an event-in descriptor and its owning block, adding an event raised on each
 * OnInputEventExecutionRequested call.
 */
using System;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model
{
	public sealed class DesignTimeEventInPort : DesignTimePort, IDesignTimeEventInPort
	{
		public DesignTimeEventInPort(EventInPortDescriptor portDescriptor, IDesignTimeBlock owner)
			: base(portDescriptor, owner)
		{
		}

		public event EventHandler? InputEventExecutionRequested;

		public void OnInputEventExecutionRequested()
		{
			// With no subscribers this does nothing; handlers receive this port as sender.
			InputEventExecutionRequested?.Invoke(this, EventArgs.Empty);
		}
	}
}
