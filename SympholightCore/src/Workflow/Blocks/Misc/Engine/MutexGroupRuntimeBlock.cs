using System;
using System.Collections.Generic;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Sequencer.Engine;
using SympholightCore.Workflow.Blocks.ContentModel.Engine;
using SympholightCore.Workflow.Blocks.ContentModel.Model;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    /// <summary>
    /// RuntimeBlock for PlayMutexGroup Blocks.
    /// </summary>
    internal sealed class MutexGroupRuntimeBlock
        : ContentBasedRuntimeBlock<MutexGroupImpl>
    {
        private bool _loopMutexGroup;
        private bool _continueWithNextSequence;
        private Int32 _lastOutSequenceIndex;

        #region Construction

        /// <summary>
        /// Consstructor for MutexGroupRuntimeBlock.
        /// </summary>
        /// <param name="owner">Owner of the block.</param>
        /// <param name="notifyInitialized">If this is non-null, the owner notifies the initializer when the block is finished with initializing.</param>
        /// <param name="runtimeContent">RuntimeContent holding blocks.</param>
        /// <param name="blockId">BlockId of the block.</param>
        /// <param name="designTimeBlockIdentifier">Identificator for the design time block.</param>
        /// <param name="scheduleMode">ScheduleMode of the block.</param>
        /// <param name="scheduleInstance">The unique schedule instance identifier this runtime block will be executed on.</param>
        /// <param name="targetId">Id of the target this block is associated with.</param>
        public MutexGroupRuntimeBlock (RuntimeWorkflowModel owner,
                                       INotifyInitialized notifyInitialized,
                                       RuntimeContent runtimeContent,
                                       Guid blockId,
                                       object designTimeBlockIdentifier,
                                       WorkflowScheduleModes scheduleMode,
                                       Guid scheduleInstance,
                                       String targetId)
            : base (owner, notifyInitialized, MutexGroupBlock.Type, runtimeContent, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId)
        {
            if (RuntimeContentObject != null)
            {
                _lastOutSequenceIndex = -1;
                // The handler is removed again in OnDestroy and when the content object changes.
                // This stops a replaced or destroyed block from receiving updates from the group.
                RuntimeContentObject.PropertyChanged += HandleRuntimeContentObjectPropertyChanged;
            }
        }

        /// <summary>
        /// Called by the runtime engine if the block is destroyed to finish all processing.
        /// </summary>
        protected override void OnDestroy ()
        {
            if (RuntimeContentObject != null)
            {
                RuntimeContentObject.PropertyChanged -= HandleRuntimeContentObjectPropertyChanged;
            }

            base.OnDestroy ();
        }

        #endregion Construction

        #region Protected and private Functions

        /// <summary>
        /// Runs this runtime block when it's schedules.
        /// </summary>
        /// <param name="initiator">The object that brought this block onto its schedule. This is usually the updated port's RuntimeBlock.</param>
        /// <param name="initiatorDescriptor">The object that brought this block onto its schedule. This is usually the updated port's descriptor for data ports or the updated properties descriptor.</param>
        /// <param name="remoteInitiator">When the initiator descriptor is an input port on this block, this is the RuntimePort that requests the current value.</param>
        /// <param name="waitingForBlocks">A List of blocks that need to be executed to deliver the value requested by this block.</param>
        /// <param name="blockRequestedReschedule">True if this runtime block requested an immediate reschedule on the next Workflow State.</param>
        /// <returns>A value indicating whether this block could be processed successfully.</returns>
        protected override bool RunInternal (object initiator,
                                             object initiatorDescriptor,
                                             RuntimePort remoteInitiator,
                                             out List<RuntimeBlock> waitingForBlocks,
                                             ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;

            MutexGroupImpl mutexGroupImpl = RuntimeContentObject;
            if(mutexGroupImpl != null)
            {
                // Each trigger port is matched to one group command. Any other initiator falls
                // through and does nothing, and the run still reports success.
                if (initiatorDescriptor == MutexGroupBlock.Start)
                {
                    mutexGroupImpl.Play ();
                }
                else if (initiatorDescriptor == MutexGroupBlock.Stop)
                {
                    mutexGroupImpl.Stop ();
                }
                else if (initiatorDescriptor == MutexGroupBlock.Pause)
                {
                    mutexGroupImpl.Pause ();
                }
                else if (initiatorDescriptor == MutexGroupBlock.Resume)
                {
                    mutexGroupImpl.Continue ();
                }
                else if (initiatorDescriptor == MutexGroupBlock.Prev)
                {
                    mutexGroupImpl.PreviousSequence ();
                }
                else if (initiatorDescriptor == MutexGroupBlock.Next)
                {
                    mutexGroupImpl.NextSequence ();
                }
                else if (initiatorDescriptor == MutexGroupBlock.Index)
                {
                    RuntimeDataPort<Int64> port = (RuntimeDataPort<Int64>)initiator;
                    // The port value is 1-based and GotoSequence takes a 0-based index, so an
                    // input of 1 selects the first sequence. An input of 0 becomes -1.
                    Int32 index = (Int32)port.CurrentValue - 1;

                    mutexGroupImpl.GotoSequence (index);
                    // The out ports are refreshed directly after jumping to a sequence.
                    // UpdateOutPorts skips the write when the index has not changed, so a
                    // PropertyChanged notification for the same jump does not publish a second
                    // time.
                    UpdateOutPorts ();
                }
                else if (initiatorDescriptor == MutexGroupBlock.LoopMutexGroup.PortDescriptor)
                {
                    RuntimeDataPort<Boolean> port = (RuntimeDataPort<Boolean>)initiator;
                    // The flag is cached and also forwarded, so a content object that arrives
                    // later receives the same setting.
                    _loopMutexGroup = port.CurrentValue;
                    mutexGroupImpl.LoopGroup = port.CurrentValue;
                }
                else if (initiatorDescriptor == MutexGroupBlock.ContinueWithNextSequence.PortDescriptor)
                {
                    RuntimeDataPort<Boolean> port = (RuntimeDataPort<Boolean>)initiator;
                    _continueWithNextSequence = port.CurrentValue;
                    mutexGroupImpl.ContinueWithNextSequence = port.CurrentValue;
                }
            }

            return true;
        }

        protected override void OnPropertyCreated (RuntimeBlockProperty property)
        {
            base.OnPropertyCreated (property);
            if(property.Descriptor == MutexGroupBlock.LoopMutexGroup.PropertyDescriptor)
            {
                var boolProp = (BoolRuntimeBlockProperty)property;
                _loopMutexGroup = boolProp.Value;
                MutexGroupImpl mutexGroupImpl = RuntimeContentObject;
                if(mutexGroupImpl != null)
                {
                    mutexGroupImpl.LoopGroup = boolProp.Value;
                }
            }
            else if (property.Descriptor == MutexGroupBlock.ContinueWithNextSequence.PropertyDescriptor)
            {
                var boolProp = (BoolRuntimeBlockProperty)property;
                _continueWithNextSequence =boolProp.Value;
                MutexGroupImpl mutexGroupImpl = RuntimeContentObject;
                if (mutexGroupImpl != null)
                {
                    mutexGroupImpl.ContinueWithNextSequence = boolProp.Value;
                }
            }
        }

        protected override void OnPortCreated (RuntimePort port)
        {
            base.OnPortCreated (port);

            if(port.PortDescriptor == MutexGroupBlock.LoopMutexGroup.PortDescriptor)
            {
                var runtimeDataPort = (RuntimeDataPort<Boolean>)port;
                _loopMutexGroup = runtimeDataPort.CurrentValue;
                MutexGroupImpl mutexGroupImpl = RuntimeContentObject;
                if (mutexGroupImpl != null)
                {
                    mutexGroupImpl.LoopGroup = runtimeDataPort.CurrentValue;
                }
            }
            else if (port.PortDescriptor == MutexGroupBlock.ContinueWithNextSequence.PortDescriptor)
            {
                var runtimeDataPort = (RuntimeDataPort<Boolean>)port;
                _continueWithNextSequence = runtimeDataPort.CurrentValue;
                MutexGroupImpl mutexGroupImpl = RuntimeContentObject;
                if (mutexGroupImpl != null)
                {
                    mutexGroupImpl.ContinueWithNextSequence = runtimeDataPort.CurrentValue;
                }
            }
        }

        /// <summary>
        /// Called by the base class if a <see cref="RuntimeBlockProperty"></see> was changed
        /// or set explicitly and lets tell all inherited classes that might want to handle
        /// this as well.
        /// </summary>
        /// <param name="property">The property that was changed.</param>
        protected override void OnPropertyChanged (RuntimeBlockProperty property)
        {
            base.OnPropertyChanged (property);
            if (property.Descriptor == MutexGroupBlock.ContinueWithNextSequence.PropertyDescriptor)
            {
                _continueWithNextSequence = (Boolean)property.Value;
                MutexGroupImpl mutexGroupImpl = RuntimeContentObject;
                if(mutexGroupImpl != null)
                {
                    mutexGroupImpl.ContinueWithNextSequence = (Boolean)property.Value;
                }
            }
            else if (property.Descriptor == MutexGroupBlock.LoopMutexGroup.PropertyDescriptor)
            {
                _loopMutexGroup = (Boolean)property.Value;
                MutexGroupImpl mutexGroupImpl = RuntimeContentObject;
                if (mutexGroupImpl != null)
                {
                    mutexGroupImpl.LoopGroup = (Boolean)property.Value;
                }
            }
        }

        protected override void OnContentObjectChanged (MutexGroupImpl oldObject, MutexGroupImpl newObject)
        {
            if(oldObject != null)
            {
                // The published index is reset so that the next content object publishes its
                // current sequence, even when the index happens to match the old one.
                _lastOutSequenceIndex = -1;
                oldObject.PropertyChanged -= HandleRuntimeContentObjectPropertyChanged;
            }
            base.OnContentObjectChanged (oldObject, newObject);
            if (newObject != null)
            {
                _lastOutSequenceIndex = -1;
                newObject.PropertyChanged += HandleRuntimeContentObjectPropertyChanged;
                // The new content object does not carry the loop and continue settings itself. The
                // values cached from earlier port and property events are replayed onto it, and
                // this is the reason the block keeps its own copies of these flags.
                newObject.LoopGroup = _loopMutexGroup;
                newObject.ContinueWithNextSequence = _continueWithNextSequence;
            }
            else
            {
                // With no content object the outputs are cleared to index 0 and empty strings, so
                // nothing downstream keeps showing a group that has gone.
                RuntimeDataPort<Int64> indexOutPort = GetPort (MutexGroupBlock.CurrentMutexGroupIndexOut);
                indexOutPort?.SetValueFromOwner (this, 0);
                RuntimeDataPort<String> sequenceIdentifierOutPort = GetPort (MutexGroupBlock.CurrentSequenceIdentifierOut);
                sequenceIdentifierOutPort?.SetValueFromOwner (this, "");
                RuntimeDataPort<String> sequenceDisplayNameOutPort = GetPort (MutexGroupBlock.CurrentSequenceDisplayNameOut);
                sequenceDisplayNameOutPort?.SetValueFromOwner (this, "");
            }
        }

        //Update the out ports.
        private void HandleRuntimeContentObjectPropertyChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only changes to the current sequence index lead to an update of the out ports. All
            // other property names are ignored.
            if(e.PropertyName == "CurrentSequenceIndex" && RuntimeContentObject != null)
            {
                UpdateOutPorts ();
            }
        }

        private void UpdateOutPorts ()
        {
            // _lastOutSequenceIndex stores the 1-based value that was last published. A value of -1
            // means nothing has been published yet, so after a reset the next update always
            // writes, even when the current index is -1 and -1+1 equals 0.
            if (_lastOutSequenceIndex == RuntimeContentObject.CurrentSequenceIndex + 1)
            {
                return;
            }
            _lastOutSequenceIndex = RuntimeContentObject.CurrentSequenceIndex + 1;

            RuntimeDataPort<Int64> indexOutPort = GetPort (MutexGroupBlock.CurrentMutexGroupIndexOut);
            // The index output is 1-based, so the first sequence is reported as 1. The value 0 is
            // reserved for "no group", as written in OnContentObjectChanged.
            indexOutPort?.SetValueFromOwner (this, RuntimeContentObject.CurrentSequenceIndex + 1);
            RuntimeDataPort<String> sequenceIdentifierOutPort = GetPort (MutexGroupBlock.CurrentSequenceIdentifierOut);
            sequenceIdentifierOutPort?.SetValueFromOwner (this, RuntimeContentObject.GetCurrentSequenceIdentifier ());
            RuntimeDataPort<String> sequenceDisplayNameOutPort = GetPort (MutexGroupBlock.CurrentSequenceDisplayNameOut);
            sequenceDisplayNameOutPort?.SetValueFromOwner (this, RuntimeContentObject.GetCurrentSequenceDisplayName ());
        }

        #endregion Protected and private Functions
    }

    internal sealed class MutexGroupRuntimeBlockFactory
        : RuntimeBlockFactory
    {
        private readonly RuntimeContent _runtimeContent;
        private readonly IDesignTimeWorkflowModel _designTimeWorkflow;

        #region Construction

        public MutexGroupRuntimeBlockFactory (RuntimeContent runtimeContent, IDesignTimeWorkflowModel designTimeWorkflow)
            : base (MutexGroupBlock.Type)
        {
            _runtimeContent = runtimeContent;
            _designTimeWorkflow = designTimeWorkflow;
        }

        internal override RuntimeBlock CreateRuntimeBlock (RuntimeWorkflowModel owner,
                                                           INotifyInitialized notifyInitialized,
                                                           Guid blockId,
                                                           Object designTimeBlockIdentificator,
                                                           WorkflowScheduleModes scheduleMode,
                                                           Guid scheduleInstance)
        {
            MutexGroupRuntimeBlock runtime = null;

            // When the design-time workflow has no block with this id, the factory returns null
            // and no runtime block is created.
            IDesignTimeBlock block = _designTimeWorkflow.FindBlockByBlockId (blockId);
            if (block != null)
            {
                runtime = new MutexGroupRuntimeBlock (owner, notifyInitialized, _runtimeContent, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance, block.TargetId);
            }

            return runtime;
        }

        #endregion Construction
    }
}
