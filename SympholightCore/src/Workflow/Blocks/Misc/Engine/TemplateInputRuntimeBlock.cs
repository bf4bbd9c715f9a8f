/*
 * Provides the runtime block behind a template input, which lets outside code push a value or fire
 * an event into a workflow through the block's two output ports. SetValue and FireEvent write to
 * cached port references; OnPortCreated and OnPortRemoved keep those references in step as ports
 * come and go, and the write methods report false while a port is absent. A singleton factory
 * creates the blocks for the engine. Running the block does nothing, since all output is driven by
 * calls from outside.
 */
using System;
using System.Collections.Generic;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    /// <summary>
    /// Runtime side of a template input; its outputs change only through the public methods below.
    /// </summary>
    internal sealed class TemplateInputRuntimeBlock : RuntimeBlock
    {

        #region Properties

        /// <summary>
        /// Cached output ports; either may be null after removal, which is why every public method
        /// checks before use.
        /// </summary>
        private RuntimeDataPort _dataOutPort;
        private RuntimeEventOutPort _eventOutPort;

        #endregion Properties

        #region Constructor

        public TemplateInputRuntimeBlock(
            RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized,
            Guid blockId,
            object designTimeBlockIdentifier,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance)
            : base(owner, notifyInitialized, TemplateInputBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance)
        {
            // Initial lookup of both ports; the casts fail if a port of another kind is registered
            // under these descriptors.
            _dataOutPort = (RuntimeDataPort)GetPort(TemplateInputBlock.InputValuePort);
            _eventOutPort = (RuntimeEventOutPort)GetPort(TemplateInputBlock.InputEventPort);
        }

        #endregion Constructor

        #region Public Interfaces

        /// <summary>
        /// Sets the value on the override data port.
        /// </summary>
        /// <typeparam name="TValueType">type of value to propagate</typeparam>
        /// <param name="value">value to propagate</param>
        /// <returns>true if value can be propagated, false otherwise</returns>
        public bool SetValue<TValueType>(TValueType value)
        {
            // Stays false when the value port is absent, telling the caller the value went
            // nowhere.
            bool retVal = false;
            if (_dataOutPort != null)
            {
                // The port must be typed for TValueType exactly; a mismatch throws
                // InvalidCastException rather than returning false.
                var outPort = (RuntimeDataPort<TValueType>)_dataOutPort;
                outPort.SetValueFromOwner(this, value);
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Sets the value on the override data port.
        /// </summary>
        /// <param name="value">value to propagate</param>
        /// <returns>true if value can be propagated, false otherwise</returns>
        public bool SetValue(object value)
        {
            bool retVal = false;
            if (_dataOutPort != null)
            {
                // Untyped overload for callers that only have an object; the value is handed to
                // the port as is.
                _dataOutPort.SetValueFromOwner(this, value);
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Fires an event.
        /// </summary>
        /// <returns>true if the event can be fired, false otherwise</returns>
        public bool FireEvent()
        {
            bool retVal = false;

            if (_eventOutPort != null)
            {
                // The result is whatever the port reports, so a present port can still yield
                // false.
                retVal = _eventOutPort.FireEvent();
            }

            return retVal;
        }

        #endregion Public Interfaces

        #region RuntimeBlock Implementation

        /// <summary>
        /// No work on a run; the block reports completion at once with nothing to wait for.
        /// </summary>
        protected override bool RunInternal(
            object initiator,
            object initiatorDescriptor,
            RuntimePort remoteInitiator,
            out List<RuntimeBlock> waitingForBlocks,
            ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;
            return true;
        }

        /// <summary>
        /// Clears the matching cached reference so later SetValue or FireEvent calls return false
        /// instead of writing to a removed port.
        /// </summary>
        protected override void OnPortRemoved(RuntimePort port)
        {
            base.OnPortRemoved(port);
            // A port matches at most one descriptor, so the early return skips the second check.
            if (port.PortDescriptor == TemplateInputBlock.InputValuePort)
            {
                _dataOutPort = null;
                return;
            }

            if (port.PortDescriptor == TemplateInputBlock.InputEventPort)
            {
                _eventOutPort = null;
            }
        }

        /// <summary>
        /// Re-caches a port when it is recreated, so the public methods work again after a remove
        /// and add.
        /// </summary>
        protected override void OnPortCreated(RuntimePort port)
        {
            base.OnPortCreated(port);
            if (port.PortDescriptor == TemplateInputBlock.InputValuePort)
            {
                _dataOutPort = (RuntimeDataPort)port;
                return;
            }

            if (port.PortDescriptor == TemplateInputBlock.InputEventPort)
            {
                _eventOutPort = (RuntimeEventOutPort)port;
            }
        }
        #endregion RuntimeBlock Implementation
    }

    /// <summary>
    /// Factory for template input blocks; it needs no services, so a single shared instance serves
    /// all workflows.
    /// </summary>
    internal sealed class TemplateInputRuntimeBlockFactory : RuntimeBlockFactory
    {
        #region Member Variables
        /// <summary>
        /// Shared instance; the private constructor below prevents creating others.
        /// </summary>
        public static TemplateInputRuntimeBlockFactory Instance = new TemplateInputRuntimeBlockFactory();
        #endregion Member Variables

        #region Constructor
        private TemplateInputRuntimeBlockFactory()
            : base(TemplateInputBlock.Type)
        {
        }

        #endregion Constructor

        internal override RuntimeBlock CreateRuntimeBlock(
            RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized,
            Guid blockId,
            object designTimeBlockIdentificator,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance)
        {
            // Each call returns a new block with the engine-supplied identity arguments.
            return new TemplateInputRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance);
        }
    }
}
