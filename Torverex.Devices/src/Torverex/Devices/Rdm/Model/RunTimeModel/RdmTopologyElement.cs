using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Torverex.Contracts.Internal.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic;

namespace Torverex.Devices.Rdm.Model.RunTimeModel
{
    /// <summary>
    ///     Represents an RDM topology element within the RDM tree.
    /// </summary>
    public sealed class RdmTopologyElement : RdmModelElementBase, IRdmTopologyElement
    {
        /// <summary>
        ///     The collection of children RDM topology elements.
        /// </summary>
        private readonly Dictionary<IRdmTopologyElementId, RdmTopologyElement> _children;

        /// <summary>
        ///     The collection of the RDM elements that are currently available for the RDM topology element.
        /// </summary>
        private readonly Dictionary<string, RdmElement> _elements;

        /// <summary>
        ///     List of FilterStatusTypes and their sum of childs.
        /// </summary>
        private readonly Dictionary<RdmFilterStatusType, ushort> _filterStatusTypeSum;

        /// <summary>
        ///     The connected state of the RDM topology element.
        /// </summary>
        private bool _isConnected;

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes, through
        /// IsCurrentlyDiscovered; it has no effect on Status.
        /// </summary>
        private bool _isCurrentlyDiscovered;

        /// <summary>
        ///     The <see cref="RdmFilterStatusType" /> of the device.
        /// </summary>
        private RdmFilterStatusType _mergeStatusFromDeviceError;

        /// <summary>
        ///     The <see cref="RdmFilterStatusType" /> of the device.
        /// </summary>
        private RdmFilterStatusType _mergeStatusFromDeviceShutdown;

        /// <summary>
        /// Only RdmLampState.Error affects Status, where it counts as ShowError; every other lamp
        /// state counts as ShowOk.
        /// </summary>
        private RdmLampState _deviceReportedLampState;

        /// <summary>
        ///     Flag showing is all data discovered for this element.
        /// </summary>
        private bool _isDiscoveredCompletely;

        /// <summary>
        ///     True if the device has already been disposed.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        ///     The <see cref="RdmFilterStatusType" /> of the device.
        /// </summary>
        private RdmFilterStatusType _status;

        /// <summary>
        ///     The parent RDM topology element.
        /// </summary>
        private RdmTopologyElement _parent;

        /// <summary>
        ///     The identifier of the RDM topology element.
        /// </summary>
        private readonly RdmModelElementId _id;

        /// <summary>
        ///     Event handler, called when a property on the element has changed.
        /// </summary>
        private PropertyChangedEventHandler _propertyChanged;

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="id">The <see cref="IRdmModelElementId" />.</param>
        /// <param name="lastChange">The <see cref="DateTime" /> , this element last changed.</param>
        /// <param name="runTimeModel">The <see cref="IRdmRunTimeModel" />.</param>
        public RdmTopologyElement(
            RdmModelElementId id,
            DateTime lastChange,
            IRdmRunTimeModel runTimeModel)
            : base(lastChange, runTimeModel, false)
        {
            // Each of these dictionaries is also used as its own lock object, so they are created
            // once here and never replaced.
            _children = new Dictionary<IRdmTopologyElementId, RdmTopologyElement>();
            _elements = new Dictionary<string, RdmElement>();
            _filterStatusTypeSum = new Dictionary<RdmFilterStatusType, ushort>();

            _id = id;
            // A new element starts out connected; the flag is cleared only through the internal
            // setter or when the element is detached by RemoveChild.
            _isConnected = true;
            // This subscription keeps the element reachable from the run-time model until Dispose
            // removes it again.
            runTimeModel.TopologyElementChanged += OnRdmModelTopologyElementChanged;

            // All three status sources start at ShowOk, so the merged Status starts at ShowOk as
            // well.
            _mergeStatusFromDeviceShutdown = RdmFilterStatusType.ShowOk;
            _mergeStatusFromDeviceError = RdmFilterStatusType.ShowOk;
            _deviceReportedLampState = RdmLampState.Off;
        }

