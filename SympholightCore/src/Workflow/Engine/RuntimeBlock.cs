using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Common;
using log4net;
using PortAttributes = System.Collections.ObjectModel.ReadOnlyCollection<SympholightCore.Workflow.Model.IPortAttribute>;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Torverex.Contracts.Workflow;

namespace SympholightCore.Workflow.Engine
{
    // @cond Doxygen_Suppress
    /// <summary>
    /// Base Class for all runtime blocks.
    /// </summary>
    /// <remarks>
    /// Internal implementation class!! Is subject to change. Do not use it in other applications/plugins!
    /// </remarks>
    public abstract class RuntimeBlock : IRuntimeBlockInternal, IRuntimeBlock
    {
        /// <summary>
        /// Structure for saving the incoming evnets
        /// </summary>
        protected struct IncomingEvents
        {
            public object Initiator;
            public object InitiatorDescriptor;
            public RuntimePort RemoteInitiator;
        }

        #region Private properties

        // Design time id
        private readonly object _designTimeBlockIdentifier;

        // Runtime ports
        private readonly List<RuntimePort> _ports;

        // Runtime properties
        private readonly List<RuntimeBlockProperty> _properties;

        // Queue to save the incoming events for the execution of this block.
        private readonly Queue<IncomingEvents> _incomingEventsList;

        #endregion Private properties

        #region Internal properties

        /// <summary>
        /// Flag to check whether the block is rescheduling itself.
        /// </summary>
        /// <remarks>Guard for cyclic dependencies.</remarks>
        protected bool _isRescheduling;

        private string _targetId;

        // Flag to check for valid target
        private bool _isTargetValid;

        // Flag to check whether the block is blocked for further scheduling on its own.
        private bool _blockScheduled;

        // Signals that the block is deleted. Prevernts its own destruction from multiple callers
        private bool _isDestroyed;

        private bool _enabled;
        private bool _executionFailed;
        private string _blockInformation;
        #endregion Internal properties

        /// <summary>
        /// Name of the log book interface of the block class.
        /// </summary>
        protected static readonly ILog _logbook = LogManager.GetLogger("Log", "Workflow Designer");

        /// <summary>
        /// Logbook at the notifier
        /// </summary>
        protected readonly ILog _notifier = LogManager.GetLogger("Notify", "Workflow Designer");

        // Holds the runtime ports that have runtime errors

        private readonly HashSet<RuntimePort> _portsWithRuntimeErrors = new HashSet<RuntimePort>();

        // Holds object dening locking scope
        private readonly object _blockUpdateLock = new object();

        // Holds the object used as security token
        /// <summary>
        /// Stores the object used as security token
        /// </summary>
        protected readonly object _securityToken = new object();

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimeBlock"/> class.
        /// </summary>
        /// <param name="owner">The model this block belongs to.</param>
        /// <param name="notifyInitialized">The notifier to set initialized false.</param>
        /// <param name="type">The type of this block.</param>
        /// <param name="blockId">The id of this object.</param>
        /// <param name="designTimeBlockIdentifier">The design time identifier.</param>
        /// <param name="scheduleMode">The schedule mode.</param>
        /// <param name="scheduleInstance">The schedule instance id.</param>
        /// <param name="targetId">The target id.</param>
        protected RuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, IBlockType type, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, string targetId = null)
        {
            if (owner == null)
            {
                throw new ArgumentNullException(nameof(owner));
            }

            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // Without a notifier, SetInitialized is never called from here, so the block does not
            // subscribe to periodic events until something else initializes it.
            if (notifyInitialized != null)
            {
                notifyInitialized.SetNotificationCallback(SetInitialized);
            }

            FetchAndPropagatePortValuesOnConnect = type.FetchAndPropagatePortValuesOnConnect;

            _designTimeBlockIdentifier = designTimeBlockIdentifier;

            Owner = owner;
            Type = type;

            Id = blockId;
            LastInitiator = Guid.Empty;
            ScheduleMode = scheduleMode;
            ScheduleInstance = scheduleInstance;
            _incomingEventsList = new Queue<IncomingEvents>();

            // Runtime ports are created from the type descriptors, and each port is registered for
            // runtime error events while being created. Properties follow, keeping only those
            // marked as runtime properties.
            _ports = CreateRuntimePorts(type.Ports);
            _properties = CreateRuntimeProperties(type.Properties);

            // Use ReadOnlyCollections here to prevent runtime changes later on.
            Ports = _ports.AsReadOnly();
            Properties = _properties.AsReadOnly();

            // A null or empty target id leaves the target invalid and _targetId null. Only a
            // non-empty id marks the target as valid from the start.
            if (!string.IsNullOrEmpty(targetId))
            {
                _targetId = targetId;
                _isTargetValid = true;
            }

            _isRescheduling = false;
            _isDestroyed = false;
            _enabled = true;
            Initialized = false;

            // set enable port, if present.
            var enablePort = GetPort(DeactivatableBlock.Enable);
            enablePort?.SetValueFromOwner(this, _enabled);

            // set isEnable port, if present.
            var enableStatePort = GetPort(DeactivatableBlock.IsEnabled);
            enableStatePort?.SetValueFromOwner(this, _enabled);

            // This subscription is removed only in Destroy. A block that is never destroyed stays
            // referenced by its owner.
            Owner.ModelUpdated += HandleOwnerModelUpdated;
        }

        #endregion Constructors

        #region Public properties

        /// <summary>
        /// Gets or sets the time of last execution in µs after re-/start.
        /// </summary>
        /// <value>The last execution time.</value>
        public long LastExecutionTime { get; private set; }

        /// <summary>
        /// Gets the id of this object.
        /// </summary>
        /// <value>The id.</value>
        public Guid Id { get; }

        /// <summary>
        /// Gets the owner of this block.
        /// </summary>
        /// <value>The owner.</value>
        public RuntimeWorkflowModel Owner { get; }

        /// <summary>
        /// Gets the type of this block.
        /// </summary>
        /// <value>The type.</value>
        public IBlockType Type { get; }

