/*
 * Watches RDM devices for a workflow: it listens for attribute changes and for devices being found
 * or lost, keeps only those that match the configured target (any device, one device, or the
 * members of a layout group), and turns them into block output. Event handlers do no port work
 * themselves. They queue value records in _savedValues or lost/found pairs in _lostFoundEventQueue
 * and then call Owner.ScheduleBlock. RunInternal later drains the queues into the "Value n",
 * "Source", Underflow/Overflow and DeviceFound/DeviceLost ports. Numeric values can be averaged or
 * reduced to change, maximum or minimum per parameter slot, using one LayoutParameterStorage per
 * slot that is read and written under a lock on the list. Layout group membership comes from a
 * block updater obtained from the updater manager, whose identifier collection is mirrored into
 * _observedRdmIdentifiers.
 */
using Torverex.Base.Data;
using Torverex.Contracts.Internal.Rdm;
using Torverex.Devices.Arrangement;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic.Args;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using SympholightCore.Common;
using SympholightCore.Workflow.Blocks.Rdm.Model;
using SympholightCore.Workflow.Engine;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace SympholightCore.Workflow.Blocks.Rdm.Engine
{
    internal sealed class RdmObserverRuntimeBlock : RuntimeBlock
    {
        /// <summary>
        /// Smallest absolute difference that counts as a new value for the Average, Change, Maximum
        /// and Minimum sources. For example, going from 0.5 to 0.5000001 differs by 1e-7 and is not
        /// published.
        /// </summary>
        private const double ChangeTolerance = 1e-6;

        /// <summary>
        /// Hands out the updater for a layout group in CreateBlockUpdater and takes it back in
        /// DestroyBlockUpdater.
        /// </summary>
        private readonly RdmObserverBlockUpdaterManager _blockUpdaterManager;
        private readonly LayoutModel _layoutModel;
        private readonly SympholightRdmManager _rdmManager;
        /// <summary>
        /// Value records queued by PublishValue from event handlers and removed one by one in
        /// RunInternal.
        /// </summary>
        private readonly ConcurrentQueue<RdmValueStorage> _savedValues = new ConcurrentQueue<RdmValueStorage>();
        /// <summary>
        /// Holds one aggregation record per parameter slot, with list index i matching the "Value
        /// i", "ValueSource i", "IdParameter i" and "IdAttribute i" names. Its length follows the
        /// NumberOfParameters property, and every access locks the list itself.
        /// </summary>
        private readonly List<LayoutParameterStorage> _layoutParameterStorages;
        /// <summary>
        /// Found/Lost notifications for devices that pass the target filter. RunInternal fires at
        /// most one of them per run.
        /// </summary>
        private readonly ConcurrentQueue<Tuple<RdmIdentifier, RdmLostFoundEventType>> _lostFoundEventQueue =
            new ConcurrentQueue<Tuple<RdmIdentifier, RdmLostFoundEventType>>();

        /// <summary>
        /// Copy of the block updater's identifiers, meaning the members of the selected layout
        /// group. It is accessed only under its own lock and is emptied when the updater is
        /// destroyed.
        /// </summary>
        private readonly HashSet<RdmIdentifier> _observedRdmIdentifiers = new HashSet<RdmIdentifier>();
        /// <summary>
        /// Devices reported Found and not Lost since the last reset. It suppresses repeated Found
        /// events, and in Any mode it is the device list used to refresh a slot. It is cleared when
        /// the single device or the layout group changes, so the next Found is reported again.
        /// </summary>
        private readonly HashSet<RdmIdentifier> _observedRdmOnlineDeviceIdentifiers = new HashSet<RdmIdentifier>();

        private readonly RuntimeEventOutPort _lostEventOutPort;
        private readonly RuntimeEventOutPort _foundEventOutPort;

        /// <summary>
        /// Remains null until both the layout and the layout group properties resolve to an
        /// existing group and the manager returns an updater.
        /// </summary>
        private RdmObserverBlockUpdater _blockUpdater;

        public RdmObserverRuntimeBlock(
            RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized,
            Workflow.Model.IBlockType type,
            Guid blockId,
            object designTimeBlockIdentifier,
            Workflow.Model.WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance,
            RdmObserverBlockUpdaterManager blockUpdaterManager,
            LayoutModel layoutModel,
            SympholightRdmManager rdmManager,
            string targetId = null)
            : base(
                owner,
                notifyInitialized,
                type,
                blockId,
                designTimeBlockIdentifier,
                scheduleMode,
                scheduleInstance,
                targetId)
        {
            _blockUpdaterManager = blockUpdaterManager;
            _layoutModel = layoutModel;
            _rdmManager = rdmManager;

            // These handlers stay attached until OnDestroy removes them. They only queue work and
            // schedule the block, so they do not depend on the ports looked up below.
            ModelManager.RunTimeModel.RdmAttributeChanged += HandleRdmAttributeChanged;
            _rdmManager.RdmDeviceLost += HandleRdmDeviceLost;
            _rdmManager.RdmDeviceDiscoveryEvent += HandleRdmDeviceFound;

            _foundEventOutPort = (RuntimeEventOutPort)GetPort(RdmObserverBlock.DeviceFound);
            _lostEventOutPort = (RuntimeEventOutPort)GetPort(RdmObserverBlock.DeviceLost);

            // Gives each configured parameter an empty aggregation record, so the slot indices are
            // valid before the first attribute event arrives.
            var numberOfParameters = (int)GetProperty(RdmObserverBlock.PropertyNumberOfParameters).Value;
            _layoutParameterStorages = new List<LayoutParameterStorage>(numberOfParameters);
            for (var i = 0; i < numberOfParameters; i++)
            {
                _layoutParameterStorages.Add(new LayoutParameterStorage());
            }
        }

        /// <summary>
        /// Gets the identifiers of observed Rdm devices.
        /// </summary>
        public ReadOnlyCollection<RdmIdentifier> ObservedRdmIdentifiers
        {
            get
            {
                // Returns a new read-only list copied under the lock, so callers can enumerate it
                // while the updater rewrites the set. Each access builds its own copy, and the
                // order follows the HashSet's enumeration.
                lock (_observedRdmIdentifiers)
                {
                    return _observedRdmIdentifiers.ToList().AsReadOnly();
                }
            }
        }

        internal RdmModelManager ModelManager => _rdmManager.ModelManager;

        /// <summary>
        /// Looks up the public field named fieldName on type, which for an enum value is its
        /// member, and returns the text of its first DescriptionAttribute. If the field or the
        /// attribute is missing it returns fieldName unchanged, and if either argument is null it
        /// returns an empty string. For example, an enum member marked [Description("Open")] yields
        /// "Open".
        /// </summary>
        public static string GetDescription(Type type, string fieldName)
        {
            if (type != null && fieldName != null)
            {
                var member = type.GetField(fieldName);

                var attributes = member?.GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];
                if (attributes != null && attributes.Length > 0)
                {
                    return attributes[0].Description;
                }
                return fieldName;
            }

            return string.Empty;
        }

        /// <summary>
        /// Undoes the constructor's three event subscriptions so the RDM manager stops calling into
        /// a destroyed block, then releases the layout group updater.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            ModelManager.RunTimeModel.RdmAttributeChanged -= HandleRdmAttributeChanged;
            _rdmManager.RdmDeviceLost -= HandleRdmDeviceLost;
            _rdmManager.RdmDeviceDiscoveryEvent -= HandleRdmDeviceFound;
            DestroyBlockUpdater();
        }

        /// <summary>
        /// Runs on the workflow schedule. It first writes every queued value to its "Value n" port,
        /// preceded by the Source port, and then fires at most one queued lost/found event. It asks
        /// to be rescheduled while more lost/found events remain.
        /// </summary>
        protected override bool RunInternal(
            object initiator,
            object initiatorDescriptor,
            RuntimePort remoteInitiator,
            out List<RuntimeBlock> waitingForBlocks,
            ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;
            var blockRan = true;

            // The count check only skips the try block when nothing is queued. Values queued
            // during the loop are still picked up by TryDequeue.
            if (_savedValues.Count > 0)
            {
                try
                {
                    while (_savedValues.TryDequeue(out var element))
                    {
                        // The port is found by the slot index stored in the record, so the index
                        // must still be below the current number of parameters for the port to
                        // exist.
                        var port = (RuntimeDataPort)GetPortById("Value " + element.Index);
                        // Source is written before the value so that a downstream reader of the
                        // value port sees the device that produced it.
                        SetSourcePort(element);

                        // A numeric value is scaled by its sensor prefix, checked against the
                        // limits (which may fire Underflow/Overflow), and written as a double.
                        // Anything else, or a value that fails conversion, falls through to the
                        // raw-value branch below.
                        if (CheckMinMaxValueAndRaiseConditionPorts(element.Index, element.Value, element.Min, element.Max, 
                            element.ValuePrefix, out var convertedValue))
                        {
                            port.SetValueFromOwner(this, convertedValue);
                        }
                        else
                        {
                            var value = element.Value;

                            // An enum value is written as its Description text, or its member name
                            // when there is none, rather than as the enum object.
                            if (value.GetType().IsEnum)
                            {
                                value = GetDescription(value.GetType(), value.ToString());
                            }

                            port.SetValueFromOwner(this, value);
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception stops draining the queue and marks the run as failed, which
                    // the finally block turns into discarding the remaining values.
                    blockRan = false;
                }
                finally
                {
                    // The loop removes each value as it is written, so values queued by another
                    // thread are kept; the queue is cleared only after a failure.
                    if (!blockRan)
                    {
                        _savedValues.Clear();
                    }
                }
            }

            // Only one lost/found event is handled per run, so each one fires its own event and
            // sets Source to its own device.
            if (_lostFoundEventQueue.TryDequeue(out var deviceEvent))
            {
                SetSourcePort(deviceEvent.Item1);

                switch (deviceEvent.Item2)
                {
                    case RdmLostFoundEventType.Lost:
                        _lostEventOutPort.FireEvent();
                        break;

                    case RdmLostFoundEventType.Found:
                        _foundEventOutPort.FireEvent();
                        break;
                }
            }

            // Asks the scheduler for another run while lost/found events remain. A run that
            // reschedules reports success even if value draining failed above.
            blockRequestedReschedule = !_lostFoundEventQueue.IsEmpty;
            if (blockRequestedReschedule)
            {
                blockRan = true;
            }

            return blockRan;
        }

        /// <summary>
        /// Dispatches on which property changed. Layout and layout group changes each read the
        /// other property, so the updater is rebuilt only when both exist. Slot-related changes
        /// reset or refresh only that one slot.
        /// </summary>
        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            ValueDescriptionPairRuntimeBlockProperty<GuidDescriptionPair> layoutProperty = null;
            ValueDescriptionPairRuntimeBlockProperty<GuidDescriptionPair> layoutGroupProperty = null;

            // Changing which attribute a slot watches immediately republishes that attribute's
            // current value for the targeted devices, instead of waiting for the next change
            // event.
            if (property.Identifier.Contains("IdAttribute "))
            {
                var id = RdmObserverBlock.GetIdFromIdentifier(property.Identifier);
                HandleAttributeIdPropertyChanged(id);
            }
            else if (property.Descriptor == RdmObserverBlock.PropertyIdentifierOfLayout)
            {
                layoutProperty = property as ValueDescriptionPairRuntimeBlockProperty<GuidDescriptionPair>;
                layoutGroupProperty = GetProperty(RdmObserverBlock.PropertyIdentifierOfLayoutGroup) as
                    ValueDescriptionPairRuntimeBlockProperty<GuidDescriptionPair>;
            }
            else if (property.Descriptor == RdmObserverBlock.PropertyIdentifierOfLayoutGroup)
            {
                layoutGroupProperty = property as ValueDescriptionPairRuntimeBlockProperty<GuidDescriptionPair>;
                layoutProperty = GetProperty(RdmObserverBlock.PropertyIdentifierOfLayout) as
                    ValueDescriptionPairRuntimeBlockProperty<GuidDescriptionPair>;
            }
            else if (property.Descriptor == RdmObserverBlock.PropertyNumberOfParameters)
            {
                // The count arrives as a long and is narrowed to int before the storage list is
                // resized.
                HandleNumberOfParametersPropertyChanged((int)((RuntimeBlockProperty<long>)property).Value);
            }
            else if (property.Descriptor.Identifier.Contains("ValueSource "))
            {
                var id = RdmObserverBlock.GetIdFromIdentifier(property.Descriptor.Identifier);
                // Choosing a different value source for a slot throws away that slot's running
                // sum, count, last, maximum and minimum.
                HandleSourceOfValueChanged(id);
            }
            else if (property.Descriptor == RdmObserverBlock.PropertyIdentifierOfSingleDevice)
            {
                // Forgetting the online set lets the next Found for the newly selected device
                // produce an event.
                lock (_observedRdmOnlineDeviceIdentifiers)
                {
                    _observedRdmOnlineDeviceIdentifiers.Clear();
                }
            }

            if (layoutProperty != null && layoutGroupProperty != null)
            {
                // The layout can be missing, in which case layoutGroup is null. The group is
                // matched by ID within the layout.
                var layout = _layoutModel.GetLayout(layoutProperty.Value.Id);
                var layoutGroup = layout?.Groups.FirstOrDefault(group => layoutGroupProperty.Value.Id.Equals(group.ID));

                if (_blockUpdater != null)
                {
                    // The groups are compared by reference. If the same group is still selected
                    // the updater is kept; if another group is selected, or none resolves, the
                    // updater is destroyed and the online set is reset.
                    var blockUpdaterChanged = _blockUpdater.CurrentGroup != layoutGroup;
                    if (blockUpdaterChanged)
                    {
                        DestroyBlockUpdater();
                        lock (_observedRdmOnlineDeviceIdentifiers)
                        {
                            _observedRdmOnlineDeviceIdentifiers.Clear();
                        }
                    }
                }

                // A new updater is created only when none exists and a group was found. If the
                // group does not resolve, the block stays without an updater and the layout group
                // target matches no devices.
                if (_blockUpdater == null && layoutGroup != null)
                {
                    CreateBlockUpdater(layoutGroup);
                }
            }
        }

        /// <summary>
        /// Reports a discovered element only if its ID converts to a fixture identifier. Elements
        /// without one, and blocks without a target property, produce nothing.
        /// </summary>
        private void HandleRdmDeviceFound(object sender, RdmDeviceDiscoveryEventArgs e)
        {
            var target = GetProperty(RdmObserverBlock.PropertyTargetOfBlock);

            if (target != null)
            {
                var deviceId = e.Element.Id.ToFixtureIdentifier();

                if (deviceId.HasValue)
                {
                    UpdateLostFoundEvent(deviceId.Value, target.Value, RdmLostFoundEventType.Found);
                }
            }
        }

        /// <summary>
        /// Lost events already carry an RdmIdentifier, so no conversion is needed before filtering
        /// by target.
        /// </summary>
        private void HandleRdmDeviceLost(object sender, RdmDeviceLostEventArgs e)
        {
            var target = GetProperty(RdmObserverBlock.PropertyTargetOfBlock);

            if (target != null)
            {
                UpdateLostFoundEvent(e.Identifier, target.Value, RdmLostFoundEventType.Lost);
            }
        }

        /// <summary>
        /// Occurs when the source of a parameter is changed.
        /// </summary>
        /// <param name="id">The Parameter id.</param>
        private void HandleSourceOfValueChanged(int id)
        {
            // Negative IDs and IDs at or past the current slot count are ignored. A valid slot
            // gets a fresh record, so aggregation restarts from the next value.
            if (id >= 0)
            {
                lock (_layoutParameterStorages)
                {
                    if (id < _layoutParameterStorages.Count)
                    {
                        _layoutParameterStorages[id] = new LayoutParameterStorage();
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when the number of parameters has changed.
        /// </summary>
        /// <param name="numberOfParameters">The new number of parameters.</param>
        private void HandleNumberOfParametersPropertyChanged(int numberOfParameters)
        {
            // A negative count is treated as zero. Shrinking removes records from the end and
            // growing appends fresh ones, so lower slots keep their aggregates: going from 5 to 3
            // removes indices 4 and 3, and going from 2 to 4 adds indices 2 and 3.
            if (numberOfParameters < 0)
            {
                numberOfParameters = 0;
            }

            lock (_layoutParameterStorages)
            {
                if (_layoutParameterStorages.Count > numberOfParameters)
                {
                    var numberOfItemsToBeRemoved = _layoutParameterStorages.Count - numberOfParameters;
                    var startIndex = _layoutParameterStorages.Count - numberOfItemsToBeRemoved;
                    var endIndex = _layoutParameterStorages.Count - 1;

                    for (var i = endIndex; i >= startIndex; i--)
                    {
                        _layoutParameterStorages.RemoveAt(i);
                    }

                    return;
                }

                if (_layoutParameterStorages.Count < numberOfParameters)
                {
                    var numberOfItemsToBeAdd = numberOfParameters - _layoutParameterStorages.Count;
                    var startIndex = _layoutParameterStorages.Count;
                    var endIndex = _layoutParameterStorages.Count + numberOfItemsToBeAdd;

                    for (var i = startIndex; i < endIndex; i++)
                    {
                        _layoutParameterStorages.Add(new LayoutParameterStorage());
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when a parameter id port changes.
        /// </summary>
        /// <param name="id">The parameter id</param>
        private void HandleAttributeIdPropertyChanged(int id)
        {
            // Picks the devices to refresh for the slot by target. SingleDevice reads the
            // configured device, LayoutGroup uses a snapshot of the group members, and Any uses a
            // copy of the online set taken under the lock so it can be enumerated outside it.
            var target = GetProperty(RdmObserverBlock.PropertyTargetOfBlock).Value;
            switch (target)
            {
                case RdmObserverBlockTarget.SingleDevice:
                    UpdateAttributeForSingleDeviceOnPropertyChange(id);
                    break;

                case RdmObserverBlockTarget.LayoutGroup:
                    UpdateAttributeOnPropertyChange(id, ObservedRdmIdentifiers);
                    break;

                case RdmObserverBlockTarget.Any:
                    HashSet<RdmIdentifier> connectedAndObservedDevices;
                    lock (_observedRdmOnlineDeviceIdentifiers)
                    {
                        connectedAndObservedDevices = new HashSet<RdmIdentifier>(_observedRdmOnlineDeviceIdentifiers);
                    }

                    UpdateAttributeOnPropertyChange(id, connectedAndObservedDevices);
                    break;
            }
        }

        /// <summary>
        /// Occurs when the value of an Rdm-Attribute has changed.
        /// </summary>
        /// <param name="sender">the sender.</param>
        /// <param name="args">The arguments of the event.</param>
        private void HandleRdmAttributeChanged(object sender, RdmModelAttributeChangedEventArgs args)
        {
            // Only Added and Changed events are handled. Other event types publish nothing, so
            // ports keep their last value.
            if (args.EventType == RdmModelEventType.Added || args.EventType == RdmModelEventType.Changed)
            {
                var target = GetProperty(RdmObserverBlock.PropertyTargetOfBlock);

                if (target != null)
                {
                    UpdateAttribute(args, target.Value);
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole mirror from the updater's collection on every change rather than
        /// applying the change set. It reads _blockUpdater, which is why DestroyBlockUpdater
        /// detaches this handler first.
        /// </summary>
        private void HandleObservedRdmIdentifiersChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            lock (_observedRdmIdentifiers)
            {
                _observedRdmIdentifiers.Clear();
                _observedRdmIdentifiers.UnionWith(_blockUpdater.Identifiers);
            }
        }

        /// <summary>
        /// Writes the device text only when it differs from the port's current value, so repeated
        /// events from the same device do not rewrite Source.
        /// </summary>
        private void SetSourcePort(RdmIdentifier deviceId)
        {
            var port = (RuntimeDataPort<string>)GetPortById("Source");
            var value = deviceId.ToString();

            if (port.CurrentValue != value)
            {
                port.SetValueFromOwner(this, value);
            }
        }

        /// <summary>
        /// Normally sets Source to the device that produced the value. When the target is
        /// LayoutGroup and the slot's source is Average, the value stands for several devices, so
        /// Source becomes "&lt;layout name&gt; &lt;group name&gt;: " followed by the observed
        /// identifiers separated by ", ", for example "Stage Left: A, B". Nothing is written when
        /// the target property is missing.
        /// </summary>
        private void SetSourcePort(RdmValueStorage savedValue)
        {
            var port = (RuntimeDataPort<string>)GetPortById("Source");
            var target = GetProperty(RdmObserverBlock.PropertyTargetOfBlock) as
                EnumRuntimeBlockProperty<RdmObserverBlockTarget>;
            if (target != null)
            {
                var value = savedValue.SourceDevice.ToString();
                if (target.Value == RdmObserverBlockTarget.LayoutGroup)
                {
                    var sourceProperty = GetProperty("ValueSource " + savedValue.Index) as
                        EnumRuntimeBlockProperty<RdmObserverValueSource>;
                    if (sourceProperty != null)
                    {
                        var layoutProperty = GetProperty(RdmObserverBlock.PropertyIdentifierOfLayout)
                            as ValueDescriptionPairRuntimeBlockProperty<GuidDescriptionPair>;
                        var layoutGroupProperty = GetProperty(RdmObserverBlock.PropertyIdentifierOfLayoutGroup) 
                            as ValueDescriptionPairRuntimeBlockProperty<GuidDescriptionPair>;
                        if (layoutProperty != null && layoutGroupProperty != null 
                            && sourceProperty.Value == RdmObserverValueSource.Average)
                        {
                            var resultString = layoutProperty.Value.Name + " " + layoutGroupProperty.Value.Name + ": ";
                            for (var i = 0; i < this.ObservedRdmIdentifiers.Count; i++)
                            {
                                var id = this.ObservedRdmIdentifiers[i];
                                resultString += (id.ToString() + (i != this.ObservedRdmIdentifiers.Count - 1 ?
                                ", " : string.Empty));
                            }

                            value = resultString;
                        }
                    }
                }

                if (port.CurrentValue != value)
                {
                    port.SetValueFromOwner(this, value);
                }
            }
        }

        /// <summary>
        /// Decides which lost-found event should be raised.
        /// </summary>
        /// <param name="deviceId">The device identifier to be checked.</param>
        /// <param name="target">The block property that specifies how Rdm-Devices are targeted.</param>
        private void UpdateLostFoundEvent(RdmIdentifier deviceId, RdmObserverBlockTarget target, RdmLostFoundEventType eventType)
        {
            // Routes a found or lost device to the filter for the configured target. Targets not
            // listed here queue nothing.
            switch (target)
            {
                case RdmObserverBlockTarget.Any:
                    UpdateLostFoundEventForAnyDevice(deviceId, eventType);
                    break;

                case RdmObserverBlockTarget.SingleDevice:
                    UpdateLostFoundEventForSingleDevice(deviceId, eventType);
                    break;

                case RdmObserverBlockTarget.LayoutGroup:
                    UpdateLostFoundEventForLayoutGroup(deviceId, eventType);
                    break;
            }
        }

        /// <summary>
        /// Ignores devices outside the observed layout group. A Found is queued only when the
        /// device is not already online, while a Lost is always queued and takes the device off the
        /// online set: Found, Found, Lost yields the events Found and Lost.
        /// </summary>
        private void UpdateLostFoundEventForLayoutGroup(RdmIdentifier deviceId, RdmLostFoundEventType eventType)
        {
            if (ObservedRdmIdentifiers.Contains(deviceId))
            {
                var needsEnqueue = true;

                lock (_observedRdmOnlineDeviceIdentifiers)
                {
                    switch (eventType)
                    {
                        case RdmLostFoundEventType.Found:
                            // The membership test must run before Add, because Add would otherwise
                            // make every Found look like a duplicate.
                            needsEnqueue = !_observedRdmOnlineDeviceIdentifiers.Contains(deviceId);
                            _observedRdmOnlineDeviceIdentifiers.Add(deviceId);
                            break;

                        case RdmLostFoundEventType.Lost:
                            _observedRdmOnlineDeviceIdentifiers.Remove(deviceId);
                            break;
                    }
                }

                // Queuing and scheduling happen outside the lock, so the scheduler is never called
                // while the online set is held.
                if (needsEnqueue)
                {
                    _lostFoundEventQueue.Enqueue(new Tuple<RdmIdentifier, RdmLostFoundEventType>(deviceId, eventType));
                    Owner.ScheduleBlock(this);
                }
            }
        }

        /// <summary>
        /// Matches the device when the single device property text contains the device's identifier
        /// text. The rest follows the same Found de-duplication as the layout group case.
        /// </summary>
        private void UpdateLostFoundEventForSingleDevice(RdmIdentifier deviceId, RdmLostFoundEventType eventType)
        {
            var device = GetProperty(RdmObserverBlock.PropertyIdentifierOfSingleDevice);

            if (device != null && device.Value.Contains(deviceId.ToString()))
            {
                var needsEnqueue = true;

                lock (_observedRdmOnlineDeviceIdentifiers)
                {
                    switch (eventType)
                    {
                        case RdmLostFoundEventType.Found:
                            needsEnqueue = !_observedRdmOnlineDeviceIdentifiers.Contains(deviceId);
                            _observedRdmOnlineDeviceIdentifiers.Add(deviceId);
                            break;

                        case RdmLostFoundEventType.Lost:
                            _observedRdmOnlineDeviceIdentifiers.Remove(deviceId);
                            break;
                    }
                }

                if (needsEnqueue)
                {
                    _lostFoundEventQueue.Enqueue(new Tuple<RdmIdentifier, RdmLostFoundEventType>(deviceId, eventType));
                    Owner.ScheduleBlock(this);
                }
            }
        }

        /// <summary>
        /// Every device passes in Any mode, so the online set here tracks all devices seen Found
        /// and not yet Lost.
        /// </summary>
        private void UpdateLostFoundEventForAnyDevice(RdmIdentifier deviceId, RdmLostFoundEventType eventType)
        {
            var needsEnqueue = true;

            lock (_observedRdmOnlineDeviceIdentifiers)
            {
                switch (eventType)
                {
                    case RdmLostFoundEventType.Found:
                        needsEnqueue = !_observedRdmOnlineDeviceIdentifiers.Contains(deviceId);
                        _observedRdmOnlineDeviceIdentifiers.Add(deviceId);
                        break;

                    case RdmLostFoundEventType.Lost:
                        _observedRdmOnlineDeviceIdentifiers.Remove(deviceId);
                        break;
                }
            }

            if (needsEnqueue)
            {
                _lostFoundEventQueue.Enqueue(new Tuple<RdmIdentifier, RdmLostFoundEventType>(deviceId, eventType));
                Owner.ScheduleBlock(this);
            }
        }

        /// <summary>
        /// Updates the attribute.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <param name="target">The property that specifies the target of the workflow block.</param>
        private void UpdateAttribute(RdmModelAttributeChangedEventArgs args, RdmObserverBlockTarget target)
        {
            // Without a parameter count property nothing is processed. Any and LayoutGroup share
            // one path, and Any sets ignorePatching so the group membership check is skipped.
            var property = GetProperty(RdmObserverBlock.PropertyNumberOfParameters)
                as Int64RuntimeBlockProperty;

            if (property != null)
            {
                var numberOfParameters = (int)property.Value;

                switch (target)
                {
                    case RdmObserverBlockTarget.Any:
                        UpdateAttributeForLayoutGroupOnModelChange(args, numberOfParameters, true);
                        break;

                    case RdmObserverBlockTarget.LayoutGroup:
                        UpdateAttributeForLayoutGroupOnModelChange(args, numberOfParameters, false);
                        break;

                    case RdmObserverBlockTarget.SingleDevice:
                        UpdateAttributeForSingleDeviceOnModelChange(args, numberOfParameters);
                        break;
                }
            }
        }

        /// <summary>
        /// Updates the observed Attribute when the returned Attribute-Value is changed.
        /// </summary>
        /// <param name="args">The arguments of the event.</param>
        /// <param name="numberOfParameters">The number of configured parameters.</param>
        private void UpdateAttributeForLayoutGroupOnModelChange(RdmModelAttributeChangedEventArgs args, int numberOfParameters, bool ignorePatching)
        {
            // For each slot whose parameter name equals the parent element's identifier and whose
            // attribute text contains the element's identifier, it queues either the raw value or
            // an aggregated number. ScheduleBlock is called once after all slots have been
            // checked. Events whose element ID has no fixture identifier, or whose device is
            // outside the observed group when membership counts, are dropped.
            var fixtureId = args.ModelElementId.ToFixtureIdentifier();

            if (!fixtureId.HasValue)
            {
                return;
            }

            if (!ignorePatching && !ObservedRdmIdentifiers.Contains(fixtureId.Value))
            {
                return;
            }

            var changedValue = args.ModelElement.GetCurrentValue();
            var publishedNewValue = false;

            lock (_layoutParameterStorages)
            {
                for (var i = 0; i < numberOfParameters; i++)
                {
                    var idParameterProperty = GetProperty(string.Format("{0}{1}", "IdParameter ", i)) as StringRuntimeBlockProperty;
                    if (idParameterProperty == null)
                    {
                        // A slot without its IdParameter or IdAttribute property ends the scan, so
                        // later slots are not checked for this event.
                        return;
                    }

                    var propertyAttribute = GetProperty(string.Format("{0}{1}", "IdAttribute ", i)) as StringRuntimeBlockProperty;
                    if (propertyAttribute == null)
                    {
                        return;
                    }

                    if (RdmParameterIdWrapper.TryParse(idParameterProperty.Value, out var wrapper))
                    {
                        // The name is built from the RdmParameterId enum name, with " <Index>"
                        // appended when Index is zero or more. An Index of 2 gives "<Name> 2", and
                        // an Index of -1 gives just the name.
                        var count = wrapper.Index >= 0 ? $" {wrapper.Index}" : string.Empty;
                        var identifier = $"{Enum.GetName(typeof(RdmParameterId), wrapper.RdmParameterId)}{count}";

                        // The built parameter name must match exactly; the attribute name is a
                        // plain substring match, so a shorter attribute identifier can also match
                        // a longer one that contains it.
                        if (string.Equals(identifier, args.Parent.Identifier, StringComparison.Ordinal) && propertyAttribute.Value.Contains(args.ModelElement.Identifier))
                        {
                            // Only numeric, non-enum values are aggregated. Strings, booleans and
                            // enums skip the source switch and are published as they are.
                            if (changedValue is IComparable && IsNumericType(changedValue))
                            {
                                try
                                {
                                    var valueAsDouble = Convert.ToDouble(changedValue);
                                    var sourceProperty = GetProperty(string.Format("{0}{1}", "ValueSource ", i))
                                        as EnumRuntimeBlockProperty<RdmObserverValueSource>;

                                    if (sourceProperty != null)
                                    {
                                        switch (sourceProperty.Value)
                                        {
                                            case RdmObserverValueSource.Average:
                                                // The average is cumulative over every matching
                                                // event from every device since the slot was last
                                                // reset. Before the first value the previous average
                                                // is taken as -1. For example, values 10 then 20
                                                // give averages 10 (count 1) and then 15 (sum 30
                                                // over count 2), and both are published because each
                                                // differs from the previous average by more than the
                                                // tolerance.
                                                double lastValue = _layoutParameterStorages[i].CountOfValues > 0 ? _layoutParameterStorages[i].SumOfValues
                                                    / _layoutParameterStorages[i].CountOfValues : -1;

                                                _layoutParameterStorages[i].CountOfValues += 1;
                                                _layoutParameterStorages[i].SumOfValues += valueAsDouble;
                                                var newAverageValue = _layoutParameterStorages[i].CountOfValues > 0 ?
                                                    _layoutParameterStorages[i].SumOfValues
                                                    / _layoutParameterStorages[i].CountOfValues : -1;

                                                // A first value equal to the -1 starting mark is
                                                // counted but not published, because the average
                                                // does not move.
                                                if (Math.Abs(newAverageValue - lastValue) > ChangeTolerance)
                                                {
                                                    PublishValue(args.ModelElement, i, fixtureId, newAverageValue);
                                                    publishedNewValue = true;
                                                }
                                                break;

                                            case RdmObserverValueSource.Change:
                                                // Difference to the previous value is a tolerance to cut off noise.
                                                if (Math.Abs(valueAsDouble - _layoutParameterStorages[i].LastValue) > ChangeTolerance)
                                                {
                                                    // The stored last value is updated only when a
                                                    // change is published, so slow drifts smaller than
                                                    // the tolerance per step are compared against the
                                                    // last published value.
                                                    _layoutParameterStorages[i].LastValue = valueAsDouble;
                                                    PublishValue(args.ModelElement, i, fixtureId, _layoutParameterStorages[i].LastValue);
                                                    publishedNewValue = true;
                                                }
                                                break;

                                            case RdmObserverValueSource.Maximum:
                                                // The stored maximum only grows. A value at or below
                                                // it, or above it by no more than the tolerance,
                                                // publishes nothing and leaves LastMax unchanged.
                                                var newMax = Math.Max(valueAsDouble, _layoutParameterStorages[i].LastMax);

                                                // Difference to the previous max value is a tolerance to cut off noise.
                                                if (Math.Abs(newMax - _layoutParameterStorages[i].LastMax) > ChangeTolerance)
                                                {
                                                    _layoutParameterStorages[i].LastMax = newMax;
                                                    PublishValue(args.ModelElement, i, fixtureId, _layoutParameterStorages[i].LastMax);
                                                    publishedNewValue = true;
                                                }
                                                break;

                                            case RdmObserverValueSource.Minimum:
                                                {
                                                    // The stored minimum only shrinks. A value at or
                                                    // above it, or below it by no more than the
                                                    // tolerance, publishes nothing.
                                                    var newMin = Math.Min(valueAsDouble, _layoutParameterStorages[i].LastMin);

                                                    // Difference to the previous min value is a tolerance to cut off noise.
                                                    if (Math.Abs(newMin - _layoutParameterStorages[i].LastMin) > ChangeTolerance)
                                                    {
                                                        _layoutParameterStorages[i].LastMin = Math.Min(valueAsDouble, _layoutParameterStorages[i].LastMin);
                                                        PublishValue(args.ModelElement, i, fixtureId, _layoutParameterStorages[i].LastMin);
                                                        publishedNewValue = true;
                                                    }
                                                    break;
                                                }
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                    // Nothing to do
                                }
                            }
                            else
                            {
                                // A non-numeric value is queued on every matching event without
                                // any tolerance check.
                                PublishValue(args.ModelElement, i, fixtureId, changedValue);
                                publishedNewValue = true;
                            }
                        }
                    }
                }
            }

            if (publishedNewValue)
            {
                // A single schedule request covers all slots queued for this event.
                Owner.ScheduleBlock(this);
            }
        }

        /// <summary>
        /// Updates the observed Attribute when the returned Attribute-Value is changed.
        /// </summary>
        /// <param name="args">The arguments of the event.</param>
        /// <param name="numberOfParameters">The number of configured parameters.</param>
        private void UpdateAttributeForSingleDeviceOnModelChange(RdmModelAttributeChangedEventArgs args, int numberOfParameters)
        {
            // Checks that the element's device text is contained in the single device property,
            // then queues the attribute's current value for each slot whose parameter and
            // attribute texts contain the element's names. No aggregation applies in this mode.
            var fixtureId = args.ModelElementId.ToFixtureIdentifier();

            if (fixtureId != null)
            {
                var property = GetProperty(RdmObserverBlock.PropertyIdentifierOfSingleDevice);
                if (property != null && property.Value.Contains(fixtureId.ToString()))
                {
                    var publishedNewValue = false;
                    for (var i = 0; i < numberOfParameters; i++)
                    {
                        var idParameterProperty = GetProperty("IdParameter " + i)?.Value
                            as string;

                        if (idParameterProperty != null)
                        {
                            var elementIdentifier = args.ModelElement.Parent.Identifier;
                            // A custom parameter identifier loses its "<prefix> " part, and a
                            // remaining four-character text swaps its two halves before matching,
                            // so "ABCD" becomes "CDAB".
                            if (elementIdentifier.Contains(RdmStaticDefs.CustomParameterValuePrefix))
                            {
                                elementIdentifier = elementIdentifier.Replace(
                                    $"{RdmStaticDefs.CustomParameterValuePrefix} ", "");
                                if (elementIdentifier.Length == 4)
                                {
                                    elementIdentifier = $"{elementIdentifier[2]}{elementIdentifier[3]}" +
                                        $"{elementIdentifier[0]}{elementIdentifier[1]}";
                                }
                            }
                            if (idParameterProperty.Contains(elementIdentifier))
                            {
                                var propertyAttribute = GetProperty("IdAttribute " + i)
                                    ?.Value as string;

                                if (propertyAttribute != null 
                                    && propertyAttribute.Contains(args.ModelElement.Identifier))
                                {
                                    // No value is passed, so PublishValue reads the attribute's
                                    // current value when it queues the record.
                                    this.PublishValue(args.ModelElement, i, fixtureId);
                                    publishedNewValue = true;
                                }
                            }
                        }

                        if (publishedNewValue)
                        {
                            Owner.ScheduleBlock(this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates the parameter when id of the source parameter is changed.
        /// </summary>
        /// <param name="id">Id of the parameter.</param>
        private void UpdateAttributeForSingleDeviceOnPropertyChange(int id)
        {
            // Republishes one slot for the configured single device by looking up, on each
            // connected topology element for that identifier, the parameter by its built name and
            // the attribute by the slot's attribute text. An unparseable device property, or an
            // unparseable parameter ID, publishes nothing.
            var deviceIdentifierProperty = GetProperty(RdmObserverBlock.PropertyIdentifierOfSingleDevice);

            if (deviceIdentifierProperty == null
                || !RdmDeviceIdWrapper.TryParse(deviceIdentifierProperty.Value, out var devicePropertyWrapper))
            {
                return;
            }

            var rdmObjects = ModelManager.RunTimeModel.FindTopologyElements(devicePropertyWrapper.RdmIdentifier);
            foreach (var rdmObject in rdmObjects)
            {
                if (rdmObject.IsConnected)
                {
                    var publishedNewValue = false;

                    var idParameterProperty = GetProperty("IdParameter " + id)?.Value
                        as string;

                    if (idParameterProperty != null)
                    {
                        if (!RdmParameterIdWrapper.TryParse(idParameterProperty, out var parameterPropertyWrapper))
                        {
                            return;
                        }

                        var count = parameterPropertyWrapper.Index >= 0 ?
                            $" {parameterPropertyWrapper.Index}"
                            : string.Empty;
                        var parameterIdentifier = $"{Enum.GetName(typeof(RdmParameterId), parameterPropertyWrapper.RdmParameterId)}{count}";

                        // A connected element that lacks this parameter, or whose parameter lacks
                        // the attribute, is skipped without publishing.
                        var parameter = rdmObject.GetElement(parameterIdentifier);
                        if (parameter != null)
                        {
                            var propertyAttribute = GetProperty("IdAttribute " + id)?.Value
                                as string;

                            if (propertyAttribute != null)
                            {
                                var attribute = parameter.GetAttribute(propertyAttribute);
                                if (attribute != null)
                                {
                                    // The record is attributed to the configured identifier and
                                    // carries the attribute's current raw value, bypassing
                                    // Average, Change, Maximum and Minimum, although RunInternal
                                    // still applies the limits.
                                    PublishValue(attribute, id, devicePropertyWrapper.RdmIdentifier);
                                    publishedNewValue = true;
                                }
                            }
                        }
                    }

                    if (publishedNewValue)
                    {
                        Owner.ScheduleBlock(this);
                    }
                }
            }
        }

        /// <summary>
        /// Updates parameter when id of a parameter or the targeted devices are changed.
        /// </summary>
        /// <param name="id">Id of the parameter.</param>
        /// <param name="deviceIdentifiers">The identifier of the Rdm-Device.</param>
        private void UpdateAttributeOnPropertyChange(int id, IEnumerable<RdmIdentifier> deviceIdentifiers)
        {
            // Same lookup as the single device refresh, but over a list of devices, with each
            // record attributed to the element's own fixture identifier. When that identifier has
            // no value, PublishValue queues nothing. An unparseable parameter ID stops the whole
            // refresh.
            foreach (var deviceIdentifier in deviceIdentifiers)
            {
                var rdmObjects = ModelManager.RunTimeModel.FindTopologyElements(deviceIdentifier);
                foreach (var rdmObject in rdmObjects)
                {
                    if (rdmObject.IsConnected)
                    {
                        var publishedNewValue = false;

                        var idParameterProperty = GetProperty("IdParameter " + id)?.Value as string;
                        if (idParameterProperty != null)
                        {
                            if (!RdmParameterIdWrapper.TryParse(idParameterProperty, out var wrapper))
                            {
                                return;
                            }

                            var count = wrapper.Index >= 0 ? $" {wrapper.Index}" : string.Empty;
                            var parameterIdentifier = $"{Enum.GetName(typeof(RdmParameterId), wrapper.RdmParameterId)}{count}";

                            var parameter = rdmObject.GetElement(parameterIdentifier);
                            if (parameter != null)
                            {
                                var propertyAttribute = GetProperty("IdAttribute " + id)?.Value as string;

                                if (propertyAttribute != null)
                                {
                                    var attribute = parameter.GetAttribute(propertyAttribute);

                                    if (attribute != null)
                                    {
                                        PublishValue(attribute, id, rdmObject.Id.ToFixtureIdentifier());
                                        publishedNewValue = true;
                                    }
                                }
                            }
                        }

                        if (publishedNewValue)
                        {
                            Owner.ScheduleBlock(this);
                        }
                    }
                }
            }
        }

        private void PublishValue(RdmAttributeBase attribute, int index, RdmIdentifier? rdmIdentifier,
            object value = null)
        {
            // A sensor value is scaled later by its prefix. The prefix is found through the
            // sensor's SensorId byte, which names a sibling "<SensorDefinitionPrefix> <id>"
            // element, so sensor ID 3 looks up "<SensorDefinitionPrefix> 3". If any step is
            // missing, the prefix stays None.
            var valuePrefix = RdmSensorPrefix.None;
            // Only sensor values take a prefix, read from the SensorDefinition whose number
            // matches the sensor's SensorId; other values keep no prefix (None).
            if (attribute.Parent.Identifier.Contains(RdmStaticDefs.SensorValuePrefix))
            {
                if (attribute.Parent.GetAttribute(RdmStaticDefs.SensorId) 
                    is RdmAttribute<byte> sensorId)
                {
                    var sensorDefinition = attribute.Parent.Parent.GetElement($"{RdmStaticDefs.SensorDefinitionPrefix} {sensorId.Value}");
                    if (sensorDefinition?.GetAttribute(RdmStaticDefs.Prefix) is RdmAttribute<RdmSensorPrefix> sensorPrefix)
                    {
                        valuePrefix = sensorPrefix.Value;
                    }
                }
            }

            // The limits are captured when the record is queued, so later edits to MinCondition or
            // MaxCondition do not affect values already queued. A missing property gives a null
            // limit.
            var minProperty = (NullableDoubleRuntimeBlockProperty)GetProperty("MinCondition " + index);
            var maxProperty = (NullableDoubleRuntimeBlockProperty)GetProperty("MaxCondition " + index);

            // Without a device identifier nothing is queued. Callers schedule the block themselves
            // after a successful publish.
            if (rdmIdentifier != null)
            {
                _savedValues.Enqueue(value == null
                    ? new RdmValueStorage(index, rdmIdentifier.Value, attribute.GetCurrentValue(), valuePrefix,
                        minProperty?.Value, maxProperty?.Value)
                    : new RdmValueStorage(index, rdmIdentifier.Value, value, valuePrefix,
                        minProperty?.Value, maxProperty?.Value));
            }
        }

        /// <summary>
        /// Converts the value to double, multiplies it by the prefix's scale factor, and fires
        /// "Underflow n" when below min or "Overflow n" when above max. A value equal to a limit
        /// fires neither. With min 10, max 20 and a scaled 25, only Overflow fires. It returns true
        /// with the scaled number whenever conversion works, even without limits, and returns false
        /// for non-numeric values or when conversion throws.
        /// </summary>
        private bool CheckMinMaxValueAndRaiseConditionPorts(int index, object value, double? min, double? max,
            RdmSensorPrefix valuePrefix, out double convertedValue)
        {
            convertedValue = double.NaN;

            if (value is IComparable && IsNumericType(value))
            {
                try
                {
                    convertedValue = Convert.ToDouble(value);
                    convertedValue = convertedValue * valuePrefix.ToScaleFactor();

                    // If min is greater than max, a value between them fires both ports, since
                    // each limit is tested separately.
                    if (min != null || max != null)
                    {
                        if (min != null && min.Value.CompareTo(convertedValue) > 0)
                        {
                            var portNameUnderflow = "Underflow " + index;
                            var portUnderflow = (RuntimeEventOutPort)GetPortById(portNameUnderflow);
                            portUnderflow.FireEvent();
                        }

                        if (max != null && max.Value.CompareTo(convertedValue) < 0)
                        {
                            var portNameOverflow = "Overflow " + index;
                            var portOverflow = (RuntimeEventOutPort)GetPortById(portNameOverflow);
                            portOverflow.FireEvent();
                        }
                    }

                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return false;
        }

        private void CreateBlockUpdater(LayoutGroup layoutGroup)
        {
            // The manager may return no updater, in which case the block keeps observing no layout
            // group members.
            _blockUpdaterManager.Register(layoutGroup, out _blockUpdater);

            if (_blockUpdater != null)
            {
                ((INotifyCollectionChanged)_blockUpdater.Identifiers).CollectionChanged += HandleObservedRdmIdentifiersChanged;
                _blockUpdater.Prepare();
            }
        }

        /// <summary>
        /// Detaches the collection handler before returning the updater to the manager, because the
        /// handler reads _blockUpdater. It then empties the mirror, so group filtering matches no
        /// device until a new updater is created.
        /// </summary>
        private void DestroyBlockUpdater()
        {
            if (_blockUpdater != null)
            {
                ((INotifyCollectionChanged)_blockUpdater.Identifiers).CollectionChanged -= HandleObservedRdmIdentifiersChanged;
                _blockUpdaterManager.Unregister(ref _blockUpdater);

                lock (_observedRdmIdentifiers)
                {
                    _observedRdmIdentifiers.Clear();
                }
            }
        }

        /// <summary>
        /// Determines whether [is numeric type] [the specified value].
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        ///   <c>true</c> if [is numeric type] [the specified value]; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsNumericType(object value)
        {
            // Enums are rejected first because Type.GetTypeCode reports an enum as its underlying
            // integer code. Among the remaining types, only the eleven integer, floating and
            // decimal codes count, so bool, char, string and DateTime are not numeric.
            if (value.GetType().IsEnum)
            {
                return false;
            }

            var type = System.Type.GetTypeCode(value.GetType());
            switch (type)
            {
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Which DeviceLost or DeviceFound port RunInternal fires for a queued device.
        /// </summary>
        private enum RdmLostFoundEventType
        {
            Lost,
            Found
        }

        /// <summary>
        /// Read-only record of one value waiting for RunInternal. It carries the slot index, the
        /// device that produced the value, the raw value, the sensor prefix used for scaling, and
        /// the limits read at queue time.
        /// </summary>
        private sealed class RdmValueStorage
        {
            public RdmValueStorage(int index, RdmIdentifier source, object value, 
                RdmSensorPrefix valuePrefix = RdmSensorPrefix.None, double? min = null, double? max = null)
            {
                Index = index;
                SourceDevice = source;
                Value = value;
                ValuePrefix = valuePrefix;
                Min = min;
                Max = max;
            }

            public int Index { get; }

            public RdmIdentifier SourceDevice { get; }

            public object Value { get; }

            public RdmSensorPrefix ValuePrefix { get; }

            public double? Min { get; }

            public double? Max { get; }
        }
    }
}