        /// <summary>
        ///     Unsubscribes from the run-time model and disposes all children and RDM elements.
        /// </summary>
        public override void Dispose()
        {
            // Dispose can run more than once, for example from the model's Removed event and from
            // a parent disposing its children. Later calls return here.
            if (_isDisposed)
            {
                return;
            }

            // The flag is set before anything else, so a nested call that arrives while this one
            // is still running returns at once.
            _isDisposed = true;

            RdmRunTimeModel.TopologyElementChanged -= OnRdmModelTopologyElementChanged;

            // Each child disposes its own children and elements, so the whole subtree is torn down
            // from here.
            lock (_children)
            {
                foreach (var c in _children.Values)
                {
                    c?.Dispose();
                }

                _children.Clear();
            }

            lock (_elements)
            {
                foreach (var e in _elements.Values)
                {
                    e?.Dispose();
                }

                _elements.Clear();
            }
        }

        /// <summary>
        ///     Gets the <see cref="RdmFilterStatusType" /> of this element.
        /// </summary>
        public RdmFilterStatusType Status
        {
            // Status is never set directly from outside; it comes from the three device sources,
            // or from the children's status counts when this element is a parent.
            get => _status;
            private set
            {
                if (value != _status)
                {
                    // Update runs while _status still holds the old value, so the parent sees the
                    // old status and the new one together. Setting Parent.Status there calls
                    // Update again, so the change moves up the tree one level at a time.
                    Update(_status, value);

                    _status = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        ///     Gets or sets the information if this topology element is patched to a DMX line.
        /// </summary>
        public bool IsPatched { get; set; }

        /// <summary>
        ///     Gets or sets if the device is connected.
        /// </summary>
        public bool IsConnected
        {
            get => _isConnected;
            internal set
            {
                if (_isConnected != value)
                {
                    _isConnected = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        ///     Gets the parent RDM topology element.
        /// </summary>
        public RdmTopologyElement Parent
        {
            get => _parent;
            private set => _parent = value;
        }

        /// <summary>
        ///     Gets or sets if the element is currently discovered.
        /// </summary>
        public bool IsCurrentlyDiscovered
        {
            get => _isCurrentlyDiscovered;
            internal set
            {
                if (_isCurrentlyDiscovered != value)
                {
                    _isCurrentlyDiscovered = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        ///     Gets or sets a flag for the discover process showing data for this element is discovered complete.
        /// </summary>
        public bool IsDiscoveredCompletely
        {
            get => _isDiscoveredCompletely;

            internal set
            {
                if (_isDiscoveredCompletely != value)
                {
                    _isDiscoveredCompletely = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        ///     Gets the identifier of the RDM topology element.
        /// </summary>
        public RdmModelElementId Id => _id;

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while elements are
        /// added or removed. Later changes do not show up in a copy already returned.
        /// </summary>
        public ReadOnlyDictionary<string, RdmElement> ReadOnlyElementsDictionary
        {
            get
            {
                lock (_elements)
                {
                    return new ReadOnlyDictionary<string, RdmElement>(
                        new Dictionary<string, RdmElement>(_elements));
                }
            }
        }

        /// <summary>
        ///     Gets the collection of children rdm topology elements.
        /// </summary>
        public ReadOnlyDictionary<IRdmTopologyElementId, RdmTopologyElement> ReadOnlyChildrenCollection
        {
            get
            {
                lock (_children)
                {
                    // Snapshot copy, for the same reason as ReadOnlyElementsDictionary.
                    return new ReadOnlyDictionary<IRdmTopologyElementId, RdmTopologyElement>(
                        new Dictionary<IRdmTopologyElementId, RdmTopologyElement>(_children));
                }
            }
        }

        /// <summary>
        /// Gets whether or not this element has any children.
        /// </summary>
        public bool HasChildren => ChildCount > 0;

        /// <summary>
        /// Number of child elements
        /// </summary>
        public int ChildCount
        {
            get
            {
                lock (_children)
                {
                    return _children.Count;
                }
            }

        }

        /// <summary>
        ///     Gets or sets the <see cref="RdmFilterStatusType" /> derived from the error state of the device.
        /// </summary>
        internal RdmFilterStatusType MergeStatusFromDeviceError
        {
            get => _mergeStatusFromDeviceError;
            set
            {
                if (_mergeStatusFromDeviceError != value)
                {
                    _mergeStatusFromDeviceError = value;
                    // Status is the worst of the three sources, using Max. For example, a lamp
                    // error gives ShowError even when the error and shutdown sources are both
                    // ShowOk.
                    Status = MergeStatusFromDeviceLampState.Max(MergeStatusFromDeviceError.Max(MergeStatusFromDeviceShutdown));
                }
            }
        }

        /// <summary>
        ///     Gets or sets the <see cref="RdmFilterStatusType" /> derived from the shutdown state of the device.
        /// </summary>
        internal RdmFilterStatusType MergeStatusFromDeviceShutdown
        {
            get => _mergeStatusFromDeviceShutdown;
            set
            {
                if (_mergeStatusFromDeviceShutdown != value)
                {
                    _mergeStatusFromDeviceShutdown = value;
                    Status = MergeStatusFromDeviceLampState.Max(MergeStatusFromDeviceError.Max(MergeStatusFromDeviceShutdown));
                }
            }
        }

        /// <summary>
        ///     Gets the <see cref="RdmFilterStatusType" /> derived from the lamp state reported by the device.
        /// </summary>
        private RdmFilterStatusType MergeStatusFromDeviceLampState =>
            DeviceReportedLampState == RdmLampState.Error ? RdmFilterStatusType.ShowError : RdmFilterStatusType.ShowOk;

        /// <summary>
        ///     Gets or sets the <see cref="RdmLampState" /> reported by the device.
        /// </summary>
        internal RdmLampState DeviceReportedLampState
        {
            get => _deviceReportedLampState;
            set
            {
                if (_deviceReportedLampState != value)
                {
                    _deviceReportedLampState = value;
                    Status = MergeStatusFromDeviceLampState.Max(MergeStatusFromDeviceError.Max(MergeStatusFromDeviceShutdown));
                }
            }
        }

        /// <summary>
        /// Gets the identifier of the RDM topology element.
        /// </summary>
        IRdmTopologyElementId IRdmTopologyElement.Id => Id;

        /// <summary>
        /// Gets the parent RDM topology element.
        /// </summary>
        IRdmTopologyElement IRdmTopologyElement.Parent => Parent;

        /// <summary>
        /// Handlers are added and removed without a lock. The loop retries until no other thread
        /// has swapped the delegate between the read and the CompareExchange.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler handler = _propertyChanged;
                PropertyChangedEventHandler comparand;

                do
                {
                    comparand = handler;
                    var newHandler = (PropertyChangedEventHandler)Delegate.Combine(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _propertyChanged, newHandler, comparand);
                }
                while (handler != comparand);
            }

            remove
            {
                PropertyChangedEventHandler handler = _propertyChanged;
                PropertyChangedEventHandler comparand;

                do
                {
                    comparand = handler;
                    var newHandler = (PropertyChangedEventHandler)Delegate.Remove(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _propertyChanged, newHandler, comparand);
                }
                while (handler != comparand);
            }
        }

        /// <summary>
        ///     Clones the instance so that the new instance is associated with a different RDM run-time model.
        ///     The new instance will be available immediately and so there is no need to fill the tree manually.
        /// </summary>
        /// <param name="newRunTimeModel">The new <see cref="IRdmRunTimeModel" /> to associated this instance with.</param>
        /// <returns>A new RDM topology element that is a clone of this instance.</returns>
        /// <exception cref="ArgumentNullException">newRunTimeModel is null</exception>
        public RdmTopologyElement Clone(IRdmRunTimeModel newRunTimeModel)
        {
            // The clone is registered with newRunTimeModel as it is built, because AddElement
            // reports each element to that model.
            if (newRunTimeModel == null)
            {
                throw new ArgumentNullException(nameof(newRunTimeModel));
            }

            // Create a new instances
            var newElement = new RdmTopologyElement(Id, LastChange, newRunTimeModel);

            // Elements
            lock (_elements)
            {
                foreach (var element in _elements.Values)
                {
                    // Each element is cloned with the new topology element as its owner, so the
                    // clones refer to the new tree and not to this one.
                    newElement.AddElement(element.Clone(newRunTimeModel, newElement));
                }
            }

            // Children
            lock (_children)
            {
                foreach (var child in _children.Values)
                {
                    // Children clone themselves recursively, and AddChild sets their Parent to the
                    // new element.
                    newElement.AddChild(child.Clone(newRunTimeModel));
                }
            }

            return newElement;
        }

        /// <summary>
        ///     Adds an RDM element.
        /// </summary>
        /// <param name="rdmElement">The RDM element to add.</param>
        public void AddElement(RdmElement rdmElement)
        {
            // A null element is ignored. An identifier that is already present is passed to
            // UpdateElement instead of being added twice.
            if (rdmElement != null)
            {
                // The check and the add are not done under one lock, so two callers adding the
                // same identifier at once can race here.
                if (!ContainsElement(rdmElement.Identifier))
                {
                    lock (_elements)
                    {
                        _elements.Add(rdmElement.Identifier, rdmElement);
                    }

                    ((RdmRunTimeModel)RdmRunTimeModel).FireElementAdded(rdmElement);
                }
                else
                {
                    UpdateElement(rdmElement);
                }
            }
        }

        /// <summary>
        ///     Determines whether the RDM topology element contains a specific RDM element.
        /// </summary>
        /// <param name="identifier">The RDM element identifier to locate in the RDM topology element.</param>
        /// <returns>True if the RDM topology element contains an element with the specified identifier; otherwise, false.</returns>
        public bool ContainsElement(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return false;
            }

            lock (_elements)
            {
                // Monitor locks are re-entrant, so callers that already hold _elements can use
                // this safely.
                return _elements != null && _elements.ContainsKey(identifier);
            }
        }

        /// <summary>
        ///     Adds a collection of RDM elements.
        /// </summary>
        /// <param name="rdmElements">The colllection of RDM elements to add.</param>
        public void AddElements(List<RdmElement> rdmElements)
        {
            if (rdmElements != null)
            {
                foreach (var e in rdmElements)
                {
                    AddElement(e);
                }
            }
        }

        /// <summary>
        ///     Gets the specified RDM element.
        /// </summary>
        /// <param name="identifier">The identifier of the element to get.</param>
        /// <returns>The RDM element.</returns>
        public RdmElement GetElement(string identifier)
        {
            // A null or empty identifier returns null, as does an identifier that is not present.
            if (_elements != null && !string.IsNullOrEmpty(identifier))
            {
                lock (_elements)
                {
                    _elements.TryGetValue(identifier, out var element);
                    return element;
                }
            }

            return null;
        }

        /// <summary>
        ///      Checks if the topology element contains RdmElements with a specific prefix.
        /// </summary>
        /// <param name="prefix">The RDM element prefix.</param>
        /// <returns> A list with the found <see cref="RdmElement" />.</returns>
        public List<RdmElement> GetElementsByPrefix(string prefix)
        {
            // Contains matches the text anywhere in the identifier, not only at the start. A null
            // or empty prefix returns null, while "no matches" returns an empty list.
            if (_elements != null && !string.IsNullOrEmpty(prefix))
            {
                var returnList = new List<RdmElement>();
                lock (_elements)
                {
                    foreach (var kv in _elements)
                    {
                        if (kv.Value.Identifier.Contains(prefix))
                        {
                            returnList.Add(kv.Value);
                        }
                    }
                    return returnList;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the specified RDM attribute.
        /// </summary>
        /// <param name="elementIdentifier">The identifier of the element to get.</param>
        /// <param name="attributeIdentifier">The identifier of the attribute to get.</param>
        /// <returns>The RDM attribute.</returns>
        public RdmAttributeBase GetAttribute(string elementIdentifier, string attributeIdentifier)
        {
            return GetElement(elementIdentifier)?.GetAttribute(attributeIdentifier);
        }

        /// <summary>
        ///     Removes the element for the specified <paramref name="identifier" /> from the RDM topology element.
        /// </summary>
        /// <param name="identifier">The identifier to remove.</param>
        public void RemoveElement(string identifier)
        {
            // The order is: take the element out of the dictionary, tell the model, then dispose
            // it. This way the model gets the element while it is still usable.
            var element = GetElement(identifier);

            if (element != null)
            {
                lock (_elements)
                {
                    _elements.Remove(identifier);
                }

                ((RdmRunTimeModel)RdmRunTimeModel).FireElementRemoved(element);
                element.Dispose();
            }
        }

        /// <summary>
        ///     Determines whether the RDM topology element contains a specific child.
        /// </summary>
        /// <param name="elementId">The child element ID to locate in the RDM topology element.</param>
        /// <returns>True if the RDM topology element contains a child with the specified element ID; otherwise, false.</returns>
        public bool ContainsChild(IRdmTopologyElementId elementId)
        {
            lock (_children)
            {
                // Takes the same lock as AddChild and RemoveChild. This works because Monitor
                // locks are re-entrant.
                return _children != null && _children.ContainsKey(elementId);
            }
        }

        /// <summary>
        ///     Adds a child RDM topology element to the current instance.
        ///     If this instance is currently not the parent for the child, it will update its parent.
        /// </summary>
        /// <param name="child">The child element to add.</param>
        public void AddChild(RdmTopologyElement child)
        {
            if (child != null)
            {
                lock (_children)
                {
                    // If a child with the same Id already exists, it is kept and the new instance
                    // is not stored.
                    if (!ContainsChild(child.Id))
                    {
                        _children.Add(child.Id, child);
                    }
                }

                // Parent is set even when the child was already present, so the passed instance
                // points here even if the stored one is a different object.
                child.Parent = this;
            }
        }

        /// <summary>
        ///     Removes a child RDM topology element to the current instance.
        /// </summary>
        /// <param name="child">The child element to remove.</param>
        public void RemoveChild(RdmTopologyElement child)
        {
            if (child != null)
            {
                lock (_children)
                {
                    if (ContainsChild(child.Id))
                    {
                        // The child is reset while its Parent is still set, so its status drops to
                        // ShowOk and is passed up to this element before the link is cut.
                        child.SetStatusSum();
                        child.Parent = null;
                        _children.Remove(child.Id);
                    }
                }
            }
        }

        /// <summary>
        ///     Returns whether a given identifier is equal or is a parent of the this <see cref="RdmTopologyElement" />.
        /// </summary>
        /// <param name="elementId">The <see cref="IRdmTopologyElementId" /> to check.</param>
        /// <returns>True if <paramref name="elementId" /> is a relative of this <see cref="RdmTopologyElement" />.</returns>
        /// <exception cref="ArgumentException">Is thrown if the elementIds are not comparable, because they are from different device types.</exception>
        public bool IsTreeElement(RdmModelElementId elementId)
        {
            return Id.IsTreeElement(elementId);
        }

        /// <summary>
        ///     Disposes and removes all RDM elements of this element and cleans up all children recursively.
        /// </summary>
        internal void Cleanup()
        {
            // Unlike Dispose, this keeps the child nodes and the model subscription. It only
            // disposes the RDM elements throughout the subtree.
            lock (_elements)
            {
                foreach (var e in _elements.Values)
                {
                    e.Dispose();
                }

                _elements.Clear();
            }

            lock (_children)
            {
                foreach (var c in _children.Values)
                {
                    c.Cleanup();
                }
            }
        }

        /// <summary>
        ///     Reports an RDM scheduler priority event.
        /// </summary>
        /// <param name="rdmSchedulerPriorityChangedEventArgs">The event arguments to report.</param>
        internal void ReportRdmSchedulerPriorityEvent(RdmSchedulerPriorityChangedEventArgs rdmSchedulerPriorityChangedEventArgs)
        {
            ((RdmRunTimeModel)RdmRunTimeModel).FireSchedulerPriorityChanged(rdmSchedulerPriorityChangedEventArgs);
        }

        private void UpdateElement(RdmElement rdmElement)
        {
            if (rdmElement != null)
            {
                var e = GetElement(rdmElement.Identifier);

                if (e != null)
                {
                    // When the existing element cannot take over the new data, the new instance
                    // replaces it and the old one is disposed. In both cases the model is told the
                    // element changed.
                    if (!e.UpdateFromElement(rdmElement))
                    {
                        lock (_elements)
                        {
                            _elements[rdmElement.Identifier] = rdmElement;
                        }

                        e.Dispose();
                    }

                    ((RdmRunTimeModel)RdmRunTimeModel).FireElementChanged(rdmElement, RdmModelEventType.Changed);
                }
                else
                {
                    // Reached when the element was removed between the caller's check and this
                    // lookup.
                    AddElement(rdmElement);
                }
            }
        }

        /// <summary>
        ///     Called when a property on this instance has changed.
        /// </summary>
        /// <param name="propertyName">The name of the property that was changed.</param>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // PropertyName is filled in by CallerMemberName, so each property setter reports its
            // own name.
            _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Called when the <see cref="RdmTopologyElement" /> has changed.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void OnRdmModelTopologyElementChanged(object sender,
            RdmModelTopologyElementChangedEventArgs e)
        {
            // The model raises this event for every topology element. Only the element that was
            // itself removed reacts to it.
            if (e.EventType == RdmModelEventType.Removed && ReferenceEquals(e.ModelElement, this))
            {
                Dispose();
            }
        }

        /// <summary>
        ///     Recursive update of the parents filterstatus.
        /// </summary>
        /// <param name="oldStatus">The old statustype.</param>
        /// <param name="newStatus">The new statustype.</param>
        private void Update(RdmFilterStatusType oldStatus, RdmFilterStatusType newStatus)
        {
            if (Parent != null)
            {
                // Locks the parent's count table, so children updating the same parent at the same
                // time do not overlap.
                lock (Parent._filterStatusTypeSum)
                {
                    var newList = Parent._filterStatusTypeSum;
                    if (newList.ContainsKey(oldStatus))
                    {
                        newList[Status]--;
                    }

                    if (!newList.ContainsKey(newStatus))
                    {
                        newList.Add(newStatus, 0);
                    }

                    newList[newStatus]++;

                    // The result is the worst status that still has a count above zero, starting
                    // from ShowOk. For example, counts {ShowOk: 2, ShowError: 1} give ShowError;
                    // with no entries above zero the result is ShowOk.
                    var alteredStatusType = RdmFilterStatusType.ShowOk;
                    foreach (var list in newList)
                    {
                        if (list.Value > 0)
                        {
                            alteredStatusType = alteredStatusType.Max(list.Key);
                        }
                    }

                    Parent.Status = alteredStatusType;
                }
            }
        }

        /// <summary>
        /// Sets the statusflags to the showok value.
        /// </summary>
        private void SetStatusSum()
        {
            // Each setter recomputes Status and passes the change up to the parent while Parent is
            // still set. Setting Status to ShowOk afterwards covers the case where this element's
            // status came from its children.
            MergeStatusFromDeviceShutdown = RdmFilterStatusType.ShowOk;
            MergeStatusFromDeviceError = RdmFilterStatusType.ShowOk;
            Status = RdmFilterStatusType.ShowOk;
            DeviceReportedLampState = RdmLampState.Off;

            // Set this element as unavailable.
            IsCurrentlyDiscovered = false;
            IsDiscoveredCompletely = false;
            // Marks the element as unavailable until discovery sets these flags again.
            IsPatched = false;
            IsConnected = false;
        }
    }
}
