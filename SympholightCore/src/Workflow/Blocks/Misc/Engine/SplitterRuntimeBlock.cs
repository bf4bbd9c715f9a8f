/*
 * Distributes one input to all outputs of the block. If a port named DataInPort exists, its value
 * is read and, once no upstream block is pending, written to every other data port. The generic
 * type for that write is chosen from the input's data type: double, Int64, string, bool or
 * DateTime. Otherwise, if a port named EventInPort exists, every event output port fires. The
 * method returns true when either input port exists and false when neither does.
 */
using System;
using System.Collections.Generic;

using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using SympholightCore.Workflow.Model.Blocks;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    /// <summary>
    /// <see cref="RuntimeBlock"/> implementation for the <see cref="SplitterBlock"/>.
    /// </summary>
    sealed class SplitterRuntimeBlock : RuntimeBlock
    {
        /// <summary>
        /// initialization
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="notifyInitialized"></param>
        /// <param name="blockId"></param>
        /// <param name="designTimeBlockIdentifier"></param>
        public SplitterRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized,
                                   Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance) :
            base(owner, notifyInitialized, SplitterBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance)
        {
        }

        /// <summary>
        /// OnRun
        /// </summary>
        protected override Boolean RunInternal(Object       initiator,
                                               Object       initiatorDescriptor,
                                               RuntimePort remoteInitiator,
                                               out List<RuntimeBlock> waitingForBlocks,
                                               ref Boolean blockRequestedReschedule)
        {
            // Becomes true as soon as an input port is found, even if its value is still pending.
            Boolean valueRetrieved = false;

            waitingForBlocks = null;

            // Ports are looked up by these fixed names; the data input is checked first, so it
            // wins when both exist.
            var dataInPort = GetPort("DataInPort") as RuntimeDataPort;

            if (dataInPort != null)
            {
                valueRetrieved = true;

                Object currentValue;
                // When upstream blocks are pending, waitingForBlocks is returned to the caller and
                // the outputs stay unchanged for this run.
                dataInPort.GetValue(dataInPort, out currentValue, out waitingForBlocks);

                if (waitingForBlocks == null)
                {
                    SetOutputValues(dataInPort, currentValue);
                }
            }
            else
            {
                var triggerInPort = GetPort("EventInPort") as RuntimeEventInPort;

                if (triggerInPort != null)
                {
                    valueRetrieved = true;

                    // Fires the event outputs in the order of the Ports list; ports of other kinds
                    // are skipped.
                    for (Int32 i = 0; i < Ports.Count; i++)
                    {
                        var eventPort = Ports[i] as RuntimeEventOutPort;

                        if (eventPort != null)
                        {
                            eventPort.FireEvent();
                        }
                    }
                }
            }

            return valueRetrieved;
        }

        void SetOutputValues(RuntimeDataPort inputPort, Object value)
        {
            // Data types not in this list leave all outputs unchanged.
            if (inputPort.DataType == DoubleBlockProperty.Type)
            {
                SetOutputValues<Double>(inputPort, value);
            }
            else if (inputPort.DataType == Int64BlockProperty.Type)
            {
                SetOutputValues<Int64>(inputPort, value);
            }
            else if (inputPort.DataType == StringBlockProperty.Type)
            {
                SetOutputValues<String>(inputPort, value);
            }
            else if (inputPort.DataType == BoolBlockProperty.Type)
            {
                SetOutputValues<Boolean>(inputPort, value);
            }
            else if (inputPort.DataType == DateTimeBlockProperty.Type)
            {
                SetOutputValues<DateTime>(inputPort, value);
            }
        }

        void SetOutputValues<TCurrentType>(RuntimeDataPort inputPort, Object value)
        {
            for (Int32 i = 0; i < Ports.Count; i++)
            {
                // This is a direct cast, so every entry in Ports, including the input, must be a
                // RuntimeDataPort of this type or an InvalidCastException is thrown. The null
                // check only skips null entries.
                var dataPort = (RuntimeDataPort<TCurrentType>) Ports[i];

                // The input port is excluded so the value is not written back to its own source.
                if (dataPort != null && dataPort != inputPort)
                {
                    // Unboxing requires the stored value to be exactly TCurrentType; for example,
                    // an Int64 boxed value cannot be read as Double.
                    dataPort.SetValueFromOwner(this, (TCurrentType) value);
                }
            }
        }
    }
}
