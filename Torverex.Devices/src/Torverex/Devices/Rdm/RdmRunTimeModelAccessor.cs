using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System;
using Torverex.Contracts.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.AttributeDefinitions;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Contracts.Internal.Rdm.Enum;

namespace Torverex.Devices.Rdm
{
    /// <summary>
    /// Implements the access to the RDM runtime model.
    /// </summary>
    sealed class RdmRunTimeModelAccessor : IRdmRuntimeModelAccessor, IRdmRunTimeModel, IDisposable
    {
        #region private fields
        /// <summary>
        /// Set once through SetDependencies and passed to every controller and root device wrapper
        /// this class builds.
        /// </summary>
        private IRdmAccessor _rdmAccessor;
        /// <summary>
        /// Main store, keyed by element id. Every read and write of it takes a lock on this
        /// dictionary itself. Monitor locks are reentrant, so helpers that call GetTopologyElement
        /// while already holding the lock do not block themselves.
        /// </summary>
        private readonly Dictionary<RdmModelElementId, RdmTopologyElement> _topologyElements = new Dictionary<RdmModelElementId, RdmTopologyElement>();
        /// <summary>
        /// Secondary index from a fixture identifier to the ids of every element that carries it.
        /// One identifier can map to several ids, for example the same device reached through
        /// different controllers or ports. An entry is removed as soon as its set becomes empty, so
        /// a stored set is never empty.
        /// </summary>
        private readonly Dictionary<RdmIdentifier, HashSet<RdmModelElementId>> _topologyElementIdentifier = new Dictionary<RdmIdentifier, HashSet<RdmModelElementId>>();
        private bool _disposed;
        private RdmModelManager _modelManager;
        #endregion private fields

        #region events

        /// <summary>
        /// Raised when a topology element is added or removed from the RDM model.
        /// </summary>
        public event EventHandler<RdmModelTopologyElementChangedEventArgs> TopologyElementChanged;

        /// <summary>
        /// Raised when an RDM element is added, removed or changed.
        /// </summary>
        public event EventHandler<RdmModelElementChangedEventArgs> RdmElementChanged;

        /// <summary>
        /// Raised when a attribute value has been changed
        /// </summary>
        public event EventHandler<RdmModelAttributeChangedEventArgs> RdmAttributeChanged;

        /// <summary>
        /// Raised when a scheduled task has priority changed
        /// </summary>
        public event EventHandler<RdmSchedulerPriorityChangedEventArgs> PriorityChanged;

        #endregion events


        #region interface IDisposable

        /// <summary>
        /// Dispose the topology element contained in the runtime model.
        /// </summary>
        public void Dispose()
        {
            // The flag makes repeated Dispose calls a no-op, so elements are disposed only once by
            // this method.
            if (!_disposed)
            {
                // Reset disposes every stored element and clears both the main store and the
                // identifier index.
                Reset();
                _disposed = true;
            }
        }

        #endregion interface IDisposable

        #region interface IRuntimeModelAccessor shared with plugins

        /// <summary>
        /// Set dependencies, that is the RdmModelManager and RdmAccessor classes.
        /// </summary>
        /// <param name="rdmModelManager">Instance of RdmModelManager</param>
        /// <param name="rdmAccessor">Instance of RdmAccessor</param>
        public void SetDependencies(RdmModelManager rdmModelManager, IRdmAccessor rdmAccessor)
        {
            // The model manager and the accessor may each be set only once. A second call throws
            // instead of silently replacing a dependency already handed to plugins.
            if (ModelManager == null)
            {
                ModelManager = rdmModelManager;
            }
            else
            {
                // The model manager is checked and assigned before the accessor. If this throw is
                // reached, nothing has been changed by the call.
                throw new InvalidOperationException(Constants.ModelManagerMustOnlyBeSetOnce);
            }

            // This check only throws when the accessor was set earlier.
            if (_rdmAccessor == null)
            {
                _rdmAccessor = rdmAccessor;
            }
            else
            {
                throw new InvalidOperationException(Constants.AccessorMustOnlyBeSetOnce);
            }
        }

        /// <summary>
        /// Gets the model manager
        /// </summary>
        public RdmModelManager ModelManager
        {
            get => _modelManager;
            private set => _modelManager = value;
        }


        /// <summary>
        /// Gets a thread-safe copy of the topology element collection.
        /// </summary>
        public ReadOnlyDictionary<RdmModelElementId, RdmTopologyElement> ReadOnlyTopologyElementDictionary
        {
            // The dictionary is copied inside the lock, so callers can enumerate the snapshot
            // while the model keeps changing. Only the dictionary is copied. The element objects
            // are the same instances the model holds.
            get
            {
                lock (_topologyElements)
                {
                    return new ReadOnlyDictionary<RdmModelElementId, RdmTopologyElement>(new Dictionary<RdmModelElementId, RdmTopologyElement>(_topologyElements));
                }
            }
        }

        /// <summary>
        /// Gets the topology element identified by the specified id,
        /// or null if the id is not found in the tree. The method uses an iterative algorithm to get the topology element.
        /// </summary>
        /// <param name="id">The id of the element to retrieve.</param>
        /// <returns>The topology element corresponding to the specified id, or null if the id does not exist in the tree.</returns>
        public RdmTopologyElement GetTopologyElement(RdmModelElementId id)
        {
            // The lookup returns null for an unknown id. TryGetValue leaves the out value at its
            // default when the key is missing.
            if (_topologyElements != null)
            {
                RdmTopologyElement value;
                lock (_topologyElements)
                {
                    _topologyElements.TryGetValue(id, out value);
                }
                return value;
            }
            return null;
        }

