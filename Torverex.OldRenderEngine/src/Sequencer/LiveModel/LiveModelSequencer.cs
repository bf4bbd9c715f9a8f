/*
 * Keeps runtime objects in step with design-time content. Activation creates a runtime object for
 * every design-time element, hands sequences to the sequencer, activates show information and
 * links sequences to exclusion (mutex) groups. While active, it follows element add/remove and
 * property-change events. The model-change protocol deactivates in PrepareModelChange and
 * reactivates in Resynchronize, and the m_prepareModelChanging flag set in between makes creation
 * errors propagate and adds references to existing mutex groups. The mapping dictionary and the
 * mutex-ID-to-Guid table are shared state for all of these paths.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Torverex.Content.Model;
using Torverex.Content.Model.Animation;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.OldRenderEngine.Effects;
using Torverex.OldRenderEngine.Sequencer.Engine;
using log4net;

namespace Torverex.OldRenderEngine.Sequencer.LiveModel
{
    public sealed class LiveModelSequencer : IModelObserver, IDisposable
    {
        // Model.
        private readonly DesignTimeContent m_designTimeContent;
        /// <summary>
        /// Keyed by design-time object and valued by its runtime object; an entry exists only for
        /// an object created while activating or on an Add event.
        /// </summary>
        private readonly Dictionary<DesignTimeContentObject, RuntimeContentObject> m_runtimeToDesignTimeObjectsMapping
            = new Dictionary<DesignTimeContentObject, RuntimeContentObject>();
        private readonly ILog m_logger = LogManager.GetLogger("Log", "NG-SM");
        /// <summary>
        /// A single instance is reused for both SequenceCreated and SequenceDeleted and is
        /// re-initialized on each raise, so handlers must not keep it.
        /// </summary>
        private readonly LiveModelSequenceEventArgs m_sequenceEventArgs = new LiveModelSequenceEventArgs();


        private readonly RuntimeContent m_runtimeContent;
        private readonly Sequencer.Engine.Sequencer m_sequencer;
        /// <summary>
        /// Gives a mutex ID the same Guid every time its group is recreated; entries are added but
        /// never removed here.
        /// </summary>
        private readonly Dictionary<int, Guid> m_mutexGroupIdsToSpecIds = new Dictionary<int, Guid>(); // Note: poor hack, should introduce object identification mechanism.

        // State.
        private bool m_prepareModelChanging;
        private EventHandler m_priorityChanged;

        private bool m_isDisposed;
        private EventHandler<LiveModelSequenceEventArgs> m_sequenceCreated;
        private EventHandler<LiveModelSequenceEventArgs> m_sequenceDeleted;
        private EventHandler<LiveModelShowInfoEventArgs> m_showInformationCreated;

        /// <summary>
        /// The handlers are attached before activation, but each one checks IsActive, so an
        /// instance built with active false ignores model events until Activate is called.
        /// </summary>
        public LiveModelSequencer(Sequencer.Engine.Sequencer sequencer, DesignTimeContent designTimeContent, RuntimeContent runtimeContent, bool active = true)
        {
            m_sequencer = sequencer;
            m_designTimeContent = designTimeContent;
            m_runtimeContent = runtimeContent;

            m_sequencer.PrioritiesChanged += OnPriorityChanged;
            m_designTimeContent.ElementsChanged += OnDesignTimeElementsChanged;
            m_designTimeContent.PropertyChanging += OnDesignTimePropertyChanging;
            m_designTimeContent.PropertyChanged += OnDesignTimePropertyChanged;

            if (active)
            {
                Activate();
            }
        }

        /// <summary>
        ///     The priorities of the sequences has been changed.
        /// </summary>
        public event EventHandler PriorityChanged
        {
            add => EventSynchronizationHelper.EventListenerAdd(ref m_priorityChanged, value);
            remove => EventSynchronizationHelper.EventListenerRemove(ref m_priorityChanged, value);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only detaches the four handlers; the runtime objects and the mapping are left as they
        /// are. A second call does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!m_isDisposed)
            {
                if (disposing)
                {
                    m_sequencer.PrioritiesChanged -= OnPriorityChanged;
                    m_designTimeContent.ElementsChanged -= OnDesignTimeElementsChanged;
                    m_designTimeContent.PropertyChanging -= OnDesignTimePropertyChanging;
                    m_designTimeContent.PropertyChanged -= OnDesignTimePropertyChanged;
                }
                m_isDisposed = true;
            }
        }

        #endregion

        /// <summary>
        ///     Gets the sequencer instance.
        /// </summary>
        public Sequencer.Engine.Sequencer Sequencer => m_sequencer;

        /// <summary>
        ///     Gets or sets a value indicating whether this instance is active.
        /// </summary>
        public bool IsActive { get; private set; }

        #region IModelObserver Members

        public void BeforePrepareModelChange()
        {
        }

        public void PrepareModelChange()
        {
            // The flag is set before deactivating and stays set until Resynchronize finishes, so
            // creation during the reactivation runs in loading mode.
            m_prepareModelChanging = true;
            if (IsActive)
            {
                Deactivate();
            }
        }

        public bool Resynchronize()
        {
            if (!IsActive)
            {
                Activate();
            }

            // Cleared only after Activate returns; if Activate throws, the flag stays set.
            m_prepareModelChanging = false;

            return true;
        }

        public bool PrepareSaveToStream() => true;

        public void NotifySaveToStreamCompleted()
        {
        }

        public void NotifyResynchronizeCompleted()
        {
        }

        #endregion

        /// <summary>
        ///     Occurs when a sequence has been created in the live model.
        /// </summary>
        public event EventHandler<LiveModelSequenceEventArgs> SequenceCreated
        {
            add => EventSynchronizationHelper.EventListenerAdd(ref m_sequenceCreated, value);
            remove => EventSynchronizationHelper.EventListenerRemove(ref m_sequenceCreated, value);
        }

        /// <summary>
        ///     Occurs when a sequence has been deleted from the live model.
        /// </summary>
        public event EventHandler<LiveModelSequenceEventArgs> SequenceDeleted
        {
            add => EventSynchronizationHelper.EventListenerAdd(ref m_sequenceDeleted, value);
            remove => EventSynchronizationHelper.EventListenerRemove(ref m_sequenceDeleted, value);
        }

        /// <summary>
        ///     Occurs when new show information have been created in the live model.
        /// </summary>
        public event EventHandler<LiveModelShowInfoEventArgs> ShowInformationCreated
        {
            add => EventSynchronizationHelper.EventListenerAdd(ref m_showInformationCreated, value);
            remove => EventSynchronizationHelper.EventListenerRemove(ref m_showInformationCreated, value);
        }

        /// <summary>
        ///     Activates the live model sequencer.
        /// </summary>
        public void Activate()
        {
            if (!IsActive)
            {
                // Count is re-read on every pass. IsActive becomes true only after the loop, so
                // ElementsChanged events raised during it are ignored by the handler.
                for (var i = 0; i < m_designTimeContent.Elements.Count; i++)
                {
                    CreateRuntimeObject(m_designTimeContent.Elements[i]);
                }
                IsActive = true;
            }
        }

        /// <summary>
        ///     Dectivates the live model sequencer.
        /// </summary>
        public void Deactivate()
        {
            if (IsActive)
            {
                // Iterates over a copy because DeleteRuntimeObject removes entries from the
                // mapping, and changing the dictionary during enumeration would throw
                // InvalidOperationException.
                foreach (var entry in new Dictionary<DesignTimeContentObject, RuntimeContentObject>(m_runtimeToDesignTimeObjectsMapping))
                {
                    DeleteRuntimeObject(entry.Key);
                }

                // Entries are cleared here once every object has been deleted.
                m_runtimeToDesignTimeObjectsMapping.Clear();

                IsActive = false;

                // Runs once after every object has been removed, not once per object.
                m_runtimeContent.Cleanup();
            }
        }

        /// <summary>
        ///     Gets the runtime object corresponding to the given design-time object.
        /// </summary>
        /// <param name="spec">The design-time object.</param>
        /// <returns>The runtime object corresponding to the given design-time object.</returns>
        public RuntimeContentObject GetRuntimeObject(DesignTimeContentObject spec)
        {
            RuntimeContentObject result;
            // On a hit the runtime object gains a reference, which the caller must balance with
            // Release. On a miss the result is null and no reference is taken.
            if (m_runtimeToDesignTimeObjectsMapping.TryGetValue(spec, out result))
            {
                result.AddReference();
            }

            return result;
        }

        #region DesignTimeContent event handling.

        private void OnPriorityChanged(object sender, EventArgs e)
        {
            m_priorityChanged?.Invoke(sender, e);
        }

        private void CreateRuntimeObject(DesignTimeContentObject designTimeObject)
        {
            try
            {
                // Creates a runtime object corresponding to the design-time object.
                var runtimeObject = m_runtimeContent.EnforceInstance(designTimeObject);
                                                // Only key-frame animation objects are initialized
                                                // explicitly here.
                                                if (runtimeObject.Type.ContentClass.IsKindOf(KeyFrameAnimationDescription.Class))
                {
                    runtimeObject.Initialize(designTimeObject);
                }

                // Assigning by indexer replaces any earlier entry for the same design-time object
                // instead of throwing.
                m_runtimeToDesignTimeObjectsMapping[designTimeObject] = runtimeObject;

                // Initializes the sequencer parameters for the new runtime object.
                if (designTimeObject.Type.ContentClass.IsKindOf(Sequence.Class))
                {
                    // Initializes the new sequencer object.
                    var sequenceImpl = (SequenceImpl) runtimeObject;
                    sequenceImpl.Sequencer = m_sequencer;
                    // A mutex ID of 0 means no exclusion group, so none is looked up or created.
                    if (sequenceImpl.MutexId > 0)
                    {
                        // Finds the group with this ID or creates one, so the group exists before
                        // the sequence is linked to it.
                        MutexGroupChanged(designTimeObject.GetProperty(Sequence.PropertyExcludeCollection));
                    }
                    // The sequence joins its exclusion group before it is added, and the event is
                    // raised last, so handlers see a fully registered sequence.
                    m_sequencer.ProcessSequenceMutexGroupSetting(sequenceImpl, 0, sequenceImpl.MutexId);
                    m_sequencer.AddSequence(sequenceImpl);
                    OnSequenceCreated(designTimeObject, sequenceImpl);
                }

                // Initializes the new show information.
                if (designTimeObject.Type.ContentClass.IsKindOf(ShowInformation.Class))
                {
                    var showInfoImpl = (ShowInformationImpl) runtimeObject;

                    m_sequencer.ActivateShow(showInfoImpl);
                    OnShowInformationCreated(designTimeObject, showInfoImpl);
                }

                // A newly created exclusion group takes in the sequences whose mutex ID equals its
                // ID, including sequences created before the group.
                if (designTimeObject.Type.ContentClass.IsKindOf(MutexGroup.Class))
                {
                    var sequences = m_sequencer.GetSequences();
                    // For example, a new group with ID 4 links every registered sequence whose
                    // MutexId is 4, moving it from group 0 to 4.
                    var mutexGroupId = designTimeObject.GetPropertyValue(MutexGroup.PropertyDescriptorMutexId);
                    foreach (var sequence in sequences)
                    {
                        if (sequence.MutexId == mutexGroupId)
                        {
                            m_sequencer.ProcessSequenceMutexGroupSetting(sequence, 0, mutexGroupId);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // While a model change is in progress the error propagates to the caller.
                // Otherwise it is only logged, and the mapping may already hold the new object if
                // the failure came after it was stored.
                if (m_prepareModelChanging)
                {
                    throw;
                }

                m_logger.Warn("Error while instantiating runtime object. Error" + e.Message, e);
            }
        }

        private void CreateMutexGroup(int mutexGroupId)
        {
            Guid specId;
            // Reuses the Guid recorded for this ID, so a recreated group keeps its identifier; a
            // new Guid is allocated only the first time.
            if (!m_mutexGroupIdsToSpecIds.TryGetValue(mutexGroupId, out specId))
            {
                specId = Guid.NewGuid();
                m_mutexGroupIdsToSpecIds[mutexGroupId] = specId;
            }

            var mutexSpec = m_designTimeContent.CreateObject(MutexGroup.Type, specId);
            mutexSpec.SetPropertyValue(MutexGroup.PropertyDescriptorMutexId, mutexGroupId);
            // For mutex ID 3 the display name becomes "Variable Group 3".
            mutexSpec.SetPropertyValue(BaseContentClass.PropertyDisplayName, "Variable Group " + mutexGroupId);
            // Holds a reference on the new group; DeleteEmptyMutexGroups releases it before
            // removing the group.
            mutexSpec.AddReference();
        }

        /// <summary>
        /// An exclusion group with the deleted sequence's mutex ID as its ID is removed only when
        /// its runtime group reports Count 0. If no runtime instance exists, the null count differs
        /// from 0 and the group is kept. Only the first matching group is checked.
        /// </summary>
        private void DeleteRuntimeObject(DesignTimeContentObject designTimeObject, RuntimeContentObject runtimeObject)
        {
            // Deletes the associated sequencer object.
            if (designTimeObject.Type.ContentClass.IsKindOf(Sequence.Class))
            {
                var sequenceImpl = (SequenceImpl) runtimeObject;
                // Stops automatic updates before the deleted event is raised, so handlers still
                // get the sequence object while it is no longer updated.
                m_sequencer.ClearAutoUpdateTimer(sequenceImpl);
                OnSequenceDeleted(designTimeObject, sequenceImpl);

                foreach (var mutexSpec in m_designTimeContent.GetElementsByClass(MutexGroup.Class))
                {
                    if (mutexSpec.GetPropertyValue(MutexGroup.PropertyDescriptorMutexId) == sequenceImpl.MutexId)
                    {
                        if (((MutexGroupImpl) m_runtimeContent.GetInstance(mutexSpec.ID, false))?.Count != 0)
                        {
                            break;
                        }
                        // Removing the design-time group may raise ElementsChanged, which in turn
                        // deletes its runtime object.
                        m_designTimeContent.Remove(mutexSpec);
                        break;
                    }
                }
            }

            // Releases the runtime object.
            m_runtimeContent.Remove(runtimeObject);
            runtimeObject.Release();
        }

        private void DeleteRuntimeObject(DesignTimeContentObject designTimeObject)
        {
            if (m_runtimeToDesignTimeObjectsMapping.TryGetValue(designTimeObject, out var runtimeObject))
            {
                // The entry is removed before the deletion work, so a nested notification for the
                // same object finds no entry and does nothing.
                m_runtimeToDesignTimeObjectsMapping.Remove(designTimeObject);
                DeleteRuntimeObject(designTimeObject, runtimeObject);
            }
        }

        private void OnSequenceCreated(DesignTimeContentObject spec, SequenceImpl implementation)
        {
            m_sequenceEventArgs.Init(spec, implementation);
            m_sequenceCreated?.Invoke(this, m_sequenceEventArgs);
        }

        private void OnSequenceDeleted(DesignTimeContentObject spec, SequenceImpl implementation)
        {
            m_sequenceEventArgs.Init(spec, implementation);
            m_sequenceDeleted?.Invoke(this, m_sequenceEventArgs);
        }

        private void OnShowInformationCreated(DesignTimeContentObject spec, ShowInformationImpl implementtation)
        {
            // Unlike the sequence events, each raise gets its own argument object, so a handler
            // may keep it.
            m_showInformationCreated?.Invoke(this, new LiveModelShowInfoEventArgs(spec, implementtation));
        }

        #endregion

        #region DesignTimeContent change handling.

        private void OnDesignTimePropertyChanging(object sender, DesignTimePropertyEventArgs e)
        {
            if (IsActive)
            {
                var designProperty = e.Property;

                // Only the animation collection of a property animator is handled before the
                // change; all other properties wait for the changed event.
                if (designProperty.Description == PropertyAnimator.PropertyAnimations)
                {
                    PropertyTargetChanging(designProperty);

                    return;
                }
            }
        }

        private void OnDesignTimePropertyChanged(object sender, DesignTimePropertyEventArgs e)
        {
            if (IsActive)
            {
                var designProperty = e.Property;

                // A non-zero exclusion ID makes sure a matching group exists before the runtime
                // object sees the new value. ID 0 means no group, so none is needed.
                if (designProperty.Description == Sequence.PropertyExcludeCollection && (int) designProperty.Value != 0)
                {
                    MutexGroupChanged(designProperty);
                }

                var designObject = designProperty.OwnerObject;
                RuntimeContentObject runtimeObject;
                if (m_runtimeToDesignTimeObjectsMapping.TryGetValue(designObject, out runtimeObject))
                {
                    // Runtime-visible properties are applied one at a time, while any other
                    // property causes a full reinitialization from the owner object.
                    if (designProperty.Description.IsRuntimeProperty)
                    {
                        runtimeObject.UpdatePropertyValueFromDesignTime(designProperty);
                    }
                    else
                    {
                        // Ugly but works: reinitializes the whole runtime object.
                        runtimeObject.Initialize(designProperty.OwnerObject);
                    }
                }

                // Runs for every exclusion change, including a change to 0. For example, moving
                // the only sequence with ID 2 to 0 leaves group 2 unused, so it is released and
                // removed.
                if (designProperty.Description == Sequence.PropertyExcludeCollection)
                {
                    DeleteEmptyMutexGroups();
                }
            }
        }

        private void PropertyTargetChanging(DesignTimeProperty designProperty)
        {
            // A non-collection value leaves the cast null, and nothing is refreshed.
            var collectionPropertyValue = designProperty.Value as CollectionPropertyValue<DesignTimeContentObject>;
            if (collectionPropertyValue != null)
            {
                foreach (var animation in collectionPropertyValue)
                {
                    // Each animation names its target object and target property ID, and the
                    // target's current design-time value is pushed into its runtime object before
                    // the animation list changes.
                    var targetObject = animation.GetPropertyValue(PropertyKeyframing.PropertyTarget);
                    var targetProperty = targetObject.FindPropertyByIdentifier(animation.GetPropertyValue(PropertyKeyframing.PropertyTargetPropertyId));
                    // Takes a reference through GetRuntimeObject and releases it straight after
                    // the update; unmapped targets give null and are skipped.
                    var runtimeObject = GetRuntimeObject(targetObject);
                    runtimeObject?.UpdatePropertyValueFromDesignTime(targetProperty);
                    runtimeObject?.Release();
                }
            }
        }
        private void MutexGroupChanged(DesignTimeProperty designProperty)
        {
            DesignTimeContentObject mutexSpec = null;
            // Only the first group whose ID matches is used.
            foreach (var candidate in m_designTimeContent.GetElementsByClass(MutexGroup.Class))
            {
                if (candidate.GetPropertyValue(MutexGroup.PropertyDescriptorMutexId) == (int) designProperty.Value)
                {
                    mutexSpec = candidate;
                    break;
                }
            }

            if (mutexSpec != null)
            {
                // While loading, an existing group gets an extra reference for this sequence;
                // outside loading no reference is added here.
                if (m_prepareModelChanging)
                {
                    // Loading a file; add a reference if necessary.
                    mutexSpec.AddReference();
                } // Else, removal of reference is done on runtime object deletion.
            }
            else
            {
                CreateMutexGroup((int) designProperty.Value);
            }
        }

        private void DeleteEmptyMutexGroups()
        {
            var sequences = m_designTimeContent.GetElementsByClass(Sequence.Class);
            var mutexGroups = m_designTimeContent.GetElementsByClass(MutexGroup.Class);
            var usedMutexIds = new HashSet<int>();
            foreach (var sequence in sequences)
            {
                // ID 0 is collected as well, so a group with ID 0 is never treated as unused.
                usedMutexIds.Add(sequence.GetPropertyValue(Sequence.PropertyExcludeCollection));
            }

            foreach (var mutexGroup in mutexGroups)
            {
                // For example, with sequences using IDs 0 and 2 and groups 2 and 5, only group 5
                // is released and removed.
                if (!usedMutexIds.Contains(mutexGroup.GetPropertyValue(MutexGroup.PropertyDescriptorMutexId)))
                {
                    mutexGroup.Release();
                    m_designTimeContent.Remove(mutexGroup);
                }
            }
        }

        private void OnDesignTimeElementsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsActive)
            {
                var action = e.Action;

                // Only Add and Remove are handled; other collection actions such as Replace or
                // Reset leave the runtime objects unchanged.
                if (action == NotifyCollectionChangedAction.Add)
                {
                    foreach (var item in e.NewItems)
                    {
                        CreateRuntimeObject(item as DesignTimeContentObject);
                    }
                }
                else if (action == NotifyCollectionChangedAction.Remove)
                {
                    foreach (var item in e.OldItems)
                    {
                        DeleteRuntimeObject(item as DesignTimeContentObject);
                    }

                    // Cleanup runs once after the whole batch of removed items.
                    m_runtimeContent.Cleanup();
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Created anew for each ShowInformationCreated raise; both values are fixed in the
    /// constructor.
    /// </summary>
    public sealed class LiveModelShowInfoEventArgs : EventArgs
    {
        private readonly DesignTimeContentObject m_spec;
        private readonly ShowInformationImpl m_showInfo;

        public LiveModelShowInfoEventArgs(DesignTimeContentObject spec, ShowInformationImpl showInfo)
        {
            m_spec = spec;
            m_showInfo = showInfo;
        }

        public DesignTimeContentObject Specification => m_spec;

        public ShowInformationImpl Implementation => m_showInfo;
    }
}
