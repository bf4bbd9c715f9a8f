/*
 * Outputs the logical negation of a boolean input. Each run reads the input port; if the read
 * reports upstream blocks still pending, the output stays unchanged and that list goes back to the
 * engine through waitingForBlocks. A single shared factory creates the blocks.
 */
namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    using System;
	using System.Collections.Generic;
    using SympholightCore.Workflow.Model;
    using SympholightCore.Workflow.Engine;

    using SympholightCore.Workflow.Blocks.Misc.Model;

    internal sealed class InverterRuntimeBlock : RuntimeBlock
    {
        public InverterRuntimeBlock(
            RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized,
            Guid blockId,
            object designTimeBlockIdentifier,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance)
            : base(
                owner,
                notifyInitialized,
                InverterBlock.Type,
                blockId,
                designTimeBlockIdentifier,
                scheduleMode,
                scheduleInstance,
                null)
        {
            _inPort = GetPort(InverterBlock.Input);
            _outPort = GetPort(InverterBlock.Output);
        }

        protected override bool RunInternal(
            object initiator,
            object initiatorDescriptor,
            RuntimePort remoteInitiator,
            out List<RuntimeBlock> waitingForBlocks,
            ref  bool blockRequestedReschedule)
        {
            bool inValue;
            // The read fills waitingForBlocks, which is handed straight back to the caller.
            _inPort.GetValue(_inPort, out inValue, out waitingForBlocks);
            
            // The output is written only when no upstream blocks are pending, so it never holds a
            // value from an incomplete read.
            if (waitingForBlocks == null)
            {
                _outPort.SetValueFromOwner(this, !inValue);
            }

            return true;
        }

        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            // Any property change reschedules the block so the output is computed again on the
            // next run.
            Owner.ScheduleBlock(this);
        }

        private readonly RuntimeDataPort<bool> _outPort;
        private readonly RuntimeDataPort<bool> _inPort;
    }

    internal sealed class InverterRuntimeBlockFactory : RuntimeBlockFactory
    {
        /// <summary>
        /// The constructor is private, so this shared instance is the only factory.
        /// </summary>
        public static InverterRuntimeBlockFactory Instance = new InverterRuntimeBlockFactory();

        private InverterRuntimeBlockFactory()
            : base(InverterBlock.Type)
        {
        }

        internal override RuntimeBlock CreateRuntimeBlock(
            RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized,
            Guid blockId,
            object designTimeBlockIdentificator,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance)
        {
            return new InverterRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance);
        }
    }
}