        /// <summary>
        /// Gets the corresponding topology elements for each id. If a corresponding node does not exist, it is not include in the resulting collection. The method uses an iterative algorithm to get the topology elements.
        /// </summary>
        /// <param name="ids">An enumerable of ids.</param>
        /// <returns>A collection of topology elements corresponding to all the given ids.</returns>
        public ICollection<RdmTopologyElement> GetTopologyElements(IEnumerable<RdmModelElementId> ids)
        {
            // Ids with no element are skipped, so the result can be shorter than the input. An
            // empty input gives an empty list.
            if (_topologyElements != null)
            {
                List<RdmTopologyElement> result = new List<RdmTopologyElement>();
                // Each lookup takes and releases the element lock separately, so the result is not
                // one consistent snapshot if the model changes during the loop.
                foreach (RdmModelElementId id in ids)
                {
                    RdmTopologyElement element = GetTopologyElement(id);
                    if (element != null)
                    {
                        result.Add(element);
                    }
                }
                return result;
            }
            return null;
        }


        /// <summary>
        /// Gets the corresponding topology element for each live instance id. If a corresponding node does not exist, it is not include in the resulting collection. The method uses an iterative algorithm to get the topology elements.
        /// </summary>
        /// <param name="id">LiveInstance reference</param>
        /// <returns>A collection of topology elements corresponding to all the given ids.</returns>
        public ICollection<RdmTopologyElement> GetTopologyElements(RdmIdentifier id)
        {
            // FindTopologyElements copies the ids under the identifier lock, and the element lock
            // is taken inside GetTopologyElements only after it is released. An unknown identifier
            // gives an empty list, never null.
            return FindTopologyElements(id);
        }

        /// <summary>
        /// Returns if an id exists in the runtime model.
        /// </summary>
        /// <param name="id">The id to search in the model.</param>
        /// <returns>True if the id is found; false otherwise.</returns>
        public bool ContainsTopologyElement(RdmModelElementId id)
        {
            // The lock is taken on the dictionary itself, so the null check inside it cannot guard
            // against a null field.
            lock (_topologyElements)
            {
                return _topologyElements != null && _topologyElements.ContainsKey(id);
            }
        }

        /// <summary>
        /// Checks if there is objects with that identifier
        /// </summary>
        /// <param name="id">identifier</param>
        /// <returns>True if there is object with the identifier</returns>
        public bool ContainsTopologyElement(RdmIdentifier id)
        {
            // True only while at least one element id is indexed under this identifier, because
            // empty sets are removed from the index.
            lock (_topologyElementIdentifier)
            {
                return _topologyElementIdentifier != null && _topologyElementIdentifier.ContainsKey(id);
            }
        }


        /// <summary>
        /// Adds a topology element to the tree. If a topology element already exists with the same id that specified id, the method returns without performing any action. The method uses an iterative algorithm to add the topology element.
        /// </summary>
        /// <param name="element">The topology element to add.</param>
        /// <returns>True if the element was added; false otherwise.</returns>
        public bool AddTopologyElement(RdmTopologyElement element)
        {
            // A null element, or an id already present, returns false and raises no event.
            if (element != null)
            {
                RdmModelElementId id = element.RdmModelElementId;

                // The presence check and the insert below use separate lock sections.
                if (!ContainsTopologyElement(id))
                {
                    //Add the element
                    lock (_topologyElements)
                    {
                        // The id is added to the main store before the identifier index and before
                        // the tree link, so lookups made during AddElementToTree can already find
                        // the element.
                        _topologyElements.Add(id, element);
                    }
                    // Only ids that convert to a fixture identifier are indexed. Controllers and
                    // ports may have none.
                    AddElementIdentifierId(id);

                    // Build the RDM tree once all dependencies are resolved
                    // After an element has been added, we need to see if we have new unresolved model dependencies
                    // So just (re)add the element to the tree to force dependencies to be reevaluated properly.
                    AddElementToTree(element);
                    // The Added event is raised after the element is stored, indexed and linked to
                    // its parent. Handlers can therefore look it up by id or identifier.
                    RaiseAdded(element);

                    return true;
                }
            }
            return false;
        }



        /// <summary>
        /// Removes the topology element and its children from the tree identified by the specified id. From a user perspective,
        /// removing an element detaches it from the tree. In reality, the children element are not detached from the tree as we cannot keep reference
        /// to those children. The algorithm prevents of any reference to the removed element and its children.
        /// If the id does not exist, the method returns without any change.
        /// </summary>
        /// <param name="elementId">The id of the topology element to remove.</param>
        public void RemoveTopologyElement(RdmModelElementId elementId)
        {
            // Even for an unknown id, the method still falls through to clean the identifier index
            // at the end.
            if (ContainsTopologyElement(elementId))
            {
                RdmTopologyElement element = GetTopologyElement(elementId);
                if (element != null)
                {
                    // Indicate any children nodes do not have a parent anymore
                    RemoveElementFromTree(elementId);

                    //Remove the child from parent nodes (if any)
                    ClearChildNode(elementId);

                    //Remove reference from this element to its children
                    lock (_topologyElements)
                    {
                        // The element is removed from the store before the event, so handlers
                        // calling ContainsTopologyElement for this id get false.
                        _topologyElements.Remove(elementId);
                    }
                    // Dispose runs after the Removed event, so handlers still receive an element
                    // that has not yet been disposed.
                    RaiseRemoved(element);

                    //Prevent of the element for reentrancy
                    element.Dispose();
                }
            }
            // This runs whether or not the element was found, so a stale index entry is still
            // removed.
            RemoveElementIdentifierId(elementId);
        }

