/*
 * Connects a workflow block to the sequencer. Input events play, stop, pause, resume, finish or
 * stop all sequences, or set the show opacity. Sequencer lifecycle events go out as sequence
 * identifiers on data ports. The constructor takes the first show information instance, seeds the
 * opacity output from it, and subscribes to live-model sequencer and runtime content events;
 * OnDestroy removes the same subscriptions, so the two lists must stay matched. Opacity changes
 * are forwarded to the output only while the block is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects;
using Torverex.OldRenderEngine.Sequencer.Engine;
using Torverex.OldRenderEngine.Sequencer.LiveModel;
using SympholightCore.Workflow.Blocks.Sequencer.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Sequencer.Engine
{
    /// <summary>
    /// A RuntimeBlock instance represents a workflow block and performs the desired operations on invocation.
    /// </summary>
    sealed class SequencerControlRuntimeBlock : RuntimeBlock
    {
        /// <summary>
        /// Supplies the sequencer whose started, paused, resumed, stopped and completed events are
        /// forwarded, and raises ShowInformationCreated when new show information appears.
        /// </summary>
        private readonly LiveModelSequencer _liveModelSequencer;
        /// <summary>
        /// Used to look up sequences by identifier and to list show information and sequence
        /// instances. Its PropertyChanged event drives the opacity output.
        /// </summary>
        private readonly RuntimeContent _runtimeContent;
        /// <summary>
        /// These five ports each receive the identifier of the sequence that raised the matching
        /// sequencer event. Null or empty identifiers are never written.
        /// </summary>
        private readonly RuntimeDataPort<string> _sequenceStartedPort;
        private readonly RuntimeDataPort<string> _sequencePausedPort;
        private readonly RuntimeDataPort<string> _sequenceResumedPort;
        private readonly RuntimeDataPort<string> _sequenceStoppedPort;
        private readonly RuntimeDataPort<string> _sequenceCompletedPort;
        /// <summary>
        /// Holds the current show opacity. It is written at construction, when new show information
        /// is created, and when the content reports an opacity change.
        /// </summary>
        private readonly RuntimeDataPort<double> _opacityOutPort;
        /// <summary>
        /// Not readonly because HandleShowInformationCreated replaces it. It can be null when no
        /// show information exists, and every use checks for null.
        /// </summary>
        private ShowInformationImpl _showInformationObject;
        
        public SequencerControlRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, LiveModelSequencer liveModelSequencer, RuntimeContent runtimeContent)
            : base(owner, notifyInitialized, SequencerControlBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance)
        {
            _liveModelSequencer = liveModelSequencer;
            _runtimeContent = runtimeContent;

            // GetAllInstances adds no reference; the stored show information is held without one.
            var showInfos = _runtimeContent.GetAllInstances(ShowInformation.Class);
            // FirstOrDefault yields null on an empty list, and the as cast also yields null when
            // the first instance is not a ShowInformationImpl.
            _showInformationObject = showInfos.FirstOrDefault() as ShowInformationImpl;

            _sequenceStartedPort = GetPort(SequencerControlBlock.SequenceStarted);
            _sequencePausedPort = GetPort(SequencerControlBlock.SequencePaused);
            _sequenceResumedPort = GetPort(SequencerControlBlock.SequenceResumed);
            _sequenceStoppedPort = GetPort(SequencerControlBlock.SequenceStopped);
            _sequenceCompletedPort = GetPort(SequencerControlBlock.SequenceCompleted);
            _opacityOutPort = GetPort(SequencerControlBlock.OpacityOut);
            // Without show information the opacity output starts at 0.
            _opacityOutPort.SetValueFromOwner(this, _showInformationObject != null ? _showInformationObject.GetPropertyValue(ShowInformation.PropertyOpacity) : 0);

            // Each subscription here has a matching removal in OnDestroy. Without one, the event
            // source would keep a reference to this block and its handlers would keep writing to
            // ports after destruction.
            _liveModelSequencer.ShowInformationCreated += HandleShowInformationCreated;
            _runtimeContent.PropertyChanged += HandleRuntimeContentPropertyChanged;
            _liveModelSequencer.Sequencer.SequenceStarted += HandleSequenceStarted;
            _liveModelSequencer.Sequencer.SequencePaused += HandleSequencePaused;
            _liveModelSequencer.Sequencer.SequenceResumed += HandleSequenceResumed;
            _liveModelSequencer.Sequencer.SequenceStopped += HandleSequenceStopped;
            _liveModelSequencer.Sequencer.SequenceCompleted += HandleSequenceCompleted;
        }

        protected override void OnDestroy()
        {
            _liveModelSequencer.ShowInformationCreated -= HandleShowInformationCreated;
            _runtimeContent.PropertyChanged -= HandleRuntimeContentPropertyChanged;
            _liveModelSequencer.Sequencer.SequenceStarted -= HandleSequenceStarted;
            _liveModelSequencer.Sequencer.SequencePaused -= HandleSequencePaused;
            _liveModelSequencer.Sequencer.SequenceResumed -= HandleSequenceResumed;
            _liveModelSequencer.Sequencer.SequenceStopped -= HandleSequenceStopped;
            _liveModelSequencer.Sequencer.SequenceCompleted -= HandleSequenceCompleted;

            base.OnDestroy();
        }

        /// <summary>
        /// Dispatches on the input port that triggered the run. Each branch reads that port's value
        /// and acts only if waitingForBlocks is still null. A descriptor matching no branch does
        /// nothing, and the method always returns true.
        /// </summary>
        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;

            if (initiatorDescriptor == SequencerControlBlock.OpacityIn)
            {
                // The input value is cast to float before being stored as the opacity property;
                // with no show information the value is dropped.
                var opacity = (float)GetInPortValue(SequencerControlBlock.OpacityIn, out waitingForBlocks);
                if (waitingForBlocks == null)
                {
                    _showInformationObject?.SetPropertyValue(ShowInformation.PropertyOpacity, opacity);
                }
            }
            else if (initiatorDescriptor == SequencerControlBlock.StartSequence)
            {
                var value = GetInPortValue(SequencerControlBlock.StartSequence, out waitingForBlocks);
                if (waitingForBlocks == null)
                {
                    // The object found by identifier is released after use whether or not it is a
                    // SequenceImpl. An identifier that names another kind of object therefore only
                    // triggers the release.
                    var sequence = _runtimeContent.GetObjectByIdentifier(value);
                    if (sequence != null)
                    {
                        (sequence as SequenceImpl)?.Play();
                        sequence.Release();
                    }
                }
            }
            else if (initiatorDescriptor == SequencerControlBlock.StopSequence)
            {
                var value = GetInPortValue(SequencerControlBlock.StopSequence, out waitingForBlocks);
                if (waitingForBlocks == null)
                {
                    var sequence = _runtimeContent.GetObjectByIdentifier(value);
                    if (sequence != null)
                    {
                        (sequence as SequenceImpl)?.Stop();
                        sequence.Release();
                    }
                }
            }
            else if (initiatorDescriptor == SequencerControlBlock.PauseSequence)
            {
                var value = GetInPortValue(SequencerControlBlock.PauseSequence, out waitingForBlocks);
                if (waitingForBlocks == null)
                {
                    var sequence = _runtimeContent.GetObjectByIdentifier(value);
                    if (sequence != null)
                    {
                        (sequence as SequenceImpl)?.Pause();
                        sequence.Release();
                    }
                }
            }
            else if (initiatorDescriptor == SequencerControlBlock.ResumeSequence)
            {
                var value = GetInPortValue(SequencerControlBlock.ResumeSequence, out waitingForBlocks);
                if (waitingForBlocks == null)
                {
                    var sequence = _runtimeContent.GetObjectByIdentifier(value);
                    if (sequence != null)
                    {
                        (sequence as SequenceImpl)?.Resume();
                        sequence.Release();
                    }
                }
            }
            else if (initiatorDescriptor == SequencerControlBlock.FinishSequence)
            {
                // Uses the same lookup and release pattern as the other sequence commands, but
                // marks the sequence finished with SetFinish(true).
                var value = GetInPortValue(SequencerControlBlock.FinishSequence, out waitingForBlocks);
                if (waitingForBlocks == null)
                {
                    var sequence = _runtimeContent.GetObjectByIdentifier(value);
                    if (sequence != null)
                    {
                        (sequence as SequenceImpl)?.SetFinish(true);
                        sequence.Release();
                    }
                }
            }
            else if (initiatorDescriptor == SequencerControlBlock.StopAllSequences)
            {
                // Needs no input value, so waitingForBlocks stays null. Instances that are not
                // SequenceImpl are skipped.
                List<RuntimeContentObject> sequences = _runtimeContent.GetAllInstances(Torverex.Content.Model.Sequence.Class);
                foreach (var sequence in sequences)
                {
                    (sequence as SequenceImpl)?.Stop();
                }
            }

            return true;
        }

        private void HandleSequenceStarted(object sender, Torverex.Contracts.Internal.Common.ValueEventArgs<SequenceImpl> e)
        {
            // The same pattern covers started, paused, resumed and stopped: a sequence whose
            // identifier is null or empty is not reported on the port.
            string identifier = e.Value.Identifier;
            if (!string.IsNullOrEmpty(identifier))
            {
                _sequenceStartedPort.SetValueFromOwner(this, identifier);
            }
        }

        private void HandleSequencePaused(object sender, Torverex.Contracts.Internal.Common.ValueEventArgs<SequenceImpl> e)
        {
            string identifier = e.Value.Identifier;
            if (!string.IsNullOrEmpty(identifier))
            {
                _sequencePausedPort.SetValueFromOwner(this, identifier);
            }
        }

        private void HandleSequenceResumed(object sender, Torverex.Contracts.Internal.Common.ValueEventArgs<SequenceImpl> e)
        {
            string identifier = e.Value.Identifier;
            if (!string.IsNullOrEmpty(identifier))
            {
                _sequenceResumedPort.SetValueFromOwner(this, identifier);
            }
        }

        private void HandleSequenceStopped(object sender, Torverex.Contracts.Internal.Common.ValueEventArgs<SequenceImpl> e)
        {
            string identifier = e.Value.Identifier;
            if (!string.IsNullOrEmpty(identifier))
            {
                _sequenceStoppedPort.SetValueFromOwner(this, identifier);
            }
        }

        private void HandleSequenceCompleted(object sender, SequenceEventArgs e)
        {
            // The completed event carries SequenceEventArgs rather than ValueEventArgs. A missing
            // Sequence becomes a null identifier, which is then skipped.
            string identifier = e.Sequence?.Identifier;
            if (!string.IsNullOrEmpty(identifier))
            {
                _sequenceCompletedPort.SetValueFromOwner(this, identifier);
            }
        }

        private void HandleShowInformationCreated(object sender, LiveModelShowInfoEventArgs e)
        {
            // The reference is replaced even while the block is disabled, so a later OpacityIn
            // writes to the new object; only the output update depends on Enabled.
            _showInformationObject = e.Implementation;
            if (Enabled)
                _opacityOutPort.SetValueFromOwner(this, _showInformationObject != null ? _showInformationObject.GetPropertyValue(ShowInformation.PropertyOpacity) : 0);
        }

        private void HandleRuntimeContentPropertyChanged(object sender, Torverex.Contracts.Internal.Common.ValueEventArgs<RuntimeProperty> e)
        {
            // Matches by property description, so unrelated property changes on the content are
            // ignored, as is every change while the block is disabled.
            if (ShowInformation.PropertyOpacity == e.Value.Description && Enabled)
            {
                // Treats the opacity property as float-typed, matching the float written in
                // RunInternal; the value is widened to double for the port.
                var property = (RuntimeProperty<float>)e.Value;
                _opacityOutPort.SetValueFromOwner(this, property.Value);
            }
        }
    }
}
