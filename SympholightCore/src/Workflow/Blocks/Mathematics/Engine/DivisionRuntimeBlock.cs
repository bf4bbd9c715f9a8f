using System;
using System.Collections.Generic;
using System.Linq;
using Mathos.Parser;
using SympholightCore.Workflow.Blocks.Mathematics.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Mathematics.Engine
{
	#region Runtime block

	/// <summary>
	/// The division block runtime implementation.
	/// </summary>
	internal class DivisionRuntimeBlock : CommonMathRuntimeBlock
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="owner"></param>
		/// <param name="notifyInitialized"></param>
		/// <param name="blockId"></param>
		/// <param name="designTimeBlockIdentifier"></param>
		public DivisionRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized,
			Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
			: base(owner, notifyInitialized, Model.DivisionBlock.Type, blockId, designTimeBlockIdentifier,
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
				return true;
			}

			double result = this.GetInPortValue<double, double>(CommonMathBlock.InputOnePort, out waitingForBlocks);
			if (waitingForBlocks != null && waitingForBlocks.Count > 0)
			{
				return true;
			}

            // Only "Input2" is read, whatever InputCount says; if it is missing the divisor stays
            // 1, so the result equals input one.
            double value = 1;
            object baseValue = this.GetProperty(string.Format("Input{0}", 2))?.Value;
            if (baseValue != null)
            {
                value = (double)baseValue;
            }
            else
            {
                object inputPropertyValue = (GetPortById(string.Format("Input{0}", 2)) as RuntimeDataPort)?.GetCurrentValue();
                if (inputPropertyValue != null)
                {
                    value = (double)inputPropertyValue;
                }
            }

			// A divisor whose magnitude is below double.Epsilon counts as zero, and the exception
			// leaves the result port unchanged.
			if ((Math.Abs(value)) < double.Epsilon && Math.Abs(value) > -4.9E-324)
            {
				throw new DivideByZeroException("Division by zero is not defined.");
            }
			else
            {
				result /= value;
            }

			// assume value of number type for input one and result out
			this.GetPort<double, double>(CommonMathBlock.ResultOutPort).SetValueFromOwner(this, result);

			return true;
		}
	}

	#endregion
}