        /// <summary>
        /// resets the model (removes everything)
        /// </summary>
        public void Reset()
        {
            // Elements are disposed inside the lock, before the clear, so no reader can obtain an
            // element from the store between disposal and removal.
            lock (_topologyElements)
            {
                foreach (RdmTopologyElement element in _topologyElements.Values)
                {
                    element.Dispose();
                }
                _topologyElements.Clear();
            }

            // The index is cleared under its own lock after the main store. A reader between the
            // two sections can find identifiers whose elements are already gone.
            lock (_topologyElementIdentifier)
            {
                _topologyElementIdentifier.Clear();
            }
        }

        /// <summary>
        /// Clears all elements in the model except the specified element and its parent ancestors. The children and upper nodes are prevented of any reentrancy.
        /// </summary>
        /// <param name="topologyElement">The element that must remain.</param>
        public void ClearForTopologyElement(RdmTopologyElement topologyElement)
        {
            // Matching ids are collected first and removed after the lock is released. Removing
            // them inside the foreach would modify the dictionary being enumerated and throw.
            List<RdmModelElementId> toRemove = new List<RdmModelElementId>();
            lock (_topologyElements)
            {
                foreach (RdmTopologyElement element in _topologyElements.Values)
                {
                    // Select all node that are not ancestors or the specified element
                    if (element.IsTreeElement(topologyElement.RdmModelElementId))
                    {
                        // The kept element is excluded explicitly, even when IsTreeElement matches
                        // it.
                        if (!element.RdmModelElementId.Equals(topologyElement.RdmModelElementId))
                        {
                            toRemove.Add(element.RdmModelElementId);
                        }
                    }
                }
            }

            // Remove the selected nodes after
            // This way we prevent from modifying iterated collection
            foreach (RdmModelElementId id in toRemove)
            {
                // Each removal goes through the full removal path, so every element removed here
                // is unlinked from its parent, disposed and announced with a Removed event.
                RemoveTopologyElement(id);
            }
        }

