using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Engine;
using Torverex.Content.Model;
using Torverex.Base;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Effects;

namespace Torverex.OldRenderEngine.Sequencer.Engine {
    /// <summary>
    /// Engine module that orders active sequences by priority and renders their layers into the
    /// stage each frame. Sequence list, mutex group membership and show state are guarded by
    /// StateLock.
    /// </summary>
    public sealed class Sequencer : EngineModule {
        
        #region Fields

        private readonly RuntimeContent _runtimeContent = IoC.Get<RuntimeContent>();
        private readonly List<ChannelsManager> _managers = new List<ChannelsManager>();
        private ShowInformationImpl _showInformation;
        private EventHandler _prioritiesChanged;

        private readonly List<SequenceImpl> _activeSequences = new List<SequenceImpl>();
        /// <summary>
        /// The sequences of the show (see <see cref="AddSequence"/>), playing or not.
        /// </summary>
        private readonly List<SequenceImpl> _sequences = new List<SequenceImpl>();

        private readonly List<SequenceOpacityBlender> _effects = new List<SequenceOpacityBlender>();

        /// <summary>
        /// Inverted flag: false means the list must be re-sorted on the next frame. UpdateStage
        /// sorts and sets it back to true, while RegisterSequence and OnPrioritiesChanged clear it.
        /// </summary>
        private volatile bool _priorityListDirty = true;

        private readonly object _stateLock = new object();

        #endregion

        #region Construction

        public Sequencer(string name, IEnumerable<ChannelsManager> channelManages)
            : base(name) {
            // The managers are copied once here, and GetChannelManager searches only this list.
            _managers.AddRange(channelManages);
            // The order of these entries is the order in which the hooks run for every frame and
            // every sequence.
            _effects.Add(new SequenceColorOpacityBlender());
            _effects.Add(new SequenceIntensityOpacityBlender());
            _effects.Add(new SequenceRgbwOpacityBlender());
        }

        #endregion

        #region Public events
        