        /// <summary>
        /// Gets or sets the id of the last initiator of this block.
        /// </summary>
        /// <value>The last initiator.</value>
        public Guid LastInitiator { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the name of the view model.
        /// </summary>
        /// <value>The name of the view model.</value>
        public string Name => DisplayName;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="RuntimeBlock"/> is enabled.
        /// </summary>
        /// <value>The enabled.</value>
        public bool Enabled
        {
            // The setter stores the value without calling OnEnabledChanged and without updating
            // the IsEnabled port.
            get { return _enabled; }
            set
            {
                {
                    _enabled = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the schedule mode of this block.
        /// </summary>
        /// <value>The schedule mode.</value>
        public WorkflowScheduleModes ScheduleMode { get; set; }

        /// <summary>
        /// Gets or sets the schedule instance of this block.
        /// </summary>
        /// <value>The schedule instance.</value>
        public Guid ScheduleInstance { get; set; }

        /// <summary>
        /// Gets the target id.
        /// </summary>
        /// <value>The target id.</value>
        public string TargetId
        {
            get
            {
                return _targetId;
            }

            internal set
            {
                // The comparison happens outside the lock, and null is stored as an empty string.
                // As a result, assigning null when the id is already empty still passes the check
                // and calls OnTargetIdChanged with two empty strings.
                if (_targetId != value)
                {
                    lock (_blockUpdateLock)
                    {
                        var oldValue = _targetId;
                        _targetId = value ?? string.Empty;

                        OnTargetIdChanged(_targetId, oldValue);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the target is valid.
        /// </summary>
        /// <value>The target is valid.</value>
        public bool IsTargetValid
        {
            get
            {
                return _isTargetValid;
            }

            internal set
            {
                // If this is called from within the engine
                // we want to abort all running tasks
                // so the block will not try to use the invalid target
                if (value == false)
                {
                    // Abort is requested before the lock is taken and even when the value does not
                    // change. This means every write of false aborts running work, not only a
                    // transition from valid to invalid.
                    RequestAbort();
                }

                lock (_blockUpdateLock)
                {
                    // OnIsTargetValidChanged fires only on an actual change and runs under the
                    // block lock.
                    if (_isTargetValid != value)
                    {
                        _isTargetValid = value;

                        OnIsTargetValidChanged(_isTargetValid);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a snapshot of ports of this block.
        /// </summary>
        /// <value>The ports.</value>
        public ReadOnlyCollection<RuntimePort> Ports { get; }

        /// <summary>
        /// Gets a snapshot of properties of this block.
        /// </summary>
        /// <value>The properties.</value>
        public ReadOnlyCollection<RuntimeBlockProperty> Properties { get; }

        /// <summary>
        /// Gets a value indicating whether the block desires
        /// execution when a port connects
        /// </summary>
        public bool FetchAndPropagatePortValuesOnConnect { get; }

        /// <summary>
        /// Gets or sets the block information.
        /// </summary>
        /// <value>The block information.</value>
        public string BlockInformation
        {
            get => _blockInformation;
            set
            {
                // The change event fires only when the value actually differs.
                if (BlockInformation == value) return;

                _blockInformation = value;
                BlockInformationChanged?.Invoke(this, new ValueEventArgs<string>(_blockInformation));
            }
        }

        /// <summary>
        /// Occurs when the block information has changed.
        /// </summary>
        public event EventHandler<ValueEventArgs<string>> BlockInformationChanged;

        /// <summary>
        /// Occurs when the execution failed state has changed.
        /// </summary>
        public event EventHandler<ValueEventArgs<bool>> CalculationFailedChanged;

        /// <summary>
        /// Gets or sets a value indicating whether the execution of this block failed.
        /// </summary>
        /// <value><c>true</c> if [calculation failed]; otherwise, <c>false</c>.</value>
        public bool ExecutionFailed
        {
            get => _executionFailed;
            protected set
            {
                // Raising CalculationFailedChanged only on a real change keeps repeated failures
                // from flooding listeners.
                if (ExecutionFailed == value) return;
                _executionFailed = value;

                CalculationFailedChanged?.Invoke(this, new ValueEventArgs<bool>(_executionFailed));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is in session.
        /// </summary>
        /// <value><c>true</c> if this instance is in session; otherwise, <c>false</c>.</value>
        public bool TransActionInProgress { get; set; }

        /// <summary>
        /// Gets the incoming queue from the list new.
        /// </summary>
        /// <value>The incoming events list.</value>
        protected IncomingEvents[] IncomingEventsList
        {
            get
            {
                lock (_blockUpdateLock)
                {
                    // A copy is returned, so callers can read the queue without holding the lock
                    // while the engine keeps changing it.
                    return _incomingEventsList.ToArray();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="RuntimeBlock"/> has been initialized.
        /// </summary>
        /// <value>The initialized.</value>
        internal bool Initialized { get; private set; }

        #endregion Public properties

        #region IRuntimeBlock implementation

        /// <summary>
        /// Gets the type of the runtime block.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        string IRuntimeBlock.Type => Type.DisplayName;

        /// <summary>
        /// Gets the ports.
        /// </summary>
        /// <value>
        /// The ports.
        /// </value>
        IEnumerable<IRuntimePort> IRuntimeBlock.Ports => _ports;

        /// <summary>
        /// Gets the several properties of this block type.
        /// </summary>
        /// <value>
        /// The properties.
        /// </value>
        IEnumerable<IRuntimeBlockProperty> IRuntimeBlock.Properties => _properties;
        #endregion

        /// <summary>
        /// Occurs when ports of the block have changed.
        /// </summary>
        public event NotifyCollectionChangedEventHandler PortsChanged;

        #region Protected methods

        /// <summary>
        /// Executes the block specific code.
        /// </summary>
        /// <param name="initiator">The initiator.</param>
        /// <param name="initiatorDescriptor">The descriptor of the initiator.</param>
        /// <param name="remoteInitiator">The remote initiator.</param>
        /// <param name="waitingForBlocks">The blocks this block is waiting for.</param>
        /// <param name="blockRequestedReschedule">Set to true if the block requests to be rescheduled.</param>
        /// <returns><c>true</c> if the execution succeeded, otherwise <c>false</c>.</returns>
        protected abstract bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule);

        // Overridable place to hook in fo the end of a model update cycle

        /// <summary>
        /// Called when the model update cycle has ended.
        /// </summary>
        protected virtual void OnModelUpdateEnded()
        {
        }

        /// <summary>
        /// Called when the blocks time elapsed.
        /// </summary>
        /// <param name="eventTimeInMicros">The event time in micro seconds</param>
        protected virtual void OnTimerElapsed(long eventTimeInMicros)
        {
        }

        /// <summary>
        /// Called when the target id was changed.
        /// </summary>
        /// <param name="newTargetId">The new target id.</param>
        /// <param name="oldTargetId">The old target id.</param>
        protected virtual void OnTargetIdChanged(string newTargetId, string oldTargetId)
        {
        }

        /// <summary>
        /// Called when the is target valid was changed.
        /// </summary>
        /// <param name="isTargetValid">if set to <c>true</c> [is target valid].</param>
        protected virtual void OnIsTargetValidChanged(bool isTargetValid)
        {
        }

        /// <summary>
        /// Called when a port is connected.
        /// </summary>
        /// <param name="connection">The connection.</param>
        protected virtual void OnPortConnected(WorkflowConnection<RuntimePort> connection)
        {
        }

        /// <summary>
        /// Called when a port is disconnected.
        /// </summary>
        /// <param name="ownPort">The own port.</param>
        /// <param name="targetPort">The target port.</param>
        protected virtual void OnPortDisconnected(RuntimePort ownPort, RuntimePort targetPort)
        {
        }

        /// <summary>
        /// Called when a property was created
        /// </summary>
        /// <param name="property">The property.</param>
        protected virtual void OnPropertyCreated(RuntimeBlockProperty property)
        {
        }

        /// <summary>
        /// Called when a property was removed
        /// </summary>
        /// <param name="property">The Property.</param>
        protected virtual void OnPropertyRemoved(RuntimeBlockProperty property)
        {
        }

        /// <summary>
        /// Called when a property was changed.
        /// </summary>
        /// <param name="property">The property.</param>
        protected virtual void OnPropertyChanged(RuntimeBlockProperty property)
        {
        }

        /// <summary>
        /// Called when a port was created.
        /// </summary>
        /// <param name="port">The port.</param>
        protected virtual void OnPortCreated(RuntimePort port)
        {
            // Equals is used here, while GetPort compares descriptors by reference.
            if (port.PortDescriptor.Equals(DeactivatableBlock.Enable))
            {
                // set new enable port
                var enablePort = (RuntimeDataPort<bool>)port;
                enablePort?.SetValueFromOwner(this, _enabled);
            }

            if (port.PortDescriptor.Equals(DeactivatableBlock.IsEnabled))
            {
                // set new enable port
                var enableStatePort = (RuntimeDataPort<bool>)port;
                enableStatePort?.SetValueFromOwner(this, _enabled);
            }

            // PortsChanged is raised with the new port before its error event is registered. A
            // handler that reacts here will therefore not yet see runtime errors from this port.
            PortsChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new List<RuntimePort>(new[] { port })));
            RegisterPortRuntimeErrorEvent(port);
        }

        /// <summary>
        /// Called when a port runtime error state changed.
        /// </summary>
        /// <param name="sender">sender of the event</param>
        /// <param name="e">true if port is in an error state</param>
        private void HandlePortRuntimeErrorStateChanged(object sender, ValueEventArgs<bool> e)
        {
            // Events coming from anything other than a RuntimePort are ignored.
            if (!(sender is RuntimePort runtimePort)) { return; }

            bool hasErrortPorts;
            lock (_portsWithRuntimeErrors)
            {
                if (e.Value)
                {
                    // The set deduplicates ports, so a port that reports an error twice counts
                    // once. The warning is still logged on each report.
                    _portsWithRuntimeErrors.Add(runtimePort);
                    _notifier.Warn(
                        "Failed to execute block " + Type.Identifier + " '" + DisplayName + "' : The port with ID '" + runtimePort.Identifier + "' has reported an "
                                                       + "runtime error. Please check the logbook for details.");
                }
                else
                {
                    _portsWithRuntimeErrors.Remove(runtimePort);
                }

                hasErrortPorts = _portsWithRuntimeErrors.Count > 0;
            }

            // ExecutionFailed is assigned outside the error-set lock, so its change event is not
            // raised while that lock is held. Clearing the last port error also clears a failure
            // set by RunInternal.
            ExecutionFailed = hasErrortPorts;
        }

        /// <summary>
        /// Called when a port was removed.
        /// </summary>
        /// <param name="port">The port.</param>
        protected virtual void OnPortRemoved(RuntimePort port)
        {
            PortsChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new List<RuntimePort>(new[] { port })));
            DeRegisterPortRuntimeErrorEvent(port);
        }

        /// <summary>
        /// Called when the block was initialized.
        /// </summary>
        protected virtual void OnInitialized()
        {
        }

        /// <summary>
        /// Called when this object is about to be destroyed.
        /// </summary>
        protected virtual void OnDestroy()
        {
        }

        /// <summary>
        /// Called when the enabled state changed.
        /// </summary>
        /// <param name="newEnabledState">NewEnabledState.</param>
        protected virtual void OnEnabledChanged(bool newEnabledState)
        {
        }

        /// <summary>
        /// Called when an event at an event input occured.
        /// </summary>
        /// <param name="evt">The event that occured.</param>
        /// <param name="incommingEventQueue">The Incomming event queue</param>
        protected virtual bool OnEventOccured(IncomingEvents evt, Queue<IncomingEvents> incommingEventQueue)
        {
            return true;
        }

        /// <summary>
        /// Creates the runtime ports for the given decriptors.
        /// </summary>
        /// <param name="portDescriptors">The port descriptors.</param>
        /// <returns>The newly created ports.</returns>
        protected List<RuntimePort> CreateRuntimePorts(IList<IPortDescriptor> portDescriptors)
        {
            var result = new List<RuntimePort>();
            for (int i = 0, c = portDescriptors.Count; i < c; i++)
            {
                var portDescriptor = (PortDescriptor)portDescriptors[i];
                var port = portDescriptor.CreateRuntimePort(this, portDescriptor.Attributes);

                result.Add(port);
                // This duplicates the registration that OnPortCreated performs. That does no harm,
                // because registration first unsubscribes the handler.
                RegisterPortRuntimeErrorEvent(port);
            }

            return result;
        }

        /// <summary>
        /// Adds the given ports to the block
        /// </summary>
        /// <param name="ports">ports to be added</param>
        protected void AddPorts(List<RuntimePort> ports)
        {
            lock (_blockUpdateLock)
            {
                for (int i = 0; i < ports.Count; i++)
                {
                    _ports.Add(ports[i]);
                    // The hook runs under the block lock, so overrides must not wait on other
                    // threads that need this lock.
                    OnPortCreated(ports[i]);
                }
            }
        }

        /// <summary>
        /// Creates the runtime properties for the given decriptors.
        /// </summary>
        /// <param name="propertyDescriptors">The property descriptors.</param>
        /// <returns>The newly created properties.</returns>
        protected List<RuntimeBlockProperty> CreateRuntimeProperties(IList<BlockPropertyDescriptor> propertyDescriptors)
        {
            var result = new List<RuntimeBlockProperty>();
            for (int i = 0, c = propertyDescriptors.Count; i < c; i++)
            {
                var prop = propertyDescriptors[i];
                if (prop.IsRuntimeProperty)
                {
                    result.Add(prop.CreateRuntimeInstance(this));
                }
            }

            return result;
        }

        /// <summary>
        /// Adds the given properties to the block
        /// </summary>
        /// <param name="properties">properties to be added</param>
        protected void AddProperties(List<RuntimeBlockProperty> properties)
        {
            lock (_blockUpdateLock)
            {
                for (int i = 0; i < properties.Count; i++)
                {
                    _properties.Add(properties[i]);
                    OnPropertyCreated(properties[i]);
                }
            }
        }

        /// <summary>
        /// Returns a port uniquely identified by the given descriptor.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        /// <returns>The runtime port.</returns>
        protected RuntimePort GetPort(IPortDescriptor descriptor)
        {
            for (int i = 0; i < _ports.Count; i++)
            {
                var port = _ports[i];
                // Descriptors are matched by reference, so an equal but different descriptor
                // instance will not find the port.
                if (port.PortDescriptor == descriptor)
                {
                    return port;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a port uniquely identified by the given descriptor.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        /// <returns>The runtime port.</returns>
        protected RuntimeDataPort<TRuntimeValueType> GetPort<TDesignTimeValueType, TRuntimeValueType>(DataPortDescriptor<TDesignTimeValueType, TRuntimeValueType> descriptor)
        {
            for (int i = 0; i < _ports.Count; i++)
            {
                var port = _ports[i];
                if (port.PortDescriptor == descriptor)
                {
                    return (RuntimeDataPort<TRuntimeValueType>)port;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a port uniquely identified by the unique identifier.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <returns>The runtime port.</returns>
        protected RuntimePort GetPort(string identifier)
        {
            for (int i = 0; i < _ports.Count; i++)
            {
                var port = _ports[i];
                // Identifier matching is ordinal and case sensitive. A port with a null identifier
                // throws here.
                if (port.Identifier.Equals(identifier))
                {
                    return port;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a property by the given identifier.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <returns>The runtime property.</returns>
        protected RuntimeBlockProperty GetProperty(string identifier)
        {
            for (int i = 0; i < _properties.Count; i++)
            {
                var prop = _properties[i];
                if (prop.Identifier.Equals(identifier))
                {
                    return prop;
                }
            }

            return null;
        }

        #endregion Protected methods

        #region Internal methods

        /// <summary>
        /// Destroys this object.
        /// </summary>
        internal void Destroy()
        {
            // The flag is set only at the very end, so a re-entrant call made during teardown
            // would run the teardown a second time.
            if (_isDestroyed)
            {
                return;
            }

            Owner.ModelUpdated -= HandleOwnerModelUpdated;
            // This unsubscribes from periodic events even when SetInitialized never subscribed,
            // which is harmless for events.
            Owner.PeriodicEventOccurred -= HandleModelPeriodicEventOccurred;

            OnDestroy();

            for (int i = 0; i < Properties.Count; i++)
            {
                Properties[i].Destroy();
            }

            // Disconnect all
            for (int i = 0; i < Ports.Count; i++)
            {
                // The index moves backward because Disconnect may shrink the same collection.
                for (int j = Ports[i].Connections.Count - 1; j >= 0; j--)
                {
                    Ports[i].Disconnect(Ports[i].Connections[j]);
                }
            }

            // Ports are cleared without OnPortRemoved, so PortsChanged is not raised and the port
            // error handlers stay attached.
            _ports.Clear();

            // Remove from model
            Owner.Remove(this);

            _isDestroyed = true;
        }

        /// <summary>
        /// Returns the property uniquely characterized by the given descriptor.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        /// <returns>The runtime property.</returns>
        internal RuntimeBlockProperty<TRuntimeValueType> GetProperty<TDesignTimeValueType, TRuntimeValueType>(BlockPropertyDescriptor<TDesignTimeValueType, TRuntimeValueType> descriptor)
        {
            return GetProperty((BlockPropertyDescriptor)descriptor) as RuntimeBlockProperty<TRuntimeValueType>;
        }

        /// <summary>
        /// Returns the property value of the property consistent with the given descriptor.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        /// <returns>The runtime value.</returns>
        internal TRuntimeValueType GetPropertyValue<TDesignTimeValueType, TRuntimeValueType>(BlockPropertyDescriptor<TDesignTimeValueType, TRuntimeValueType> descriptor)
        {
            var prop = GetProperty(descriptor);

            if (prop == null)
            {
                // The detailed message needs the descriptor. Without one, only the generic text is
                // used.
                throw descriptor != null ?
                    new ArgumentException("The given property '" + descriptor.DisplayName
                                               + "' was not found. "
                                               + "(Type:'" + descriptor.Type.Name + "' Identifier:'" + descriptor.Identifier + "')")
                    : new ArgumentException("The given property was not found.");
            }

            return prop.Value;
        }

        /// <summary>
        /// A method to get a port from the port list.
        /// </summary>
        /// <param name="id">The id of the port.</param>
        /// <returns>A port corrsponding the given id.</returns>
        internal RuntimePort GetPortById(string id)
        {
            return GetPort(id);
        }

        /// <summary>
        /// A method to get a property from the property list.
        /// </summary>
        /// <param name="id">The id of the property.</param>
        /// <returns>A property corrsponding the given id.</returns>
        internal RuntimeBlockProperty GetPropertyById(string id)
        {
            return GetProperty(id);
        }

        /// <summary>
        /// Schedules the block for execution due to a direct call.
        /// </summary>
        /// <param name="initiator">The initiator.</param>
        /// <returns>Returns true if the execution of the block has been scheduled sucessfully.</returns>
        internal bool ScheduleBlock(RuntimeBlockProperty initiator)
        {
            var incomingEvent = new IncomingEvents
            {
                Initiator = initiator,
                InitiatorDescriptor = initiator.Descriptor,
                RemoteInitiator = null
            };

            lock (_blockUpdateLock)
            {
                // In this overload the owner is asked to schedule the block before the event is
                // enqueued, so the event is queued only when scheduling succeeds.
                if (OnEventOccured(incomingEvent, _incomingEventsList)
                    && Owner.ScheduleBlock(this))
                {
                    // Past one million queued events the owner is told about a probable endless
                    // loop. The event is still enqueued afterwards.
                    if (_incomingEventsList.Count > 1000000)
                    {
                        Owner.NotifyEndlessWorkflowLoop(this);
                    }

                    _incomingEventsList.Enqueue(incomingEvent);

                    _blockScheduled = true;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Schedules the block for execution due to a new port value.
        /// </summary>
        /// <param name="initiator">The initiator.</param>
        /// <param name="remoteInitiator">The remote initiator.</param>
        /// <returns>
        /// Returns true if the execution of the block has been scheduled sucessfully.
        /// </returns>
        internal bool ScheduleBlock(RuntimePort initiator, RuntimePort remoteInitiator)
        {
            var incomingEvent = new IncomingEvents
            {
                Initiator = initiator,
                InitiatorDescriptor = initiator.PortDescriptor,
                RemoteInitiator = remoteInitiator
            };

            lock (_blockUpdateLock)
            {
                // Unlike the property overload, the event is enqueued before Owner.ScheduleBlock
                // is called. If scheduling fails, the event stays in the queue and false is
                // returned.
                if (OnEventOccured(incomingEvent, _incomingEventsList))
                {
                    if (_incomingEventsList.Count > 1000000)
                    {
                        Owner.NotifyEndlessWorkflowLoop(this);
                    }

                    _incomingEventsList.Enqueue(incomingEvent);
                    if (Owner.ScheduleBlock(this))
                    {
                        _blockScheduled = true;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// hook to schedule a block triggered by a new connection
        /// when the block expects a value at that port.
        /// Note: this hook is also triggered when the block
        /// is scheduled. After the ports are connected. The reason for this
        /// is to ensure the port value is evaluated after the block is scheduled
        /// but the _blockScheduled flag has not been set yet. Hence
        /// we need to make sure to not schedule twice.
        /// </summary>
        /// <param name="initiator"></param>
        /// <param name="remoteInitiator"></param>
        internal void ScheduleBlockAfterConnect(RuntimePort initiator, RuntimePort remoteInitiator)
        {
			// fetch the attribute, if not present fall back on the block flag
			if (initiator.HasAttribute(FetchAndPropagatePortValuesOnConnectAttribute.AttributeID) || FetchAndPropagatePortValuesOnConnect)
            {
				// This check runs outside the lock, so the _blockScheduled flag may change before
				// the lock is taken. The flag is reset by ConnectPorts and set once a schedule
				// succeeds, which prevents a second schedule for the same connect.
				if (!_blockScheduled)
				{
					var incomingEvent = new IncomingEvents
					{
						Initiator = initiator,
						InitiatorDescriptor = initiator.PortDescriptor,
						RemoteInitiator = remoteInitiator
					};

					lock (_blockUpdateLock)
					{
						if (OnEventOccured(incomingEvent, _incomingEventsList)
							&& Owner.ScheduleBlock(this))
						{
							// Here the flag is set before enqueuing, while the other overloads set
							// it after.
							_blockScheduled = true;

							if (_incomingEventsList.Count > 1000000)
							{
								Owner.NotifyEndlessWorkflowLoop(this);
							}

							_incomingEventsList.Enqueue(incomingEvent);
						}
					}
				}
			}
        }

        /// <summary>
        /// Runs the block.
        /// </summary>
        /// <param name="waitingForBlocks">The waiting for blocks.</param>
        /// <param name="reschedule">Set to true if the block has to be rescheduled.</param>
        /// <returns>
        /// <c>true</c> if the evaluation has completed, otherwise <c>false</c>
        /// </returns>
        internal bool Run(out List<RuntimeBlock> waitingForBlocks, out bool reschedule)
        {
            waitingForBlocks = null;
            var result = true;

            lock (_blockUpdateLock)
            {
                if (!TransActionInProgress)
                {
                    // Reschedule only when a second event is waiting behind the one about to be
                    // dequeued. With 3 queued events this is true, with 1 it is false. The finally
                    // block below may still set it when the initiating port keeps queued values.
                    reschedule = _incomingEventsList.Count > 1;

                    var selfReschedule = false;

                    if (_incomingEventsList.Count > 0)
                    {
                        var evt = _incomingEventsList.Dequeue();

                        var initiatorDataPort = evt.Initiator as RuntimeDataPort;
                        if (initiatorDataPort != null && !initiatorDataPort.HasAttribute(PortInputValuesUnqueuedAttribute.AttributeID))
                        {
                            // An input port without queued values has nothing left to process
                            if (initiatorDataPort.PortDescriptor.Direction == PortDirection.In && initiatorDataPort.NumberOfQueuedValues == 0)
                            {
                                // The event has already been dequeued at this point, so returning
                                // drops it without running the block. The lock is released by the
                                // return, and the port error check at the end of the method is
                                // skipped for this run.
                                return true;
                            }

                            // Consumes exactly one queued value from the initiating port for this
                            // event. Ports carrying the unqueued attribute skip this step, so
                            // their value is read in place and never consumed.
                            initiatorDataPort.Dequeue();
                        }

                        // The enable input can be handled outside the derived block due to its common functionality
                        if (evt.InitiatorDescriptor == DeactivatableBlock.Enable)
                        {
                            var oldValue = _enabled;
                            var enablePort = GetPort(DeactivatableBlock.Enable);
                            var enableStatePort = GetPort(DeactivatableBlock.IsEnabled);

                            // The value is written straight into the _enabled field and does not
                            // pass through the Enabled setter. If the upstream value is not yet
                            // available and waitingForBlocks comes back non-null, _enabled still
                            // takes whatever GetValue wrote.
                            enablePort!.GetValue(enablePort, out _enabled, out waitingForBlocks);

                            if (oldValue != _enabled)
                            {
                                OnEnabledChanged(_enabled);
                            }

                            // The IsEnabled output is mirrored only when the enable value was
                            // actually obtained. While still waiting for upstream blocks, the
                            // previous state stays on that output.
                            if (enableStatePort != null && waitingForBlocks == null)
                            {
                                enableStatePort.SetValueFromOwner(this, Enabled);
                            }
                        }
                        else if (Enabled)
                        {
                            // Execute the block specific code
                            try
                            {
                                // This flag is set for the duration of RunInternal, so code
                                // reached from inside the run can see that the block is already
                                // executing. It is cleared in the finally block, whatever the
                                // outcome.
                                _isRescheduling = true;
                                result &= RunInternal(evt.Initiator, evt.InitiatorDescriptor, evt.RemoteInitiator,
                                    out waitingForBlocks, ref selfReschedule);

                                // ExecutionFailed follows the result of each run, so a later
                                // successful run clears a failure from an earlier one. The port
                                // error check at the end of the method can set it again.
                                ExecutionFailed = !result;
                            }
                            catch (Exception ex)
                            {
                                // An exception is logged and marked as a failure, but result stays
                                // true. The method therefore still reports a completed evaluation
                                // even though the run threw.
                                ExecutionFailed = true;
                                LogRunInternalException(_notifier, ex, Type, DisplayName);
                            }
                            finally
                            {
                                if (evt.Initiator is RuntimeDataPort dataPort)
                                {
                                    // When the initiating data port still holds queued values, the
                                    // same event goes back to the tail of the queue and a
                                    // reschedule is requested. This way one event is processed per
                                    // queued value, one per run.
                                    if (dataPort.NumberOfQueuedValues > 0)
                                    {
                                        _incomingEventsList.Enqueue(evt);
                                        reschedule = true;
                                    }
                                }

                                // LastExecutionTime is updated only for a run that completed and
                                // is not waiting on other blocks.
                                if (result && waitingForBlocks == null)
                                {
                                    LastExecutionTime = HighResolutionCounter.Microseconds;
                                }

                                _isRescheduling = false;
                            }
                        }
                    }
                    else
                    {
                        // when none event was given, run block normally
                        if (Enabled)
                        {
                            // Execute the block specific code
                            try
                            {
                                // Unlike the event path, _isRescheduling is not set around this
                                // call.
                                result &= RunInternal(null, null, null, out waitingForBlocks, ref selfReschedule);

                                ExecutionFailed = !result;
                            }
                            catch (Exception ex)
                            {
                                ExecutionFailed = true;
                                LogRunInternalException(_notifier, ex, Type, DisplayName);
                            }
                            finally
                            {
                                if (result && waitingForBlocks == null)
                                {
                                    LastExecutionTime = HighResolutionCounter.Microseconds;
                                }
                            }
                        }
                    }

                    // Only reschedule if the block is running on its own
                    reschedule = reschedule || selfReschedule;
                }
                else
                {
                    // While a transaction is in progress nothing is dequeued or run. The block
                    // only asks to be run again later.
                    reschedule = true;
                }
            }

            bool hasErrorPorts;
            lock (_portsWithRuntimeErrors)
            {
                hasErrorPorts = _portsWithRuntimeErrors.Count > 0;
            }

            // Port runtime errors can only turn ExecutionFailed on here, never off. A failure from
            // RunInternal therefore stays set even when no port reports an error.
            ExecutionFailed |= hasErrorPorts;

            return result;
        }

        /// <summary>
        /// Sets the value of the property consistent with the given descriptor to the given value.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        /// <param name="value">The value to be set.</param>
        /// <exception cref="System.ArgumentException">The given property was not found.</exception>
        internal void SetPropertyValue<TDesignTimeValueType, TRuntimeValueType>(BlockPropertyDescriptor<TDesignTimeValueType, TRuntimeValueType> descriptor, TRuntimeValueType value)
        {
            var prop = GetProperty(descriptor);

            if (prop == null)
            {
                throw new ArgumentException("The given property was not found.");
            }

            prop.Value = value;
        }

        /// <summary>
        /// Creates a port uniquely characterized by the given port descriptor, identifier and attributes.
        /// </summary>
        /// <param name="portDescriptor">The port descriptor.</param>
        /// <param name="identifier">The id.</param>
        /// <param name="attributes">The attributes.</param>
        /// <param name="atIndex">The index at which to put the port into the list.</param>
        internal void CreatePort(IPortDescriptor portDescriptor, string identifier, IPortAttribute[] attributes, int atIndex = -1)
        {
            lock (_blockUpdateLock)
            {
                // An identifier that already exists is ignored silently, and the existing port is
                // kept.
                if (!PortExists(identifier))
                {
                    var newPort = CreatePort(portDescriptor, attributes, atIndex);
                    newPort.Identifier = identifier;
                }
            }
        }

        /// <summary>
        /// Creates a port uniquely characterized by the given data type, descriptor and attributes.
        /// </summary>
        /// <param name="dataType">The data type.</param>
        /// <param name="descriptor">The port descriptor.</param>
        /// <param name="attributes">The attributes.</param>
        /// <param name="atIndex">The index at which to put the port into the list.</param>
        internal void CreatePort(IBlockDataType dataType, DynamicPortDescriptor descriptor, IPortAttribute[] attributes, int atIndex = -1)
        {
            lock (_blockUpdateLock)
            {
                if (!PortExists(descriptor.Identifier))
                {
                    var newPort = ((IBlockDataTypeInternal)dataType).CreateRuntimeInstance(this, descriptor, attributes);

                    // An index that is negative or past the end of the list appends the port. This
                    // means the default value of -1, and the -1 returned when no port was removed,
                    // both append.
                    if (atIndex < 0 || atIndex >= _ports.Count)
                    {
                        _ports.Add(newPort);
                    }
                    else
                    {
                        _ports.Insert(atIndex, newPort);
                    }

                    OnPortCreated(newPort);
                }
            }
        }

		/// <summary>
		/// Changes the port mode of the given port.
		/// </summary>
		/// <param name="identifier">The identifier.</param>
		/// <param name="newMode">The new mode.</param>
		/// <returns>
		/// True if succeeded otherwise false
		/// </returns>
		internal bool ChangePortMode(string identifier, PortMode newMode)
        {
            lock (_blockUpdateLock)
            {
                var result = false;
                if (GetPort(identifier) is RuntimeDataPort port)
                {
                    port.CurrentPortMode = newMode;
                    result = true;
                }

                return result;
            }
        }

        /// <summary>
        /// Changes the port data type of the given port.
        /// </summary>
        /// <param name="portDescriptor">The port descriptor.</param>
        /// <param name="identifier">The identifier.</param>
        /// <returns>True if succeeded otherwise false</returns>
        internal bool ChangePortDataType(IPortDescriptor portDescriptor, string identifier)
        {
            lock (_blockUpdateLock)
            {
                // The port at the reported index is replaced in place, so the order of ports stays
                // the same.
                int index = RemovePort(portDescriptor, out RuntimePort removedPort);
                CreatePort(portDescriptor, identifier, portDescriptor.Attributes, index);
                // This assumes the new port ended up at that index. If no port was removed, the
                // index is -1 and indexing _ports throws, or the cast fails when the new port is
                // not a data port.
                RestoreOldPortSettings(removedPort, index);

                return true;
            }
        }

        /// <summary>
        /// Changes the port data type of the given port.
        /// </summary>
        /// <param name="dataType">The data type.</param>
        /// <param name="portDescriptor">The port descriptor.</param>
        /// <returns>True if succeeded otherwise false</returns>
        internal bool ChangePortDataType(IBlockDataType dataType, DynamicPortDescriptor portDescriptor)
        {
            lock (_blockUpdateLock)
            {
                int index = RemovePort(portDescriptor, out RuntimePort removedPort);
                CreatePort(dataType, portDescriptor, portDescriptor.Attributes, index);
                RestoreOldPortSettings(removedPort, index);

                return true;
            }
        }

        /// <summary>
        /// Creates a property uniquely characterized the the given descriptor.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        /// <returns>The newly created property.</returns>
        internal RuntimeBlockProperty CreateProperty(BlockPropertyDescriptor descriptor)
        {
            RuntimeBlockProperty prop = null;

            // The check runs before the lock is taken, so two concurrent callers could both add a
            // property with the same identifier.
            if (descriptor.IsRuntimeProperty && !PropertyExists(descriptor.Identifier))
            {
                lock (_blockUpdateLock)
                {
                    prop = descriptor.CreateRuntimeInstance(this);
                    _properties.Add(prop);

                    OnPropertyCreated(prop);
                }
            }

            return prop;
        }

        /// <summary>
        /// Checks if the ports with the given id are connected to the port legification by their id.
        /// </summary>
        /// <param name="portIdentifier">The port identifier.</param>
        /// <param name="targetBlock">The target block.</param>
        /// <param name="targetPortIdentifier">The target port identifier.</param>
        /// <returns>True, if the ports are connected, false otherwise.</returns>
        internal bool ExistsConnection(string portIdentifier, RuntimeBlock targetBlock, string targetPortIdentifier)
        {
            lock (_blockUpdateLock)
            {
                var result = false;

                var portOne = GetPort(portIdentifier);
                var portTwo = targetBlock.GetPort(targetPortIdentifier);

                if (portOne != null && portTwo != null)
                {
                    // An input port stores this pair as its connection's OutPort, while an output
                    // port stores it as its InPort. The target is looked up on whichever side
                    // applies.
                    if (portOne.PortDescriptor.Direction == PortDirection.In)
                    {
                        for (int i = 0; i < portOne.Connections.Count; i++)
                        {
                            var connection = portOne.Connections[i];
                            result = connection.OutPort == portTwo;
                            if (result)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < portOne.Connections.Count; i++)
                        {
                            var connection = portOne.Connections[i];
                            result = connection.InPort == portTwo;
                            if (result)
                            {
                                break;
                            }
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Connects two ports identified by their unique identifiers.
        /// </summary>
        /// <param name="portIdentifier">The port identifier.</param>
        /// <param name="targetBlock">The target block.</param>
        /// <param name="targetPortIdentifier">The task port identifier.</param>
        /// <returns>True if the connection was established, false otherwise.</returns>
        internal bool ConnectPorts(string portIdentifier, RuntimeBlock targetBlock, string targetPortIdentifier)
        {
            void WarnFirstCheckFailed() => this._notifier.Warn("The first check of your connection has failed at runtime, please check the port configurations of the connected ports " + portIdentifier + " & " + targetPortIdentifier + ".");

            WorkflowConnection<RuntimePort> targetHookConnection = null;
            var result = false;
            lock (_blockUpdateLock)
            {

                //reset block scheduled flag
                _blockScheduled = false;

                var ownPort = GetPort(portIdentifier);
                var targetPort = targetBlock.GetPort(targetPortIdentifier);

                if (ownPort != null && targetPort != null)
                {
                    var connection = ownPort.Connect(targetPort);

                    if (connection != null)
                    {
                        try
                        {
                            OnPortConnected(connection);
                            targetHookConnection = connection;
                        }
                        catch (Exception)
                        {
                            // A failing hook only produces a warning. The connection stays
                            // established and the method still returns true.
                            WarnFirstCheckFailed();
                        }

                        // fetch the attribute, if not present fall back on the block flag
                        if (ownPort.HasAttribute(FetchAndPropagatePortValuesOnConnectAttribute.AttributeID) || FetchAndPropagatePortValuesOnConnect)
                        {
                            // in ports don't have the last set value as per souce code, this is the reason to fire this operation here
                            if (!_blockScheduled
                                && connection.InPort.Owner == this)
                            {
                                if (connection.InPort is RuntimeDataPort inPort
                                    && connection.OutPort is RuntimeDataPort outPort
                                    && outPort.GetValueOnConnect(inPort, out object initialValue))
                                {
                                    // propagate the last set time from the output to the input
                                    inPort.SetValueOnConnect(this, initialValue, outPort.LastSetTime);
                                }
                            }
                        }
                    }

                    result = connection != null;
                }
            }

            // The target block's hook runs under the target's own lock once this block's lock is
            // released: a value running from the target's out port into this block takes the two
            // locks the other way round (target, then this).
            if (targetHookConnection != null)
            {
                try
                {
                    targetBlock.ExecuteAtomicaly(() => targetBlock.OnPortConnected(targetHookConnection));
                }
                catch (Exception)
                {
                    WarnFirstCheckFailed();
                }
            }

            return result;
        }

        /// <summary>
        /// Discconects two ports identified by their unique identifiers.
        /// </summary>
        /// <param name="portIdentifier">The port identifier.</param>
        /// <param name="targetBlock">The target block.</param>
        /// <param name="targetPortIdentifier">The target port identifier.</param>
        /// <returns>True if the connection was closed, false otherwise.</returns>
        internal bool DisconnectPorts(string portIdentifier, RuntimeBlock targetBlock, string targetPortIdentifier)
        {
            lock (_blockUpdateLock)
            {
                var result = false;

                var ownPort = GetPort(portIdentifier);
                var targetPort = targetBlock.GetPort(targetPortIdentifier);

                if (ownPort != null && targetPort != null)
                {
                    // The hooks on both blocks are called even when the two ports were not
                    // connected, and the method returns true whenever both ports exist.
                    ownPort.Disconnect(targetPort);


                    OnPortDisconnected(ownPort, targetPort);
                    targetBlock.OnPortDisconnected(targetPort, ownPort);

                    // reset the enable port when removing one connection from topmost block
                    if (ownPort.PortDescriptor == DeactivatableBlock.Enable && ownPort.Connections.Count == 0)
                    {
                        // clear enable port, if present
                        var enablePort = GetPort(DeactivatableBlock.Enable);
                        var enableStatePort = GetPort(DeactivatableBlock.IsEnabled);

                        enablePort?.SetValueFromOwner(this, true);
                        _enabled = true;

                        enableStatePort?.SetValueFromOwner(this, true);
                    }

                    result = true;
                }

                return result;
            }
        }

        /// <summary>
        /// Changes the in port value from a design time port.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <exception cref="System.ArgumentException">The given property was not found. It is maybe design time only.</exception>
        internal void ChangePropertyValueFromDesignTime(IDesignTimeBlockProperty property)
        {
            lock (_blockUpdateLock)
            {
                var rtProperty = GetProperty(property.Descriptor);

                if (rtProperty == null)
                {
                    throw new ArgumentException("The given property was not found. It is maybe design time only.");
                }

                rtProperty.UpdatePropertyFromDesignTime(property);
            }
        }

        /// <summary>
        /// Returns a property uniquely identified by the given descriptor.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        /// <returns>The runtime property.</returns>
        internal RuntimeBlockProperty GetProperty(BlockPropertyDescriptor descriptor)
        {
            for (int i = 0; i < _properties.Count; i++)
            {
                var prop = _properties[i];
                // Properties are matched by descriptor identifier, not by reference, so the
                // generic overloads accept any descriptor that carries the same identifier. A null
                // descriptor throws a NullReferenceException here.
                if (prop.Descriptor.Identifier.Equals(descriptor.Identifier))
                {
                    return prop;
                }
            }

            return null;
        }

        /// <summary>
        /// Removes the port with the given identifier.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <returns>The index at which the port was present.</returns>
        internal int RemovePort(string identifier)
        {
            return RemovePort(identifier, out var removedPort);
        }

        /// <summary>
        /// Removes the port with the given identifier.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <param name="removedPort">Holds the removed port</param>
        /// <returns>The index at which the port was present.</returns>
        internal int RemovePort(string identifier, out RuntimePort removedPort)
        {
            lock (_blockUpdateLock)
            {
                int result = -1;

                removedPort = null;
                for (int i = 0; i < _ports.Count; i++)
                {
                    if (_ports[i].Identifier.Equals(identifier))
                    {
                        result = i;
                        break;
                    }
                }

                if (result != -1)
                {
                    removedPort = _ports[result];

                    //Disconnect port
                    RuntimeConnection[] connections = removedPort.Connections.ToArray();
                    foreach (var connection in connections)
                    {
                        removedPort.Disconnect(connection);
                    }

                    // The port is taken out of the list before OnPortRemoved runs, and its error
                    // handler is detached after PortsChanged has been raised.
                    _ports.RemoveAt(result);

                    OnPortRemoved(removedPort);
                }

                return result;
            }
        }

        /// <summary>
        /// Removes the port for the given descriptor.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        /// <returns>The index at which the port was present.</returns>
        internal int RemovePort(IPortDescriptor descriptor)
        {
            return RemovePort(descriptor, out var removedPort);
        }

        /// <summary>
        /// Removes the port for the given descriptor.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        /// <param name="removedPort">Holds the removed port</param>
        /// <returns>The index at which the port was present.</returns>
        internal int RemovePort(IPortDescriptor descriptor, out RuntimePort removedPort)
        {
            lock (_blockUpdateLock)
            {
                int result = -1;

                removedPort = null;
                for (int i = 0; i < _ports.Count; i++)
                {
                    // Matching is by the descriptor's identifier, not by the descriptor reference.
                    if (_ports[i].Identifier.Equals(descriptor.Identifier))
                    {
                        result = i;
                        break;
                    }
                }

                if (result != -1)
                {
                    removedPort = _ports[result];

                    //Disconnect port
                    RuntimeConnection[] connections = removedPort.Connections.ToArray();
                    foreach (var connection in connections)
                    {
                        removedPort.Disconnect(connection);
                    }

                    _ports.RemoveAt(result);

                    OnPortRemoved(removedPort);
                }

                return result;
            }
        }

        /// <summary>
        /// Removes the property with the given identifier.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <returns>The index at which the property was present.</returns>
        internal int RemoveProperty(string identifier)
        {
            lock (_blockUpdateLock)
            {
                int result = -1;

                for (int i = 0; i < _properties.Count; i++)
                {
                    if (_properties[i].Identifier.Equals(identifier))
                    {
                        result = i;
                        break;
                    }
                }

                if (result != -1)
                {
                    var owner = _properties[result];
                    // The property is destroyed before it is removed from the list and before
                    // OnPropertyRemoved runs, so the hook receives an already destroyed property.
                    owner.Destroy();
                    _properties.RemoveAt(result);

                    OnPropertyRemoved(owner);
                }

                return result;
            }
        }

        /// <summary>
        /// Removes the property with the given descriptor.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        /// <returns>The index at which the property was present.</returns>
        internal int RemoveProperty(BlockPropertyDescriptor descriptor)
        {
            lock (_blockUpdateLock)
            {
                int result = -1;

                for (int i = 0; i < _properties.Count; i++)
                {
                    if (_properties[i].Identifier.Equals(descriptor.Identifier))
                    {
                        result = i;
                        break;
                    }
                }

                if (result != -1)
                {
                    var owner = _properties[result];
                    owner.Destroy();
                    _properties.RemoveAt(result);

                    OnPropertyRemoved(owner);
                }

                return result;
            }
        }

        /// <summary>
        /// Checks if the security token matches the one from this object.
        /// </summary>
        /// <param name="securityToken">The security token.</param>
        /// <returns>true if identical, false otherwise.</returns>
        internal bool CheckSecurityToken(object securityToken)
        {
            // The token is compared by reference only. Only the object held by this block matches.
            return ReferenceEquals(securityToken, _securityToken);
        }

        /// <summary>
        /// Check the security token.
        /// </summary>
        /// <param name="securityToken">The security token.</param>
        /// <returns>
        /// <c>true</c> if the given token is this object, <c>false</c> otherwise.
        /// </returns>
        internal bool CheckSecurityTokenDesignTime(object securityToken)
        {
            // A block created with a null design time identifier accepts a null token here.
            return ReferenceEquals(securityToken, _designTimeBlockIdentifier);
        }

        /// <summary>
        /// Executes the given method synchronously with this (lockable) object.
        /// </summary>
        /// <param name="action">The action.</param>
        internal void ExecuteAtomicaly(Action action)
        {
            lock (_blockUpdateLock)
            {
                action();
            }
        }

        /// <summary>
        /// Fires that a property has changed.
        /// </summary>
        /// <param name="property">The property.</param>
        internal void FirePropertyChanged(RuntimeBlockProperty property)
        {
            // A property belonging to another block is rejected before any hook runs.
            if (this != property.Owner)
            {
                throw new InvalidOperationException("Property owner does not match.");
            }

            lock (_blockUpdateLock)
            {
                OnPropertyChanged(property);
            }

            // The owner model is notified outside the block lock.
            Owner.FirePropertyChanged(property);
        }

        /// <summary>
        /// Fires an event.
        /// </summary>
        /// <param name="portDescriptor">The port descriptor.</param>
        internal void FireEvent(EventOutPortDescriptor portDescriptor)
        {
            lock (_blockUpdateLock)
            {
                var outPort = GetPort(portDescriptor) as RuntimeEventOutPort;
                outPort?.FireEvent();
            }
        }
        #endregion
        /// <summary>
        /// Sets the out port value.
        /// </summary>
        /// <typeparam name="TDesignTimeValueType">The type of the design time value type.</typeparam>
        /// <typeparam name="TRuntimeValueType">The type of the runtime value type.</typeparam>
        /// <param name="descriptor">The descriptor.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentException">Tried to set a value to a port which is not configured as OutPort</exception>
        internal void SetOutPortValue<TDesignTimeValueType, TRuntimeValueType>(DataPortDescriptor<TDesignTimeValueType, TRuntimeValueType> descriptor, TRuntimeValueType value)
        {
            // Bitwise check, so a port that is both In and Out passes.
            if ((descriptor.Direction & PortDirection.Out) != PortDirection.Out)
            {
                throw new ArgumentException("Tried to set a value to a port which is not configured as OutPort");
            }

            var port = GetPort(descriptor);
            // A missing port throws a NullReferenceException here, unlike GetInPortValue, which
            // reports a clear error.
            port.SetValueFromOwner(this, value);
        }

        /// <summary>
        /// Gets the in port value.
        /// </summary>
        /// <typeparam name="TDesignTimeValueType">The type of the design time value type.</typeparam>
        /// <typeparam name="TRuntimeValueType">The type of the runtime value type.</typeparam>
        /// <param name="descriptor">The descriptor.</param>
        /// <param name="waitingForBlocks">The waiting for blocks.</param>
        /// <returns>The In port value.</returns>
        internal TRuntimeValueType GetInPortValue<TDesignTimeValueType, TRuntimeValueType>(DataPortDescriptor<TDesignTimeValueType, TRuntimeValueType> descriptor, out List<RuntimeBlock> waitingForBlocks)
        {
            {
                if ((descriptor.Direction & PortDirection.In) != PortDirection.In)
                {
                    throw new ArgumentException("Tried to get a value from a port which is not configured as InPort");
                }

                var port = GetPort(descriptor);
                if (port == null)
                {
                    throw new ArgumentException("Workflow port do not exists: " + descriptor.Identifier);
                }

                port.GetValue(port, out TRuntimeValueType val, out waitingForBlocks);
                return val;
            }
        }

        /// <summary>
        /// Gets the in port value, without raising an event
        /// </summary>
        /// <typeparam name="TDesignTimeValueType">The type of the design time value type.</typeparam>
        /// <typeparam name="TRuntimeValueType">The type of the runtime value type.</typeparam>
        /// <param name="descriptor">The descriptor.</param>
        /// <returns>The In port value.</returns>
        internal TRuntimeValueType GetCurrentInPortValue<TDesignTimeValueType, TRuntimeValueType>(DataPortDescriptor<TDesignTimeValueType, TRuntimeValueType> descriptor)
        {
            {
                if ((descriptor.Direction & PortDirection.In) != PortDirection.In)
                {
                    throw new ArgumentException("Tried to get a value from a port which is not configured as InPort");
                }

                var port = GetPort(descriptor);
                // There is no null check here, so a missing port throws a NullReferenceException.
                return port.CurrentValue;
            }

        }

        /// <summary>
        /// Requests the abort of the execution.
        /// </summary>
        internal virtual void RequestAbort()
        {
        }

        /// <summary>
        /// Does the special handling when resuming a workflow after pause is requested.
        /// </summary>
        internal virtual void ResumeAfterPause()
        {
            // Block has no previous Run
            var reSchedule = false;

            for (int i = 0; i < Ports.Count; i++)
            {
                var port = Ports[i];

                var attr = (ResumeAfterPauseBehaviorPortAttribute)port.GetAttribute(ResumeAfterPauseBehaviorPortAttribute.AttributeID);
                if (attr != null)
                {
                    // PushPortValue takes precedence, and a port that pushes its value does not
                    // trigger a reschedule through this check.
                    if ((attr.ResumeAfterPauseBehavior & ResumeAfterPauseBehavior.PushPortValue) == ResumeAfterPauseBehavior.PushPortValue)
                    {
                        if (port is RuntimeDataPort de)
                        {
                            de.SetValueFromOwner(this, de.CurrentValue);
                        }
                    }
                    else if ((attr.ResumeAfterPauseBehavior & ResumeAfterPauseBehavior.ScheduleBlock) == ResumeAfterPauseBehavior.ScheduleBlock)
                    {
                        reSchedule = true;
                    }
                }
            }

            if (reSchedule)
            {
                // One schedule for the whole block, however many ports asked for it, and no event
                // is queued.
                Owner.ScheduleBlock(this);
            }
        }

        /// <summary>
        /// Restore the Port interaction setting from a deleted port
        /// </summary>
        /// <param name="removedPort"></param>
        private void RestoreOldPortSettings(RuntimePort removedPort, int index)
        {
            if (removedPort is RuntimeDataPort dataPort)
            {
                var port = (RuntimeDataPort)_ports[index];
                port.CurrentPortMode = dataPort.CurrentPortMode;
                port.ShareAttributesWith(removedPort);
            }
        }

        /// <summary>
        /// Deregisters a ports runtime error event.
        /// </summary>
        /// <param name="port">port to be deregistered</param>
        private void DeRegisterPortRuntimeErrorEvent(RuntimePort port)
        {
            lock (_portsWithRuntimeErrors)
            {
                _portsWithRuntimeErrors.Remove(port);
            }

            port.RuntimeErrorStateChanged -= HandlePortRuntimeErrorStateChanged;
        }

        /// <summary>
        /// Registers a ports runtime error event.
        /// </summary>
        /// <param name="port">port to be registered.</param>
        private void RegisterPortRuntimeErrorEvent(RuntimePort port)
        {
            lock (_portsWithRuntimeErrors)
            {
                // Registration first clears any stale error for the port and unsubscribes before
                // subscribing, so calling it again never attaches the handler twice.
                _portsWithRuntimeErrors.Remove(port);
            }

            port.RuntimeErrorStateChanged -= HandlePortRuntimeErrorStateChanged;
            port.RuntimeErrorStateChanged += HandlePortRuntimeErrorStateChanged;
        }

        #region Private methods

        /// <summary>
        /// Set this block to initalized.
        /// </summary>
        private void SetInitialized()
        {
            // This guards against the notifier firing more than once, which would otherwise stack
            // up periodic event subscriptions.
            if (!Initialized)
            {
                Initialized = true;
                Owner.PeriodicEventOccurred += HandleModelPeriodicEventOccurred;
                OnInitialized();
            }
        }

        /// <summary>
        /// Evaluates the exception.
        /// </summary>
        /// <param name="exception">The exceptions.</param>
        /// <param name="blockType">Type of the block.</param>
        /// <param name="displayName">Name of the block.</param>
        private static void LogRunInternalException(ILog logger, Exception exception, IBlockType blockType,
            string displayName)
        {
            logger.Error("Failed to execute block " + blockType.Identifier
                                              + " '" + displayName + "' : "
                                              + exception.Message, exception);
        }

        /// <summary>
        /// Creates a port uniquely characterized by given port descriptor, identifier and attributes.
        /// </summary>
        /// <param name="descriptor">The port descriptor.</param>
        /// <param name="attributes">The attributes.</param>
        /// <param name="atIndex"></param>
        /// <returns>The newly created port</returns>
        private RuntimePort CreatePort(IPortDescriptor descriptor, IPortAttribute[] attributes, int atIndex)
        {
            var newPort = ((PortDescriptor)descriptor).CreateRuntimePort(this, attributes);

            if (atIndex < 0 || atIndex >= _ports.Count)
            {
                _ports.Add(newPort);
            }
            else
            {
                _ports.Insert(atIndex, newPort);
            }

            OnPortCreated(newPort);

            return newPort;
        }

        /// <summary>
        /// Determines whether a property with the given identifier exist in the current list of properties.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <returns>True if a property was found, false otherwise.</returns>
        private bool PropertyExists(string identifier)
        {
            bool result = false;

            for (int i = 0; i < _properties.Count; i++)
            {
                if (_properties[i].Identifier == identifier)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Determines whether a port with the given identifier exist in the current list of ports.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <returns>True if a port was found, false otherwise.</returns>
        private bool PortExists(string identifier)
        {
            bool result = false;

            for (int i = 0; i < _ports.Count; i++)
            {
                if (_ports[i].Identifier == identifier)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        #endregion Private methods

        #region Event handling

        /// <summary>
        /// Handles the model update end event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void HandleOwnerModelUpdated(object sender, EventArgs e)
        {
            OnModelUpdateEnded();
        }

        /// <summary>
        /// Handles the model periodic event occurred event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventTimeInMicros">The event time.</param>
        private void HandleModelPeriodicEventOccurred(object sender, long eventTimeInMicros)
        {
            lock (_blockUpdateLock)
            {
                // Doesnt trigger in design time or if in transaction
                if (TransActionInProgress)
                {
                    return;
                }
            }

            // A destroyed or disabled block ignores the tick.
            if (Enabled && !_isDestroyed)
            {
                OnTimerElapsed(eventTimeInMicros);
            }
        }

        #endregion Event handling
    }
    // @endcond
}