        /// <summary>
        /// Finds the ids of the elements matching the specified UID.
        /// </summary>
        /// <param name="uid">The UID to search for.</param>
        /// <returns>The ids referencing the specified UID, or null if no ids were found.</returns>
        public ICollection<RdmModelElementId> FindElementIds(RdmIdentifier uid)
        {
            // This returns the set stored in the index itself, not a copy. It returns null for an
            // unknown identifier, unlike FindTopologyElements, which returns an empty list.
            lock (_topologyElementIdentifier)
            {
                HashSet<RdmModelElementId> ids;
                if (_topologyElementIdentifier.TryGetValue(uid, out ids))
                {
                    return ids;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the nodes matching the specified UID.
        /// </summary>
        /// <param name="uid">The UID to search for.</param>
        /// <returns>The nodes matching the specified UID, or an empty collection if no nodes were found.</returns>
        public ICollection<RdmTopologyElement> FindTopologyElements(RdmIdentifier uid)
        {
            List<RdmTopologyElement> foundNodes = new List<RdmTopologyElement>();
            ICollection<RdmModelElementId> ids;
            lock (_topologyElementIdentifier)
            {
                ids = FindElementIds(uid)?.ToList();
            }
            // A null from FindElementIds becomes an empty result here.
            if (ids != null)
            {
                foundNodes.AddRange(GetTopologyElements(ids));
            }
            return foundNodes;
        }

        #endregion

        // -----------------------------------------------------
        #region private topologyElement changed notification methods
        /// <summary>
        /// Raises the TopologyElementChanged event.
        /// </summary>
        /// <param name="topologyElement">The element that has been added or removed.</param>
        /// <param name="changedType">The type of changed that occured on the element.</param>
        private void RaiseChanged(RdmTopologyElement topologyElement, RdmModelEventType changedType)
        {
            // Handlers run synchronously on the caller's thread. In the add and remove paths this
            // happens after the relevant locks have been released.
            TopologyElementChanged?.Invoke(this, new RdmModelTopologyElementChangedEventArgs(topologyElement, changedType));
        }

        /// <summary>
        /// Raise an event when attribute has been change
        /// </summary>
        /// <param name="attribute">Changed attribute</param>
        /// <param name="changedType">Type of change</param>
        /// <param name="fromInternal">True if change comes from internal</param>
        private void RaiseChanged(RdmAttributeBase attribute, RdmModelEventType changedType, bool fromInternal = false)
        {
            // This overload carries no old or new value. It is used for the Changed, Confirmed,
            // Added and Removed notifications on an attribute.
            RdmAttributeChanged?.Invoke(this, new RdmModelAttributeChangedEventArgs(attribute, changedType, fromInternal));
        }

        /// <summary>
        /// Raises the RdmAttributeChanged event.
        /// </summary>
        /// <param name="attribute">The attribute that has been added or changed.</param>
        /// <param name="changedType">The type of changed that occured on the element.</param>
        /// <param name="newValue">New value of the attribute</param>
        /// <param name="oldValue">The previous value of the attribute.</param>
        /// <param name="fromInternal">The change comes from a get locally or a device set</param>
        private void RaiseChanged<TValue>(RdmAttribute<TValue> attribute, RdmModelEventType changedType, TValue newValue, TValue oldValue, bool fromInternal = false)
        {
            // The typed event args carry both values, so handlers can compare the old and new
            // value without reading the attribute again.
            RdmAttributeChanged?.Invoke(this, new RdmModelAttributeChangedEventArgs<TValue>(attribute, changedType, newValue, oldValue, fromInternal));
        }

        /// <summary>
        /// Raises the TopologyElementChanged event.
        /// </summary>
        /// <param name="topologyElement">The element that has been added.</param>
        private void RaiseAdded(RdmTopologyElement topologyElement)
        {
            RaiseChanged(topologyElement, RdmModelEventType.Added);
        }

        /// <summary>
        /// Raises the TopologyElementChanged event.
        /// </summary>
        /// <param name="topologyElement">The element that has been removed.</param>
        private void RaiseRemoved(RdmTopologyElement topologyElement)
        {
            RaiseChanged(topologyElement, RdmModelEventType.Removed);
        }

        /// <summary>
        /// Raise the event RdmElementChanged
        /// </summary>
        /// <param name="element">Changed element</param>
        /// <param name="type">How the element is changed</param>
        public void RaiseRdmElementChanged(RdmElement element, RdmModelEventType type = RdmModelEventType.Changed)
        {
            // The default change type is Changed. The Added and Removed wrappers below pass their
            // own type.
            RdmElementChanged?.Invoke(this, new RdmModelElementChangedEventArgs(element, type));
        }

        /// <summary>
        /// Raise the event RdmElementChanged with the type Added
        /// </summary>
        /// <param name="element">Changed element</param>
        public void RaiseRdmElementAdded(RdmElement element)
        {
            RaiseRdmElementChanged(element, RdmModelEventType.Added);
        }

        /// <summary>
        /// Raise the event RdmElementChanged with the type Removed
        /// </summary>
        /// <param name="element">Changed element</param>
        public void RaiseRdmElementRemoved(RdmElement element)
        {
            RaiseRdmElementChanged(element, RdmModelEventType.Removed);
        }

        /// <summary>
        /// Raise the event RdmAttributeChanged
        /// </summary>
        /// <param name="attribute">Changed attribute</param>
        /// <param name="newValue">New value of the attribute</param>
        /// <param name="oldValue">The previous value of the attribute.</param>
        /// <param name="fromInternal">True if the change comes from any other place than client facing methods.</param>
        /// <typeparam name="TValueType">Value type of the attribute</typeparam>
        public void RaiseRdmAttributeChanged<TValueType>(RdmAttribute<TValueType> attribute, TValueType newValue, TValueType oldValue, bool fromInternal = false)
        {
            RaiseChanged(attribute, RdmModelEventType.Changed, newValue, oldValue, fromInternal);
        }

        /// <summary>
        /// Raise the event RdmAttributeChanged
        /// </summary>
        /// <param name="attribute">Changed attribute</param>
        /// <param name="fromInternal">True if the change comes from any other place than client facing methods.</param>
        public void RaiseRdmAttributeChanged(RdmAttributeBase attribute, bool fromInternal = false)
        {
            RaiseChanged(attribute, RdmModelEventType.Changed, fromInternal);
        }

        /// <summary>
        /// Raises a confirmation for the specified attribute
        /// </summary>
        /// <param name="attribute">Changed attribute</param>
        /// <param name="fromInternal">True if the confirmed value comes from any other place than client facing methods.</param>
        public void RaiseRdmAttributeConfirmed(RdmAttributeBase attribute, bool fromInternal = false)
        {
            // Confirmed goes out on the same RdmAttributeChanged event as Changed. Handlers must
            // look at the event type to tell them apart.
            RaiseChanged(attribute, RdmModelEventType.Confirmed, fromInternal);
        }

        /// <summary>
        /// Raise the event RdmAttributeChanged with the change type Added
        /// </summary>
        /// <param name="attribute">ADded attribute</param>
        public void RaiseRdmAttributeAdded(RdmAttributeBase attribute)
        {
            RaiseChanged(attribute, RdmModelEventType.Added);
        }

        /// <summary>
        /// Raise the event RdmAttributeChanged with the change type Removed
        /// </summary>
        /// <param name="attribute">Removed attribute</param>
        public void RaiseRdmAttributeRemoved(RdmAttributeBase attribute)
        {
            RaiseChanged(attribute, RdmModelEventType.Removed);
        }

        /// <summary>
        /// Raise the event ProrityChanged
        /// </summary>
        /// <param name="e">Event args</param>
        public void RaisePriorityChanged(RdmSchedulerPriorityChangedEventArgs e)
        {
            // The args are forwarded exactly as received.
            PriorityChanged?.Invoke(this, e);
        }


        #endregion

        #region private element identifier lookup methods

        /// <summary>
        /// Removes an id from the specified identifier
        /// </summary>
        /// <param name="id">identifier</param>
        private void RemoveElementIdentifierId(RdmModelElementId id)
        {
            lock (_topologyElementIdentifier)
            {
                // An id without a fixture identifier was never indexed, so there is nothing to
                // remove.
                RdmIdentifier? instance = id.ToFixtureIdentifier();

                HashSet<RdmModelElementId> elementIds;
                if (instance.HasValue && _topologyElementIdentifier.TryGetValue(instance.Value, out elementIds))
                {
                    // Removing an id that is not in the set is harmless, so a repeated removal
                    // leaves the index unchanged.
                    elementIds.Remove(id);

                    // This keeps the rule that no identifier maps to an empty set. Other lookups
                    // rely on it, for example FirstOrDefault in GetControllerIdByRdmDeviceId.
                    if (elementIds.Count == 0)
                    {
                        _topologyElementIdentifier.Remove(instance.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Adds an id to the specified identifier
        /// </summary>
        /// <param name="id">Topology element id</param>
        private void AddElementIdentifierId(RdmModelElementId id)
        {
            lock (_topologyElementIdentifier)
            {
                RdmIdentifier? instance = id.ToFixtureIdentifier();
                if (instance.HasValue)
                {
                    // The set is created on first use of an identifier. HashSet ignores a
                    // duplicate id, so adding the same id twice is harmless.
                    if (!_topologyElementIdentifier.ContainsKey(instance.Value))
                    {
                        _topologyElementIdentifier.Add(instance.Value, new HashSet<RdmModelElementId>());
                    }

                    _topologyElementIdentifier[instance.Value].Add(id);
                }
            }
        }

        /// <summary>
        /// Removes all references to the specified element in their parent.
        /// </summary>
        /// <param name="id">The id of the element to remove.</param>
        private void RemoveElementFromTree(RdmModelElementId id)
        {
            // This lock is held while RemoveElementIdentifierId takes the identifier lock below.
            lock (_topologyElements)
            {
                List<RdmModelElementId> idsToRemove = new List<RdmModelElementId>();
                foreach (RdmTopologyElement parentElement in _topologyElements.Values)
                {
                    // Every element for which the given id reports IsDescendantFrom is selected.
                    // The removed id itself is handled by the caller.
                    if (id.IsDescendantFrom(parentElement.RdmModelElementId))
                    {
                        //Add to idsToRemove since removing an element from _topologyElements while iterating it will
                        //raise an exception
                        idsToRemove.Add(parentElement.RdmModelElementId);
                    }
                }

                //Remove the referenced elements from tree
                foreach (RdmModelElementId idToRemove in idsToRemove)
                {
                    // These entries leave both the main store and the index, but they are neither
                    // disposed nor unlinked from any parent here.
                    _topologyElements.Remove(idToRemove);
                    RemoveElementIdentifierId(idToRemove);
                }
            }
        }


        /// <summary>
        /// Clear child node from their parent
        /// </summary>
        /// <param name="id">Model element id to remove</param>
        private void ClearChildNode(RdmModelElementId id)
        {
            // The field is readonly and initialised at declaration, so this check does not change
            // behaviour.
            if (_topologyElements == null)
            {
                return;
            }

            lock (_topologyElements)
            {
                // The parent id is built from the child id by clearing the child's own level and
                // moving the target up one level. For example, a port (controller G, port 2) maps
                // to controller G. A root device (G, port 2, manufacturer M, device D) maps to
                // port (G, 2). A sub-device (G, 2, M, D, index 5) maps to root device (G, 2, M,
                // D).
                RdmModelElementId parentElementId = id;
                switch (id.TargetModelElement)
                {
                    case RdmModelElementTarget.Port:
                        parentElementId.PortId = null;
                        parentElementId.TargetModelElement = RdmModelElementTarget.Controller;
                        break;
                    case RdmModelElementTarget.RootDevice:
                        parentElementId.DeviceId = null;
                        parentElementId.ManufacturerId = null;
                        parentElementId.TargetModelElement = RdmModelElementTarget.Port;
                        break;
                    case RdmModelElementTarget.SubDevice:
                        parentElementId.SubDeviceIndex = null;
                        parentElementId.TargetModelElement = RdmModelElementTarget.RootDevice;
                        break;
                    // A controller has no parent container, so there is nothing to detach.
                    case RdmModelElementTarget.Controller:
                        return;
                }

                // The element lock is already held here. GetTopologyElement takes it again
                // reentrantly.
                RdmTopologyElement topologyElement = GetTopologyElement(parentElementId);
                RdmTopologyElement childElement = GetTopologyElement(id);
                // If either the parent or the child is already missing from the store, the link is
                // left untouched.
                if (topologyElement != null && childElement != null)
                {
                    // Remove the element from its parent container.
                    topologyElement.RemoveChild(childElement);
                }
            }
        }

        /// <summary>
        /// Adds a device element to the rdm model tree.
        /// </summary>
        /// <param name="rdmTopologyElement">The element to add to the tree.</param>
        /// <remarks>Element is added to his parent related to his type.</remarks>
        private void AddElementToTree(RdmTopologyElement rdmTopologyElement)
        {
            // The field is readonly and initialised at declaration, so only the null element check
            // has an effect.
            if (_topologyElements == null || rdmTopologyElement == null)
            {
                return;
            }

            // Get the element's id
            RdmModelElementId elementId = rdmTopologyElement.RdmModelElementId;
            // The parent id is derived here with the same rules as in ClearChildNode. Those rules
            // must stay in step, or removal will not find the parent that adding used.
            RdmModelElementId parentElementId = rdmTopologyElement.RdmModelElementId;

            // Based on the element type, find out the type of parent container to look for
            switch (rdmTopologyElement.RdmModelElementId.TargetModelElement)
            {
                case RdmModelElementTarget.Port:
                    parentElementId.PortId = null;
                    parentElementId.TargetModelElement = RdmModelElementTarget.Controller;
                    break;
                case RdmModelElementTarget.RootDevice:
                    parentElementId.DeviceId = null;
                    parentElementId.ManufacturerId = null;
                    parentElementId.TargetModelElement = RdmModelElementTarget.Port;
                    break;
                case RdmModelElementTarget.SubDevice:
                    parentElementId.SubDeviceIndex = null;
                    parentElementId.TargetModelElement = RdmModelElementTarget.RootDevice;
                    break;
                case RdmModelElementTarget.Controller:
                    return; // no element to add, a controller does not have a parent container (always part of the root)
            }

            // Find the parent container (if already exists), and add the new element
            RdmTopologyElement parentElement = GetTopologyElement(parentElementId);
            // If the parent is not stored yet, the element stays unlinked. This method does not
            // attach it later, even if the parent is added afterwards.
            parentElement?.AddChild(rdmTopologyElement);
        }

        #endregion

        // -----------------------------------------------------

        #region IRDMUtilities Members

        /// <summary>
        /// Gets a read only list of RDM properties of a specified root device
        /// </summary>
        /// <param name="rootDevice">Root device to get properties from</param>
        /// <returns>A list of RDM properties of the root device</returns>
        public IList<IRdmProperty> GetRdmProperties(IRdmRootDevice rootDevice)
        {
            // A null root device, or one with no node in the model, gives an empty list, never
            // null.
            IList<IRdmProperty> properties = new List<IRdmProperty>();

            if (rootDevice == null)
            {
                return properties;
            }

            // This key must match the one stored for the root device: controller, port,
            // manufacturer and device, with no sub-device index. Otherwise the lookup misses.
            RdmModelElementId rootDeviceId = new RdmModelElementId(rootDevice.ControllerId, RdmModelElementTarget.RootDevice)
            {
                PortId = rootDevice.PortIndex, ManufacturerId = rootDevice.ManufacturerId,
                DeviceId = rootDevice.DeviceId
            };

            RdmTopologyElement rootDeviceNode = GetTopologyElement(rootDeviceId);

            if (rootDeviceNode != null)
            {
                // There is one group per parameter group of the root device. Each group holds the
                // text value of each of its attributes, read at the time of the call.
                foreach (KeyValuePair<string, RdmElement> parameterGroup in rootDeviceNode.ReadOnlyElementsDictionary)
                {
                    List<IRdmAttribute> attributes = new List<IRdmAttribute>();
                    foreach (KeyValuePair<string, RdmAttributeBase> parameter in parameterGroup.Value.AttributesReadOnly)
                    {
                        attributes.Add(new RdmRunTimeModelProperty(parameter.Key, parameter.Value.GetTextValue()));
                    }

                    properties.Add(new RdmRunTimeModelGroup(parameterGroup.Key, attributes));
                }
            }

            return properties;
        }

        /// <summary>
        /// Gets an RdmDevice base on a rdm device id.
        /// It allows to access properties in real time of the root device.
        /// </summary>
        /// <param name="deviceId">The root device id that searched</param>
        /// <returns>Read only interface</returns>
        public IRdmRootDevice GetRootDevice(IRdmDeviceId deviceId)
        {
            if (deviceId == null)
            {
                throw new ArgumentNullException(nameof(deviceId));
            }
            // Only root devices are accepted here, so a non-zero sub-device index is rejected.
            if (deviceId.SubDeviceIndex != 0)
            {
                throw new ArgumentException(nameof(deviceId.SubDeviceIndex));
            }
            // The identifier index is searched across all controllers and ports. The first id that
            // is a root device is enough.
            ICollection<RdmTopologyElement> foundNode = GetTopologyElements(new RdmIdentifier(deviceId.ManufacturerId, deviceId.DeviceId, deviceId.SubDeviceIndex));
            foreach (RdmTopologyElement element in foundNode)
            {
                if (element.RdmModelElementId.IsRootDevice())
                {
                    // The wrapper is built from the caller's device id, not from the element that
                    // was found.
                    return new RdmRootDevice(deviceId, _rdmAccessor, this);
                }
            }
            return null;
        }

        #endregion

        // -----------------------------------------------------

        #region IRdmExtendedUtilities Members

        /// <summary>
        /// Gets an RDM controller base on a given identifier.
        /// </summary>
        /// <param name="controllerId">The requested controller's identifier</param>
        /// <returns>The corresponding controller or null</returns>
        public IRdmController GetControllerById(Guid controllerId)
        {
            // A controller is keyed by its GUID alone, with the Controller target.
            RdmTopologyElement topologyElement = GetTopologyElement(new RdmModelElementId (controllerId, RdmModelElementTarget.Controller));

            if (topologyElement == null)
            {
                return null;
            }

            // The controller name comes from a string attribute on the element, or an empty string
            // when the attribute is missing or of another type.
            return new RdmController((topologyElement?.GetAttribute(Constants.RdmU8Controller, Constants.RdmU8Controller) as RdmStringAttribute)?.Value ?? string.Empty,
                                     controllerId, _rdmAccessor, this, _rdmAccessor.GetPortsStateForController(controllerId));
        }

        /// <summary>
        /// Gets the controller id for the specified rdm device id.
        /// </summary>
        /// <param name="deviceId">The rdm device id to find the controller.</param>
        /// <returns>The controller id of the specified rdm device id.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public Guid GetControllerIdByRdmDeviceId(IRdmDeviceId deviceId)
        {
            if (deviceId == null)
            {
                throw new ArgumentNullException(nameof(deviceId));
            }

            RdmIdentifier id = new RdmIdentifier(deviceId.ManufacturerId, deviceId.DeviceId, deviceId.SubDeviceIndex);
            lock (_topologyElementIdentifier)
            {
                // HashSet order is not defined, so when a device is reachable through several
                // controllers, any one of their GUIDs may be returned.
                if (_topologyElementIdentifier.TryGetValue(id, out HashSet<RdmModelElementId> ids))
                {
                    return ids.FirstOrDefault().ControllerGuid;
                }
            }

            // Guid.Empty means the device is unknown. No exception is thrown.
            return Guid.Empty;
        }

        /// <summary>
        /// Gets the port id for the specified modelated rdm device id.
        /// </summary>
        /// <param name="deviceId">The rdm device id to find the controller.</param>
        /// <returns>The port id of the specified rdm device id.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public uint GetPortIdByRdmDeviceId(IRdmDeviceId deviceId)
        {
            if (deviceId == null)
            {
                throw new ArgumentNullException(nameof(deviceId));
            }

            RdmIdentifier id = new RdmIdentifier(deviceId.ManufacturerId, deviceId.DeviceId, deviceId.SubDeviceIndex);
            lock (_topologyElementIdentifier)
            {
                if (_topologyElementIdentifier.TryGetValue(id, out HashSet<RdmModelElementId> ids))
                {
                    foreach (var idValue in ids)
                    {
                        // Ids with no port, for example any that sit directly on a controller, are
                        // skipped.
                        if (idValue.PortId != null)
                        {
                            return (uint)idValue.PortId;
                        }
                    }
                }
            }
            // Unlike the controller lookup, an unknown device, or one with no port, throws here
            // instead of returning a default.
            throw new ArgumentException("Root device id");
        }


        /// <summary>
        /// Gets the sub device indices for the specified rdm device id.
        /// </summary>
        /// <param name="deviceId">The rdm device id to find the controller.</param>
        /// <returns>The port id of the specified rdm device id.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public ushort[] GetSubDeviceIndicesByRdmDeviceId(IRdmDeviceId deviceId)
        {
            if (deviceId == null)
            {
                throw new ArgumentNullException(nameof(deviceId));
            }

            IList<ushort> indices = new List<ushort>();
            RdmIdentifier id = new RdmIdentifier(deviceId.ManufacturerId, deviceId.DeviceId, deviceId.SubDeviceIndex);
            lock (_topologyElementIdentifier)
            {
                if (_topologyElementIdentifier.TryGetValue(id, out HashSet<RdmModelElementId> ids))
                {
                    foreach (var idValue in ids)
                    {
                        // Only sub-device ids with an index contribute. An unknown device gives an
                        // empty array.
                        if (idValue.IsSubDevice() && idValue.SubDeviceIndex != null)
                        {
                            indices.Add((ushort)idValue.SubDeviceIndex);
                        }
                    }
                }
            }
            return indices.ToArray();
        }


        /// <summary>
        /// Gets all RDM controllers in the tree.
        /// </summary>
        /// <returns>An array containing all RDM controllers present in the tree, or an empty array</returns>
        public IRdmController[] GetControllers()
        {
            IList<IRdmController> controllers = new List<IRdmController>();

            if (_topologyElements != null)
            {
                lock (_topologyElements)
                {
                    // This works on the live dictionary, not a copy, so the lock is held while
                    // each controller wrapper is built, including the port-state query on the
                    // accessor.
                    foreach (KeyValuePair<RdmModelElementId, RdmTopologyElement> keyValuePair in _topologyElements)
                    {
                        if (keyValuePair.Key.IsController())
                        {
                            RdmStringAttribute nameAttribute = keyValuePair.Value?.GetAttribute(Constants.RdmU8Controller, Constants.RdmU8Controller) as RdmStringAttribute;
                            controllers.Add(new RdmController(nameAttribute?.Value ?? string.Empty, keyValuePair.Key.ControllerGuid, _rdmAccessor, this,
                                _rdmAccessor.GetPortsStateForController(keyValuePair.Key.ControllerGuid)));
                        }
                    }
                }
            }

            return controllers.ToArray();
        }

        /// <summary>
        /// Gets a port identified by its id.
        /// </summary>
        /// <param name="controllerId">The unique identifier of the controller containing the port.</param>
        /// <param name="portId">The unique identifier of the port</param>
        /// <returns>the port identified by portId, or null if the port id is invalid.</returns>
        public IRdmPort GetPortById(Guid controllerId, uint portId)
        {
            var controller = GetControllerById(controllerId);
            // The bound check keeps the int cast and ElementAt within range. portId is unsigned,
            // so it cannot be negative.
            if(controller != null && portId < controller.Ports.Length )
            {
                return controller.Ports.ElementAt((int)portId);
            }

            return null;
        }

        /// <summary>
        /// Gets all root devices in the runtime model.
        /// </summary>
        /// <returns>An array containing all root device present in the tree, or an empty array</returns>
        public IRdmRootDevice[] GetRootDevices()
        {
            IList<IRdmRootDevice> rootDevices = new List<IRdmRootDevice>();
            lock (_topologyElements)
            {
                foreach (RdmTopologyElement element in _topologyElements.Values)
                {
                    if (element.RdmModelElementId.IsRootDevice())
                    {
                        // Root devices missing either part of their device id are skipped instead
                        // of producing a partial RdmDeviceId.
                        if (element.RdmModelElementId.ManufacturerId.HasValue && element.RdmModelElementId.DeviceId.HasValue)
                        {
                            RdmDeviceId id = new RdmDeviceId
                            {
                                ManufacturerId = element.RdmModelElementId.ManufacturerId.Value,
                                DeviceId = element.RdmModelElementId.DeviceId.Value
                            };
                            rootDevices.Add(new RdmRootDevice(id, _rdmAccessor, this));
                        }
                    }
                }
            }

            return rootDevices.ToArray();
        }

        /// <summary>
        /// Get all the root device in the controller and the specified port.
        /// </summary>
        /// <param name="controllerId">Controller's id.</param>
        /// <param name="portId">Port id.</param>
        /// <returns>An array containing all root device present in the tree, or an empty array</returns>
        public IRdmRootDevice[] GetRootDevices(Guid controllerId, uint portId)
        {
            IList<IRdmRootDevice> rootDevices = new List<IRdmRootDevice>();
            lock (_topologyElements)
            {
                // The port key is the controller GUID plus the port index, with the Port target.
                // Only the port's direct children are inspected.
                if (_topologyElements.TryGetValue(new RdmModelElementId(controllerId, RdmModelElementTarget.Port){ PortId=portId }, out RdmTopologyElement portNode))
                {
                    //find Device in the specific port
                    foreach (KeyValuePair<RdmModelElementId, RdmTopologyElement> children in portNode.ReadOnlyChildrenCollection)
                    {
                        // Children without both parts of the device id are skipped.
                        if (children.Key.DeviceId != null && children.Key.ManufacturerId != null)
                        {
                            RdmDeviceId id = new RdmDeviceId { DeviceId = (uint)children.Key.DeviceId, ManufacturerId = (ushort)children.Key.ManufacturerId };
                            rootDevices.Add(new RdmRootDevice(id, _rdmAccessor, this));
                        }
                    }
                }
            }

            return rootDevices.ToArray();
        }

        /// <summary>
        /// Return all root devices for the given controller
        /// </summary>
        /// <param name="controllerId">RDM controller's id</param>
        /// <returns>List of RDM root device</returns>
        public IRdmRootDevice[] GetRootDevices(Guid controllerId)
        {
            IList<IRdmRootDevice> rootDevices = new List<IRdmRootDevice>();
            IRdmController controller = GetControllerById(controllerId);
            if (controller != null)
            {
                //get all port and in all port find root device
                foreach (IRdmPort portId in controller.Ports)
                {
                    // One port key is built for each port the controller reports. The whole store
                    // is then scanned for matching root devices.
                    RdmModelElementId id = new RdmModelElementId(controllerId, RdmModelElementTarget.Port) {PortId = portId.Index};
                    // The lock is taken once per port, not once for the whole call.
                    lock (_topologyElements)
                    {
                        foreach (KeyValuePair<RdmModelElementId, RdmTopologyElement> element in _topologyElements)
                        {
                            if (id.IsDescendantFrom(element.Key))
                            {
                                if (element.Key.DeviceId != null && element.Key.ManufacturerId != null && element.Key.IsRootDevice())
                                {
                                    RdmDeviceId foundRootDevice = new RdmDeviceId { ManufacturerId = (ushort)element.Key.ManufacturerId, DeviceId = (uint)element.Key.DeviceId };
                                    rootDevices.Add(new RdmRootDevice(foundRootDevice, _rdmAccessor, this));
                                }
                            }
                        }
                    }
                }
            }
            return rootDevices.ToArray();
        }

        /// <summary>
        /// Gets an RDM property of a specified root device
        /// </summary>
        /// <param name="identifier">Identifier of the requested property</param>
        /// <param name="rootDevice">Root device to get property from</param>
        /// <returns>An RDM Property with the requested identifier</returns>
        public IRdmProperty GetRdmProperty(string identifier, IRdmRootDevice rootDevice)
        {
            // A null root device returns null here, whereas GetRdmProperties returns an empty list
            // for the same input.
            if (rootDevice == null)
            {
                return null;
            }

            RdmModelElementId rootDeviceId = new RdmModelElementId(rootDevice.ControllerId, RdmModelElementTarget.RootDevice)
            {
                PortId = rootDevice.PortIndex,
                ManufacturerId = rootDevice.ManufacturerId,
                DeviceId = rootDevice.DeviceId
            };
            RdmTopologyElement rootDeviceNode = GetTopologyElement(rootDeviceId);

            RdmRunTimeModelGroup group = null;
            // First find parameter group
            if (rootDeviceNode != null && rootDeviceNode.ReadOnlyElementsDictionary.TryGetValue(identifier, out RdmElement parameterGroup))
            {
                List<IRdmAttribute> attributes = new List<IRdmAttribute>();

                foreach (KeyValuePair<string, RdmAttributeBase> parameter in parameterGroup.AttributesReadOnly)
                {
                    attributes.Add(new RdmRunTimeModelProperty(parameter.Key, parameter.Value.GetTextValue()));
                }

                group = new RdmRunTimeModelGroup(identifier, attributes);
            }

            return group;
        }

        /// <summary>
        /// Gets an RdmRootDevice base on a rdm device id.
        /// It allows to access properties in real time.
        /// </summary>
        /// <param name="controllerId">Related controller</param>
        /// <param name="portId">Related port</param>
        /// <param name="deviceId">The root device id that searched</param>
        /// <returns>Read only interface</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public IRdmRootDevice GetRootDevice(Guid controllerId, uint portId, IRdmDeviceId deviceId)
        {
            if (deviceId == null)
            {
                throw new ArgumentNullException(nameof(deviceId));
            }

            lock (_topologyElements)
            {
                // This is an exact key lookup. It succeeds only when the device is stored under
                // exactly this controller and port.
                if (
                    _topologyElements.TryGetValue(
                        new RdmModelElementId(controllerId, RdmModelElementTarget.RootDevice)
                        {
                            PortId = portId,
                            ManufacturerId = deviceId.ManufacturerId,
                            DeviceId = deviceId.DeviceId
                        }, out RdmTopologyElement _))
                {
                    // Only existence is checked. The wrapper is built from the caller's device id.
                    return new RdmRootDevice(deviceId, _rdmAccessor, this);
                }
            }

            return null;
        }

        /// <summary>
        /// Gets an RdmRootDevice base on a rdm device id.
        /// It allow like GetRootDevice(Guid controllerId, uint portId, IRdmDeviceId deviceId) to access properties in real time but without knowing the portId
        /// </summary>
        /// <param name="controllerId">Related controller</param>
        /// <param name="deviceId">The root device id that searched</param>
        /// <returns>An interface on the root device</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public IRdmRootDevice GetRootDevice(Guid controllerId, IRdmDeviceId deviceId)
        {
            if (deviceId == null)
            {
                throw new ArgumentNullException(nameof(deviceId));
            }

            lock (_topologyElements)
            {
                // The search goes from the controller's children to each port's children, so only
                // elements linked into the tree are found. Elements stored without a parent link
                // are not visible here.
                if (_topologyElements.TryGetValue(new RdmModelElementId (controllerId, RdmModelElementTarget.Controller), out RdmTopologyElement controllerTopologyElement))
                {
                    foreach (KeyValuePair<RdmModelElementId, RdmTopologyElement> portNode in controllerTopologyElement.ReadOnlyChildrenCollection)
                    {
                        if (portNode.Key.IsPort())
                        {
                            // The key is rebuilt for each port with that port's index, because a
                            // root device is keyed by its port.
                            if (portNode.Value.ReadOnlyChildrenCollection.TryGetValue(
                                new RdmModelElementId(controllerId, RdmModelElementTarget.RootDevice)
                                {
                                    PortId = portNode.Key.PortId,
                                    ManufacturerId = deviceId.ManufacturerId,
                                    DeviceId = deviceId.DeviceId
                                }, out RdmTopologyElement _))
                            {
                                return new RdmRootDevice(deviceId, _rdmAccessor, this);
                            }
                        }
                    }
                }
            }

            return null;
        }

        #endregion
    }
}