        /// <summary>
        /// Occurs when the priorities of sequences has changed.
        /// </summary>
        public event EventHandler PrioritiesChanged {
            add { _prioritiesChanged += value; }
            remove { _prioritiesChanged -= value; }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the current position.
        /// </summary>
        /// <value>The position.</value>
        public long Position { get; private set; }

        /// <summary>
        /// Gets the state synchronization object.
        /// </summary>
        /// <value>The state lock.</value>
        public object StateLock {
            get { return _stateLock; }
        }

        #endregion

        #region Public events

        private EventHandler<ValueEventArgs<SequenceImpl>> _sequenceStarted; 

        /// <summary>
        /// Occurs when <see cref="SequenceImpl.IsActive"/> becomes <c>true</c>.
        /// </summary>
        public event EventHandler<ValueEventArgs<SequenceImpl>> SequenceStarted {
            add { _sequenceStarted += value; }
            remove { _sequenceStarted -= value; }
        }

        private EventHandler<ValueEventArgs<SequenceImpl>> _sequencePaused;

        /// <summary>
        /// Occurs when <see cref="SequenceImpl.IsPaused"/> becomes <c>true</c>.
        /// </summary>
        public event EventHandler<ValueEventArgs<SequenceImpl>> SequencePaused {
            add { _sequencePaused += value; }
            remove { _sequencePaused -= value; }
        }

        private EventHandler<ValueEventArgs<SequenceImpl>> _sequenceResumed;

        /// <summary>
        /// Occurs when <see cref="SequenceImpl.IsPaused"/> becomes <c>false</c>.
        /// </summary>
        public event EventHandler<ValueEventArgs<SequenceImpl>> SequenceResumed {
            add { _sequenceResumed += value;}
            remove { _sequenceResumed -= value; }
        }

        private EventHandler<ValueEventArgs<SequenceImpl>> _sequenceStopped;
        /// <summary>
        /// Occurs when <see cref="SequenceImpl.IsActive"/> becomes <c>false</c>
        /// due to a stop event. That is, the durstion has not been reached. If the
        /// sequence stops because it is finished, <see cref="SequenceCompleted"/>
        /// is raised.
        /// </summary>
        public event EventHandler<ValueEventArgs<SequenceImpl>> SequenceStopped {
            add { _sequenceStopped += value; }
            remove { _sequenceStopped -= value; }
        }

        private EventHandler<SequenceEventArgs> _sequenceCompleted;

        /// <summary>
        /// Occurs when <see cref="SequenceImpl.IsActive"/> becomes <c>false</c>
        /// naturally, i.e. since the sequence has been completed. Stop or other
        /// exlicit state changes do not cause this event to occur.
        /// </summary>
        public event EventHandler<SequenceEventArgs> SequenceCompleted {
            add { _sequenceCompleted += value; }
            remove { _sequenceCompleted -= value; }
        }

        private EventHandler _sequenceListChanged;

        /// <summary>
        /// Occurs when the list of the show's sequences or of all active sequences changed.
        /// </summary>
        public event EventHandler SequenceListChanged {
            add { _sequenceListChanged += value;}
            remove { _sequenceListChanged -= value; }
        }

        #endregion

        #region Public members

        /// <summary>
        /// Gets the channel manager with the specified value type.
        /// </summary>
        /// <typeparam name="TValuetype">The type of the valuetype.</typeparam>
        public GenericChannelsManager<TValuetype> GetChannelManager<TValuetype>() {
            // Returns the first manager whose type is exactly GenericChannelsManager of the
            // requested value type, or null if none matches.
            for(var i = 0; i < _managers.Count; ++i) {
                var manager = _managers[i];
                if(manager is GenericChannelsManager<TValuetype>)
                    return manager as GenericChannelsManager<TValuetype>;
            }
            return null;
        }

        /// <summary>
        /// Gets a copy of the show's sequences, followed by the currently running sequences that
        /// are not among them.
        /// </summary>
        /// <returns>An array of current sequences.</returns>
        /// <remarks>
        /// Note that the state of sequences contained in this array may change after it
        /// has been retrieved.
        /// </remarks>
        public SequenceImpl[] GetSequences() {
            lock(_stateLock) {
                // Returns a snapshot, so callers can enumerate it without holding StateLock.
                var sequences = new List<SequenceImpl>(_sequences);
                foreach (var sequence in _activeSequences) {
                    if (!sequences.Contains(sequence))
                        sequences.Add(sequence);
                }
                return sequences.ToArray();
            }
        }

        /// <summary>
        /// Clears this instance of about any sequences, etc.
        /// </summary>
        public void Clear() {
            lock(_stateLock) {
                _activeSequences.Clear();
                _sequences.Clear();
                // Dropping the show stops UpdateShow calls until ActivateShow is called again.
                _showInformation = null;
            }
        }

        #endregion

        #region EngineModule members

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <remarks>
        /// This method is called at the beginning of the first frame that is rendered.
        /// </remarks>
        public override void Initialize() { }

        /// <summary>
        /// Deinitializes this instance.
        /// </summary>
        /// <remarks>
        /// This method is called at the end of the last frame that is rendered.
        /// </remarks>
        public override void Deinitialize() { }

        /// <summary>
        /// Updates the <see cref="IStageState"/> of a stage.
        /// </summary>
        /// <param name="state">The <see cref="IStageState"/> to operate on.</param>
        /// <remarks>
        /// The contract is that the first parameter contains a valid time, a valid stage, etc.
        /// but insignificant data for the stage itself (channel values, background, etc.).
        /// Data without validity in the first parameter contains <c>null</c>.
        /// <para />
        /// The routine has to set valid data for the stage itself into the <see cref="IStageState"/> instance.
        /// </remarks>
        public override void UpdateStage(IStageState state) {
            
            // Position is set before the lock, so a reader may see the new frame time while the
            // previous frame's state is still in place.
            Position = state.OutputTime;

            var listChanged = false;

            List<Action> actions;
            lock(StateLock) {

                // A false flag means a sequence was added or priorities changed. Sorting happens
                // inside the lock so render order and mutation never interleave.
                if(!_priorityListDirty) {
                    _priorityListDirty = true;
                    _activeSequences.Sort(CompareSequencesByPriority);
                    listChanged = true;
                }

                // Render work is only collected under the lock and runs after it is released, so
                // sequence callbacks cannot deadlock against StateLock.
                actions = new List<Action>(_activeSequences.Count);

                for (var i = 0; i < _effects.Count; ++i) {
                    _effects[i].PrepareStage(this, state);
                }

                for(var i = 0; i < _activeSequences.Count; ++i) {

                    // Blending sequences carry their own opacity as a percentage, for example 50
                    // becomes 0.5. The others render at full opacity between the Before and After
                    // hooks.
                    if(_activeSequences[i].DoSequenceBlending) {
                        actions.Add(_activeSequences[i].RenderLayer(state, _activeSequences[i].Opacity/100.0f));
                    }
                    else {
                        for(var j = 0; j < _effects.Count; ++j) {
                            _effects[j].PrepareRender(this, state, _activeSequences[i]);
                        }

                        actions.Add(
                            _activeSequences[i].RenderLayer(state, 1.0f)
                            );

                        for (var j = 0; j < _effects.Count; ++j) {
                            _effects[j].BlendResult(this, state, _activeSequences[i]);
                        }
                    }
                }

                for (var i = 0; i < _effects.Count; ++i) {
                    _effects[i].FinishUpdateStage(this, state);
                }
                _showInformation?.UpdateShow(this, state);
            }

            // Actions run in sorted order, lowest Priority value first, so later layers are
            // composited over earlier ones.
            for(var i = 0; i < actions.Count; ++i) {
                actions[i]();
            }

            // PrioritiesChanged is raised outside the lock and only on frames that re-sorted.
            if(listChanged) {
                _prioritiesChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Renders the output.
        /// </summary>
        /// <param name="state">The state.</param>
        public override void RenderOutput(IStageState state) {}

        /// <summary>
        /// Dispatches the output.
        /// </summary>
        /// <param name="outputTime">The output time.</param>
        /// <param name="state">The state.</param>
        public override void DispatchOutput(long outputTime, IStageState state) {}

        /// <summary>
        /// Creates the stage state detail.
        /// </summary>
        /// <returns>The stage state detail component to add to the <see cref="IStageState"/></returns>
        /// <remarks>
        /// Only modules that request state details (by overriding <see cref="CreateStageStateDetail"/>)
        /// are passed an instance of <see cref="IStageState"/> that contains a detail instance
        /// as well.
        /// </remarks>
        public override IStageStateDetail CreateStageStateDetail() {
            return null;
        }

        /// <summary>
        /// Signals the begin of stage state detail initialization.
        /// </summary>
        public override void BeginStateDetailInit() {}

        /// <summary>
        /// Initializes the stage state detail.
        /// </summary>
        /// <param name="state">The state.</param>
        public override void InitStageStateDetail(IStageState state) {}

        /// <summary>
        /// Signals the end of state detail initialization.
        /// </summary>
        public override void EndStateDetailInit() {}

        #endregion

        #region Protected methods

        internal void OnSequenceStarted(SequenceImpl instance) {
            _sequenceStarted?.Invoke(this, new ValueEventArgs<SequenceImpl>(instance));
        }

        internal void OnSequencePaused(SequenceImpl instance) {
            _sequencePaused?.Invoke(this, new ValueEventArgs<SequenceImpl>(instance));
        }

        internal void OnSequenceResumed(SequenceImpl instance) {
            _sequenceResumed?.Invoke(this, new ValueEventArgs<SequenceImpl>(instance));
        }

        internal void OnSequenceStopped(SequenceImpl instance) {
            _sequenceStopped?.Invoke(this, new ValueEventArgs<SequenceImpl>(instance));
        }

        /// <summary>
        /// Handlers run asynchronously, each completion with args of its own.
        /// </summary>
        internal void OnSequenceCompleted(SequenceImpl instance) {
            if(_sequenceCompleted != null) {
                var sequenceEventArgs = new SequenceEventArgs();
                sequenceEventArgs.Sequence = instance;
                foreach (var d in _sequenceCompleted.GetInvocationList())
                {
                    // Delegate.BeginInvoke is not supported on .NET; the thread pool runs the handler.
                    var handler = (EventHandler<SequenceEventArgs>) d;
                    System.Threading.ThreadPool.QueueUserWorkItem(_ => handler(this, sequenceEventArgs));
                }
            }
        }

        /// <summary>
        /// Makes a sequence of the show known to this sequencer, so that it is listed by
        /// <see cref="GetSequences"/> whether it plays or not.
        /// </summary>
        internal void AddSequence(SequenceImpl instance)
        {
            lock (StateLock)
            {
                if (!_sequences.Contains(instance))
                {
                    _sequences.Add(instance);
                }
            }
            _sequenceListChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Forgets a sequence of the show that is being deleted: it is no longer rendered or
        /// listed, and it leaves its mutex group.
        /// </summary>
        internal void ClearAutoUpdateTimer(SequenceImpl instance)
        {
            lock (StateLock)
            {
                _sequences.Remove(instance);
            }
            UnregisterSequence(instance);
        }

        internal void RegisterSequence(SequenceImpl instance)
        {
            lock (StateLock)
            {
                _activeSequences.Add(instance);
                // Marks the list for re-sorting in the next UpdateStage.
                _priorityListDirty = false;
                // Handle the case of the sequence having a mutex value as it's initial
                // setting. Then it has to register itself with the corresponding mutex
                // group once.
                ProcessSequenceMutexGroupSetting(instance, 0, instance.MutexId);
            }
            // Raised outside the lock so handlers may call back into the sequencer.
            _sequenceListChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns false if the instance was not in the active list. Mutex group removal still
        /// runs, and SequenceListChanged is still raised.
        /// </summary>
        internal bool UnregisterSequence(SequenceImpl instance)
        {
            bool result;
            lock (StateLock)
            {
                // 0 means no mutex group. Only the first group with a matching id is touched.
                int currentmutex = instance.MutexId;
                if (currentmutex != 0)
                {
                    // Ask the sequence to remove itself through its owning mutex group
                    IList<RuntimeContentObject> setsObjects = _runtimeContent.GetAllInstances(MutexGroup.Class);
                    for (int i = 0; i < setsObjects.Count; i++)
                    {
                        MutexGroupImpl setOfMutex = (MutexGroupImpl) setsObjects[i];
                        int setMutex = setOfMutex.GetPropertyValue(MutexGroup.PropertyDescriptorMutexId);
                        if (setMutex == currentmutex)
                        {
                            // The sequence may run on multiple sequencers
                            setOfMutex.RemoveSequence(instance);
                            break;
                        }
                    }
                }

                result = _activeSequences.Remove(instance);
            }
            _sequenceListChanged?.Invoke(this, EventArgs.Empty);
            return result;
        }

        /// <summary>
        /// Moves a sequence from the group with oldMutexId to the group with newMutexId. An id of 0
        /// on either side skips that side. If no group matches an id, nothing changes for that
        /// side.
        /// </summary>
        internal void ProcessSequenceMutexGroupSetting(SequenceImpl instance, int oldMutexId, int newMutexId)
        {
            lock (StateLock)
            {
                IList<RuntimeContentObject> setsObjects = _runtimeContent.GetAllInstances(MutexGroup.Class);
                if (oldMutexId != 0)
                {
                    for (int i = 0; i < setsObjects.Count; i++)
                    {
                        MutexGroupImpl setOfMutex = (MutexGroupImpl) setsObjects[i];
                        int setMutex = setOfMutex.GetPropertyValue(MutexGroup.PropertyDescriptorMutexId);
                        if (setMutex == oldMutexId)
                        {
                            // The sequence may run on multiple sequencers
                            setOfMutex.RemoveSequence(instance);
                            break;
                        }
                    }
                }
                if (newMutexId != 0)
                {
                    for (int i = 0; i < setsObjects.Count; i++)
                    {
                        MutexGroupImpl setOfMutex = (MutexGroupImpl) setsObjects[i];
                        int setMutex = setOfMutex.GetPropertyValue(MutexGroup.PropertyDescriptorMutexId);
                        if (setMutex == newMutexId)
                        {
                            // The sequence may run on multiple sequencers
                            setOfMutex.AddSequence(instance);
                            break;
                        }
                    }
                    // If the instance is currently active after the mutex group has been changed
                    // we ask all other sequences in that group to stop execution (to enforce
                    // mutual exclusion).
                    if (instance.IsActive)
                    {
                        // Joining a group while active stops every other member, so at most one
                        // stays running.
                        StopMutexGroup(instance);
                    }
                }
            }
        }

        /// <summary>
        /// Stops every sequence in the same mutex group except the instance itself. Only the first
        /// matching group is processed, and an id of 0 does nothing.
        /// </summary>
        internal void StopMutexGroup(SequenceImpl instance) {
            if(instance.MutexId != 0) {
                lock (StateLock) {
                    // Find all running sequences that belong to the same mutex group. Note
                    // that we're always running in the context of the single sequencer thread
                    // so we don't have too much to worry about consistency here!
                    IList<RuntimeContentObject> setsObjects = _runtimeContent.GetAllInstances(MutexGroup.Class);
                    for (int i = 0; i < setsObjects.Count; i++)
                    {
                        MutexGroupImpl setOfMutex = (MutexGroupImpl)setsObjects[i];
                        int setMutex = setOfMutex.GetPropertyValue(MutexGroup.PropertyDescriptorMutexId);
                        if (setMutex == instance.MutexId)
                        {
                            foreach (var seq in new List<SequenceImpl>(setOfMutex.Sequences))
                            {
                                if (!ReferenceEquals(instance, seq))
                                {
                                    // Stop is called while StateLock is held. The lock is
                                    // reentrant on the same thread, so nested Unregister calls
                                    // from Stop can proceed.
                                    seq.Stop();
                                }
                            }
                            return;
                        }
                    }
                }
            }
        }
        
        internal void OnPrioritiesChanged() {
            _priorityListDirty = false;
            _prioritiesChanged?.Invoke(this, new EventArgs());
        }

        internal void ActivateShow(ShowInformationImpl show) {
            _showInformation = show;
        }

        /// <summary>
        /// Ascending by Priority. The subtraction can overflow for extreme values, for example
        /// int.MinValue - 1.
        /// </summary>
        private static int CompareSequencesByPriority(SequenceImpl left, SequenceImpl right)
        {
            return left.Priority - right.Priority;
        }
        #endregion
    }

}
