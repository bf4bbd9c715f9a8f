using System;
using System.Collections.Generic;
using System.Linq;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Mathematics.Engine
{
	#region Runtime block

	/// <summary>
	/// The multiplication block runtime implementation.
	/// </summary>
	internal class MultiplicationRuntimeBlock : CommonMathRuntimeBlock
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="owner"></param>
		/// <param name="notifyInitialized"></param>
		/// <param name="blockId"></param>
		/// <param name="designTimeBlockIdentifier"></param>
		public MultiplicationRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized,
			Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
			: base(owner, notifyInitialized, Model.MultiplicationBlock.Type, blockId, designTimeBlockIdentifier,
				scheduleMode, scheduleInstance)
		{
		}

		/// <summary>
		/// Run the root element.
		/// </summary>
		/// <param name="initiator">The initiator of the run; this will be the block itself or
		/// the port in case of propagation.</param>
		/// <param name="initiatorDescriptor">This is either the event or the input port descriptor this run is triggered from.</param>
		/// <param name="remoteInitiator">The remote peer port in case of propagation.</param>
		/// <param name="waitingForBlocks">The blocks the run is waiting for.</param>
		/// <param name="blockRequestedReschedule">Can be used to report that the block needs rescheduling, e.g. because a continuos
		/// calculation is needed or a source, e.g. serial device is polled.</param>
		/// <returns></returns>
		protected override bool RunInternal(object initiator, object initiatorDescriptor,
			RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
		{
			waitingForBlocks = null;

			// A disabled block returns success without writing the result port.
			if (!Enabled)
			{
				// if block is disabled no event should be forwarded
				return true;
			}

			double result = this.GetInPortValue<double, double>(
				Engine.CommonMathBlock.InputOnePort, out waitingForBlocks);

			// InputCount includes the first input, so one is subtracted from it.
			long inputCount = this.GetPropertyValue<long, long>(Engine.CommonMathBlock.InputCountProperty) - 1;

			for (int i = 0; i < inputCount; i++)
			{
				// A missing operand counts as 0.0, which makes the whole product 0, e.g. 4 *
				// missing gives 0.
				double temp = 0.0;

				// A property named "InputN" takes precedence over a port of the same name.
				object baseValue = this.GetProperty(string.Format("Input{0}", i + 2))?.Value;
				if (baseValue != null)
				{
					temp = (double)baseValue;
				}
				else
				{
					object inputPropertyValue = (GetPortById(string.Format("Input{0}", i + 2)) as RuntimeDataPort)?.GetCurrentValue();
					if (inputPropertyValue != null)
					{
						temp = (double)inputPropertyValue;
					}
				}
				result *= temp;
			}

			// assume value of number type for input one and result out
			this.GetPort<double, double>(Engine.CommonMathBlock.ResultOutPort).SetValueFromOwner(this, result);

			return true;
		}
	}

	#endregion
}
