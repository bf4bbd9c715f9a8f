using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Torverex.Contracts.Internal.EventArgs;
using log4net;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;
using SympholightCore.Workflow.Persistence;

namespace SympholightCore.Workflow.Model
{
    /// <summary>
    /// This class is all about block properties and ports. When a new block is associated
    /// with a workflow it automatically adds a set of ports depending on the number of
    /// port descriptors associated with a block type.
    /// </summary>
    public abstract class DesignTimeBlock : IDesignTimeBlock, IBlockChangeNotificationTarget
    {
        #region [data member]
        
        protected readonly ILog _notifier =
                    LogManager.GetLogger("Notify", "Workflow Designer");

	    private readonly List<IDesignTimeInterchangeableInput> _interchangeableInputs;

        private readonly List<IDesignTimePort> _ports;

        private readonly List<IDesignTimeBlockProperty> _properties;

        protected bool _isDestroyed;
      
        private string _targetDisplayName;
        
        private string _displayName;

        private string _identifier;

        private string _targetId;

        private string _hardwareId;
        
        private double _x;

        private double _y;

        private bool _isTargetValid;

        private WorkflowScheduleModes _scheduleMode;

        private Guid _collaborationInstance;

        private bool _isValid;

        private bool _calculationFailed;
        
		#endregion

	    public object SecurityToken { get; } = new object();

        /// <summary>
        /// Construct a new instance. You will probably not use this within your own block
        /// implementations. The constructor will be called by the framework.
        /// </summary>
        protected DesignTimeBlock(IDesignTimeWorkflowModel owner, IBlockType type,
                                  double posX, double posY, Guid tabView, Guid blockId,
                                  WorkflowScheduleModes scheduleMode, Guid scheduleInstance,
                                  double connectorNameMinWidth = 80)
            : this(owner, type, null, posX, posY, tabView, blockId, scheduleMode, scheduleInstance,
                   connectorNameMinWidth)
        {

        }

        protected DesignTimeBlock(IDesignTimeWorkflowModel owner, IBlockType type, string targetId,
                                  double posX, double posY, Guid tabView, Guid blockId, 
                                  WorkflowScheduleModes scheduleMode, Guid scheduleInstance, 
                                  double connectorNameMinWidth = 80)
            : this(owner, type, targetId, null, posX, posY, tabView, blockId, scheduleMode, 
                   scheduleInstance, connectorNameMinWidth)
        {

        }

        protected DesignTimeBlock(IDesignTimeWorkflowModel owner, IBlockType type, string targetId,
                                  string hardwareId, double posX, double posY, Guid tabView, 
                                  Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, 
                                  double connectorNameMinWidth = 80)
        {
            // Field setup runs before the TargetId and HardwareId setters. Those setters call
            // ChangeProperty, which reads Owner.SilentUpdate, and TargetId also calls
            // Owner.UnuseTargetInstance and UseTargetInstance, so Owner and Type must already be
            // assigned.
            Id = blockId;
            Owner = owner;
            Type = type;
            _scheduleMode = scheduleMode;
            _collaborationInstance = scheduleInstance;
            ConnectorNameMinWidth = connectorNameMinWidth;

            // Ports are created from the type's descriptors, one design-time port per descriptor
            // and in descriptor order. Only data ports are subscribed to DataTypeChanged, because
            // other port kinds have no data type to follow.
            _ports = CreateDesignTimePorts(type.Ports);
            for (var i = 0; i < _ports.Count; ++i)
            {
                var port = _ports[i] as IDesignTimeDataPort;
                if (port != null)
                {
                    port.DataTypeChanged += HandleDataPortDataTypeChanged;
                }
            }

            // Ports, Properties and InterchangeableInputs are read-only wrappers over the live
            // lists. Later edits made through SetPorts, AddPorts and similar methods show through
            // the same wrapper instance without it being reassigned.
            Ports = _ports.AsReadOnly();

            _properties = CreateDesignTimeProperties(type.Properties);
            Properties = _properties.AsReadOnly();

            // At construction _targetId is still null. Assigning a non-null id here therefore
            // registers the target with the owner through UseTargetInstance, while assigning null
            // changes nothing and registers nothing.
            TargetId = targetId;
            HardwareId = hardwareId;
            // Both validity flags start as true and are assigned directly rather than through
            // their setters, so no IsValidChanged or IsTargetValidChanged event is raised at
            // construction.
            _isTargetValid = true;
            _isValid = true;

            // An input starts with its descriptor's InitialType. Only inputs that currently hold a
            // port get a DataTypeChanged subscription here. When the content type changes later,
            // NotifyInterchangeableInputTypeChanging and NotifyInterchangeableInputTypeChanged
            // move that subscription.
            _interchangeableInputs = CreateDesignTimeInterchangableInputs(type.InterchangeableInputs);
            for (var i = 0; i < _interchangeableInputs.Count; ++i)
            {
                var input = _interchangeableInputs[i];
                if(input.CurrentContentType == InterchangeableInputType.Port)
                {
                    // This is a hard cast, so content of type Port is required to be an
                    // IDesignTimeDataPort. Any other port kind throws InvalidCastException during
                    // construction.
                    var port = (IDesignTimeDataPort)input.CurrentContent;
                    port.DataTypeChanged += HandleDataPortDataTypeChanged;
                }
            }
            InterchangeableInputs = _interchangeableInputs.AsReadOnly();

            // X and Y go through their setters, so a negative start position is clamped to 0.
            // Because the backing fields start at 0, a nonzero position also sets Owner.IsDirty to
            // true.
            X = posX;
            Y = posY;
            // DisplayName and Identifier default to the type's values. Setting DisplayName also
            // marks the owner dirty.
            DisplayName = type.DisplayName;
            Identifier = type.Identifier;
            ShowTab = tabView;

            // Every block stays subscribed to the owner's sibling notifications until Destroy
            // removes the handler. A block that is never destroyed is kept alive by that
            // subscription.
            owner.SiblingsForTargetChanged += HandleDesignTimeWorkflowModelSiblingsForTargetChanged;
        }

        #region [delegates]

        public event EventHandler<ValueChangedEventArgs<bool>> CalculationFailedChanged;
        public event EventHandler<ValueChangedEventArgs<string>> DisplayNameChanged;
        public event EventHandler<ValueChangedEventArgs<WorkflowScheduleModes>> ScheduleModeChanged;
        public event EventHandler<ValueChangedEventArgs<string>> IdentifierChanged;
        public event EventHandler<ValueChangedEventArgs<string>> TargetIdChanged;
        public event EventHandler<ValueChangedEventArgs<string>> HardwareIdChanged;
        public event EventHandler<ValueChangedEventArgs<string>> TargetDisplayNameChanged;
        public event EventHandler<ValueChangedEventArgs<Guid>> CollaborationInstanceChanged;
        public event EventHandler<ValueChangedEventArgs<bool>> IsValidChanged;
        public event EventHandler<ValueChangedEventArgs<bool>> IsTargetValidChanged;
        public event EventHandler<ValueChangedEventArgs<double>> BlockPositionXChanged;
        public event EventHandler<ValueChangedEventArgs<double>> BlockPositionYChanged;
        public event NotifyCollectionChangedEventHandler PortsChanged;
        public event NotifyCollectionChangedEventHandler PropertiesChanged;
        public event NotifyCollectionChangedEventHandler InterchangeableInputsChanged;

        public event EventHandler<ValueChangedEventArgs<bool>> UpdateTransactionChanged;
        #endregion

        #region [properties]

        #region public

        /// <summary>
        /// The name of the target instance this block is bound to. May be <code>null</code>
        /// if it isn't bound to a target instance.
        /// </summary>
        public string TargetDisplayName
        {
            get { return _targetDisplayName; }
            set
            {
                // The inequality check runs before ChangeProperty. As a result, the call below
                // receives the value that has already been stored, and OnTargetDisplayNameChanged
                // is passed the new value as both arguments.
                if (value != _targetDisplayName)
                {
                    ChangeProperty(ref _targetDisplayName, TargetDisplayNameChanged, value);
                    OnTargetDisplayNameChanged(_targetDisplayName, value);
                }
            }
        }

        public WorkflowScheduleModes ScheduleMode
        {
            get { return _scheduleMode; }
            set
            {
                if (value != _scheduleMode)
                {
                    ChangeProperty(ref _scheduleMode, ScheduleModeChanged, value);
                }
            }
        }

        public Guid CollaborationInstance
        {
            get { return _collaborationInstance; }
            set
            {
                if (value != _collaborationInstance)
                {
                    ChangeProperty(ref _collaborationInstance, CollaborationInstanceChanged, value);
                }
            }
        }

        /// <inheritdoc cref="IDesignTimeBlock.DisplayName"/>
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                if (value != _displayName)
                {
                    ChangeProperty(ref _displayName, DisplayNameChanged, value);
                    // Only a real change to DisplayName, X or Y marks the owner dirty. The other
                    // setters raise their events but leave IsDirty unchanged.
                    Owner.IsDirty = true;
                }
            }
        }

        public string Identifier
        {
            get { return _identifier; }
            set
            {
                if (value != _identifier)
                {
                    ChangeProperty(ref _identifier, IdentifierChanged, value);
                }
            }
        }

        /// <inheritdoc cref="IDesignTimeBlock.TargetId"/>
        public string TargetId
        {
            get { return _targetId; }
            set
            {
                if (value != _targetId)
                {
                    // Order matters here. OnTargetIdChanging sees the old id still in place. The
                    // owner releases the old target before the field changes and reserves the new
                    // one afterwards. OnTargetIdChanged runs last, once the new state is complete.
                    // Either id may be null, and the same calls are made with null.
                    var oldTargetId = _targetId;
                    OnTargetIdChanging(oldTargetId, value);
                    Owner.UnuseTargetInstance(Type, _targetId);
                    
					ChangeProperty(ref _targetId, TargetIdChanged, value);

                    Owner.UseTargetInstance(Type, _targetId);

                    OnTargetIdChanged(oldTargetId, value);
                }
            }
        }

        public string HardwareId
        {
            get { return _hardwareId; }
            set
            {
                if (value != _hardwareId)
                {
                    ChangeProperty(ref _hardwareId, HardwareIdChanged, value);
                }
            }
        }

        public bool IsValid
        {
            get { return _isValid; }
            protected set
            {
                if (value != _isValid)
                {
                    ChangeProperty(ref _isValid, IsValidChanged, value);
                }
            }
        }

        public bool IsTargetValid
        {
            get { return _isTargetValid; }
            set
            {
                if (value != _isTargetValid)
                {
                    ChangeProperty(ref _isTargetValid, IsTargetValidChanged, value);
                }
            }
        }

        public double ConnectorNameMinWidth { get; }

        /// <inheritdoc cref="IDesignTimeBlock.X"/>
        public double X
        {
            get { return _x; }
            set
            {
                // Negative coordinates are clamped to 0 before the comparison. For example, with X
                // already at 0, setting it to -15 stores 0, raises no event and leaves the owner
                // clean.
                if (value < 0)
                {
                    value = 0;
                }

                // This uses double.Equals rather than ==, so NaN counts as equal to NaN and
                // assigning NaN twice raises the event only once. Note that NaN passes through the
                // value < 0 test unclamped.
                if (!value.Equals(_x))
                {
                    ChangeProperty(ref _x, BlockPositionXChanged, value);
                    Owner.IsDirty = true;
                }
            }
        }

        /// <inheritdoc cref="IDesignTimeBlock.Y"/>
        public double Y
        {
            get { return _y; }
            set
            {
                if (value < 0)
                {
                    value = 0;
                }

                if (!value.Equals(_y))
                {
                    ChangeProperty(ref _y, BlockPositionYChanged, value);
                    Owner.IsDirty = true;
                }
            }
        }

        /// <inheritdoc cref="IDesignTimeBlock.Id"/>
        public Guid Id { get; }

        /// <inheritdoc cref="IDesignTimeBlock.Owner"/>
        public IDesignTimeWorkflowModel Owner { get; }

		/// <inheritdoc cref="IDesignTimeBlock.Type"/>
		public IBlockType Type { get; }

        /// <inheritdoc cref="IDesignTimeBlock.Ports"/>
        public ReadOnlyCollection<IDesignTimePort> Ports { get; }

        /// <inheritdoc cref="IDesignTimeBlock.Properties"/>
	    public ReadOnlyCollection<IDesignTimeBlockProperty> Properties { get; }

		/// <inheritdoc cref="IDesignTimeBlock.InterchangeableInputs"/>
		public ReadOnlyCollection<IDesignTimeInterchangeableInput> InterchangeableInputs { get; }

		/// <inheritdoc cref="IDesignTimeBlock.ShowTab"/>
		public Guid ShowTab { get; set; }

        /// <summary>
        /// IsLoading is true only while LoadPersistentBlock is running, and the finally block
        /// resets it even when loading returns early or throws.
        /// </summary>
        public bool IsLoading { get; private set; }

        /// <summary>
        /// Indicates whether this block failed during calculation.
        /// </summary>
        public bool CalculationFailed
        {
            get { return _calculationFailed; }
            set
            {
                if (_calculationFailed != value)
                {
                    ChangeProperty(ref _calculationFailed, CalculationFailedChanged, value);
                }
            }
        }

        /// <summary>
        /// IsUpdating only reflects the most recent BeginUpdate or EndUpdate call. Calls are not
        /// counted, so nesting two BeginUpdate calls is ended by a single EndUpdate.
        /// </summary>
        protected bool IsUpdating { get; private set; }

        #endregion

        #endregion

        #region [methods]

        #region public

        /// <summary>
        /// Load a block from its persistent representation.
        /// </summary>
        /// <param name="source"> Specify the persistent representation to load from. </param>
        /// <param name="logTarget"> Specify the logTarget to log to. May be <code>null</code>, in
        ///        this case the workflow logTarget of our owner is used.</param>
        /// <param name="withoutTargetId">Specify whether the target indicator should not be loaded.</param>
        public bool LoadPersistentBlock(IPersistentWorkflowBlock source, ILog logTarget = null, bool withoutTargetId = false)
        {
            // Loading proceeds in a fixed order: the pre-load hook, then display name and
            // identifier, then properties, then interchangeable inputs, then ports, then
            // OnBlockLoaded, and finally any ports that the hooks created during loading. Any
            // failure returns false and leaves whatever was loaded up to that point.
            if (_isDestroyed)
            {
                throw new InvalidOperationException("Block is destroyed");
            }

            if (logTarget == null)
            {
                // When no log target is passed, the owner's workflow log is used.
                logTarget = Owner.Log;
            }

            IsLoading = true;
            try
            {
                // A failure in the pre-load hook is logged and returned as false rather than
                // rethrown. It is the only exception in this method that is caught.
                OnPreBlockLoading(source);
            }
            catch (Exception exc)
            {
                logTarget.Error(string.Format("Unable to load block. Type: '{0}' Name: '{1}' Id: '{2}'. " +
                                              "Block loading preparation failed: {3}",
                    source.Type, (!string.IsNullOrEmpty(source.DisplayName) ? source.DisplayName : Type.DisplayName),
                    Id, exc.Message), exc);
                IsLoading = false;
                return false;
            }

            try
            {
                // An empty or null saved name falls back to the type's display name.
                DisplayName = !string.IsNullOrEmpty(source.DisplayName)
                                  ? source.DisplayName
                                  : Type.DisplayName;

                // The saved type string replaces the identifier that was taken from the block type
                // in the constructor.
                Identifier = source.Type;

                #region load properties

                // Properties are matched by identifier, visiting every pair of current and saved
                // properties. If the saved data holds the same identifier twice, the property is
                // loaded twice and the later entry wins.
                for (int i = 0; i < Properties.Count; i++)
                {
                    for (int j = 0; j < source.Properties.Count; j++)
                    {
                        if (Properties[i].Identifier == source.Properties[j].Identifier)
                        {
                            // When withoutTargetId is set, the saved target id property is
                            // skipped, so the block keeps the target it already has.
                            if (withoutTargetId &&
                                ReferenceEquals(Properties[i].Descriptor, TargetBasedBlock.TargetId))
                            {
                                continue;
                            }

                            IPersistentWorkflowProperty workflowProp = source.Properties[j];
                            
                            // The property is looked up again by identifier, and the lookup also
                            // covers interchangeable-input properties. If no property is found,
                            // the whole load fails rather than just skipping this entry.
                            IDesignTimeBlockProperty property = FindPropertyByIdentifier(workflowProp.Identifier);
                            
                            if (property == null)
                            {
                                logTarget.Error(
                                    string.Format(
                                        "Unable to read property '{0}'. Could not find it in block id: {1}.",
                                        workflowProp.Identifier, Id));
                                return false;
                            }

                            #region Skip serialization for some properties

                            // Properties that carry the not-serializable attribute are matched but
                            // never loaded, so they keep their current design-time value.
                            if (property.Descriptor.HasAttribute(BlockPropertyPropertyNotSerializableAttribute.AttributeID))
                            {
                                continue;
                            } 
                            #endregion

                            #region validate value type

                            // When the saved value type differs from the current one, the property
                            // is switched to the matching type offered by its descriptor before
                            // the value is loaded. If no such type exists, the load fails.
                            if (workflowProp.ValueType != property.CurrentDataType.Name)
                            {
                                bool foundDataType = false;

                                if (property.Descriptor.DataTypes != null)
                                {
                                    for (int y = 0; y < property.Descriptor.DataTypes.Length; y++)
                                    {
                                        if (property.Descriptor.DataTypes[y].Name == workflowProp.ValueType)
                                        {
                                            foundDataType = true;
                                            property.CurrentDataType = property.Descriptor.DataTypes[y];
                                            // Changing CurrentDataType can cause the property
                                            // object to be replaced, for example through
                                            // SetPropertyDataType, so the reference is fetched
                                            // again to load into the current instance.
                                            property = FindPropertyByIdentifier(workflowProp.Identifier);
                                            break;
                                        }
                                    }
                                }

                                if (!foundDataType)
                                {
                                    logTarget.ErrorFormat(string.Format(
                                        @"Invalid value type for property '{0}' from block id: {1}. Type was: '{2}', expected Type: '{3}'",
                                        property.DisplayName, Id,
                                        workflowProp.ValueType, property.CurrentDataType.Name));
                                    return false;
                                }
                            } 

                            #endregion

                            bool overrideResult;
                            // When the override hook returns true, its success flag decides
                            // whether loading continues: a true flag goes on to OnPropertyLoaded,
                            // a false flag fails the load. When the hook returns false, the
                            // default LoadPersistentValue path is used. The base hook always
                            // returns false.
                            if (OnOverridePropertyLoading(workflowProp, property, out overrideResult))
                            {
                                if (overrideResult)
                                {
                                    OnPropertyLoaded(property, workflowProp);
                                    continue;
                                }

                                logTarget.Error(string.Format(
                                    "Unable to override property '{0}' from block id: {1}.",
                                    workflowProp.Identifier, Id));
                                return false;
                            }

                            if (!property.LoadPersistentValue(workflowProp))
                            {
                                logTarget.Error(string.Format(
                                    "Unable to load property '{0}' from block id: {1}.",
                                    workflowProp.Identifier, Id));
                                return false;
                            }
                            
                            OnPropertyLoaded(property, workflowProp);
                        }
                    }
                }

                // This hook receives the full saved property list, including entries that matched
                // no property or were skipped.
                OnPropertiesLoaded(source.Properties);

                #endregion

                #region load interchangeable inputs

                // The inputs are copied so that the snapshot's order is fixed while the inputs
                // load. Loading may change an input's content, and the snapshot is then reassigned
                // in full.
                var interchangeableInputsSnapshot = new List<IDesignTimeInterchangeableInput>(InterchangeableInputs);

                for (var i = 0; i < interchangeableInputsSnapshot.Count; i++)
                {
                    var inputSnapshot = interchangeableInputsSnapshot[i];
                    IPersistentWorkflowInterchangeableInput persistentInput = null;

                    for (var j = 0; j < source.InterchangeableInputs.Count; j++)
                    {
                        var persistentInputSnapshot = source.InterchangeableInputs[j];
                        // A saved input is identified by its port's identifier when it has a port,
                        // and otherwise by its property's identifier. An entry with neither throws
                        // NullReferenceException.
                        var id = persistentInputSnapshot.Port != null
                                     ? persistentInputSnapshot.Port.Identifier
                                     : persistentInputSnapshot.Property.Identifier;

                        if (inputSnapshot.Identifier == id)
                        {
                            persistentInput = source.InterchangeableInputs[j];
                            break;
                        }
                    }

                    // Note: This is not an error, since internal ACTIONS are not supposed to be persisted
                    //       but in here they will be created e.g. when you don't persist a source and therefor
                    //       left dangly ACTION ports are supposed to be created
                    if (persistentInput == null)
                    {
                        continue;
                    }

                    // The block passes itself to the input while loading, so the input can report
                    // content-type changes back to it.
                    if (!interchangeableInputsSnapshot[i].LoadPersistentInput(persistentInput, this, logTarget))
                    {
                        logTarget.Error(string.Format("Unable load block. Type: '{0}' Name: '{1}' Id: '{2}'. " +
                                                      "Block interchangeable input loading failed.",
                            Identifier, DisplayName, Id));
                        return false;
                    }
                }

                // forceUpdate is true so that the reassignment runs even though the same input
                // instances are passed. That refreshes the DataTypeChanged subscriptions to follow
                // any content that changed during loading, and raises a Replace event unless the
                // owner is silent.
                SetInterchangeableInputs(interchangeableInputsSnapshot, true);
                OnInterchangeableInputsLoaded(source.InterchangeableInputs);
                #endregion

                #region load ports

                // This records which ports existed before the load hooks ran. Any port added later
                // by OnPortsLoaded or OnBlockLoaded is loaded in the second pass below.
                HashSet<IDesignTimePort> portsSnapshot = new HashSet<IDesignTimePort>();
                
                for (int i = 0; i < Ports.Count; i++)
                {
                    IDesignTimePort port = Ports[i];
                    IPersistentWorkflowPort persistentPort = null;
                    
                    portsSnapshot.Add(port);
                    
                    for (int j = 0; j < source.Ports.Count; j++)
                    {
                        if (port.Identifier == source.Ports[j].Identifier)
                        {
                            persistentPort = source.Ports[j];
                            break;
                        }
                    }
                    
                    // Note: This is not an error, since the block forgot to create the port
                    //       In these case the dangly connection would be lost anyway, since
                    //       the corresponding port descriptor is missing.
                    if (persistentPort == null)
                    {
                        continue;
                    }

                    // A saved port that fails to load fails the whole block load. This differs
                    // from ports added later, whose failures are only logged as warnings.
                    if (!port.LoadPersistentPort(persistentPort, logTarget))
                    {
                        logTarget.Error(string.Format("Unable load block. Type: '{0}' Name: '{1}' Id: '{2}'. " +
                                                      "Loading port '{3}' failed.",
                            Identifier, DisplayName, Id, port.DisplayName));
                        return false;
                    }
                }
                
                OnPortsLoaded(source.Ports);
                
                #endregion
                
                OnBlockLoaded();
                
                // The second pass only runs when the port count grew. If the hooks remove some
                // ports while adding the same number of new ones, the count does not grow and the
                // new ports are not loaded.
                if (Ports.Count > portsSnapshot.Count)
                {
                    for (int i = 0; i < Ports.Count; i++)
                    {
                        IDesignTimePort port = Ports[i];
                        
                        if (!portsSnapshot.Contains(port))
                        {
                            IPersistentWorkflowPort persistentPort = null;
                        
                            for (int j = 0; j < source.Ports.Count; j++)
                            {
                                if (port.Identifier == source.Ports[j].Identifier)
                                {
                                    persistentPort = source.Ports[j];
                                    break;
                                }
                            }
                            
                            // When no saved port matches, only a warning is logged, and
                            // LoadPersistentPort is still called with null.
                            if (persistentPort == null)
                            {
                                logTarget.Warn(string.Format("Unable load block. Type: '{0}' Name: '{1}' Id: '{2}'. " +
                                                             "Loading newly created port '{3}' failed. No matching persistent representation found.",
                                    Identifier, DisplayName, Id, port.DisplayName));
                            }
                            
                            if (!port.LoadPersistentPort(persistentPort, logTarget))
                            {
                                logTarget.Warn(string.Format("Error loading block. Type: '{0}' Name: '{1}' Id: '{2}'. " +
                                                             "Loading newly created port '{3}' failed.",
                                    Identifier, DisplayName, Id, port.DisplayName));
                            }
                        }
                    }
                }

                return true;
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <inheritdoc cref="IDesignTimeBlock.GetProperty"/>
        public IDesignTimeBlockProperty GetProperty(BlockPropertyDescriptor descriptor)
        {
            if (_isDestroyed)
            {
                throw new InvalidOperationException("Block is destroyed");
            }

            // Properties are compared using Descriptor.Equals. Only the fixed property list is
            // searched; interchangeable-input properties are not. The result is null when nothing
            // matches.
            IDesignTimeBlockProperty foundProperty = null;

            for (int i = 0; i < _properties.Count; i++)
            {
                if (_properties[i].Descriptor.Equals(descriptor))
                {
                    foundProperty = _properties[i];
                    break;
                }
            }

            return foundProperty;
        }

        /// <inheritdoc cref="IDesignTimeBlock.GetProperty{TDesignTimeValueType,TRuntimeValueType}"/>
        public IDesignTimeBlockProperty<TDesignTimeValueType> GetProperty<TDesignTimeValueType, TRuntimeValueType>(
            BlockPropertyDescriptor<TDesignTimeValueType, TRuntimeValueType> descriptor)
        {
            if (_isDestroyed)
            {
                throw new InvalidOperationException("Block is destroyed");
            }

            // The as cast returns null if the property found has a different design-time value
            // type than the one requested.
            return GetProperty((BlockPropertyDescriptor)descriptor) as IDesignTimeBlockProperty<TDesignTimeValueType>;
        }

        /// <inheritdoc cref="IDesignTimeBlock.GetPropertyValue{TDesignTimeValueType,TRuntimeValueType}"/>
        public TDesignTimeValueType GetPropertyValue<TDesignTimeValueType, TRuntimeValueType>(
            BlockPropertyDescriptor<TDesignTimeValueType, TRuntimeValueType> descriptor)
        {
            if (_isDestroyed)
            {
                throw new InvalidOperationException("Block is destroyed");
            }

            var property = GetProperty(descriptor);
            // A missing property throws ArgumentException here, whereas GetProperty returns null
            // in the same case.
            if (property == null)
            {
                throw new ArgumentException("The given property was not found.");
            }

            return property.Value;
        }

        /// <inheritdoc cref="IDesignTimeBlock.SetPropertyValue{TDesignTimeValueType,TRuntimeValueType}"/>
        public void SetPropertyValue<TDesignTimeValueType, TRuntimeValueType>(
            BlockPropertyDescriptor<TDesignTimeValueType, TRuntimeValueType> descriptor,
            TDesignTimeValueType value)
        {
            if (_isDestroyed)
            {
                throw new InvalidOperationException("Block is destroyed");
            }

            var property = GetProperty(descriptor);

            if (property == null)
            {
                throw new ArgumentException("The given property was not found.");
            }
            property.Value = value;
        }

        /// <inheritdoc cref="IDesignTimeBlock.FindPortByIdentifier(string)"/>
        public IDesignTimePort FindPortByIdentifier(string identifier)
        {
             int portIndex;
             return FindPortByIdentifier(identifier, out portIndex);
        }

        /// <inheritdoc cref="IDesignTimeBlock.FindPortByIdentifier(string,out int)"/>
        public IDesignTimePort FindPortByIdentifier(string identifier, out int portIndex)
        {
            if (_isDestroyed)
            {
                throw new InvalidOperationException("Block is destroyed");
            }

            // portIndex is set only when the port is found inside an interchangeable input, where
            // it is that input's index. A match in the fixed port list leaves it at -1.
            portIndex = -1;
            IDesignTimePort port = null;

            for (int i = 0; i < Ports.Count; i++)
            {
                IDesignTimePort p = Ports[i];
                // Fixed ports are searched first, so a fixed port shadows an interchangeable input
                // that has the same identifier.
                if (p.Identifier == identifier)
                {
                    port = p;
                    break;
                }
            }

            if (port == null)
            {
                for (var i = 0; i < InterchangeableInputs.Count; i++)
                {
                    IDesignTimeInterchangeableInput input = InterchangeableInputs[i];
                    if (input.CurrentContentType == InterchangeableInputType.Port)
                    {
                        if (input.Identifier == identifier)
                        {
                            var p = (IDesignTimePort)input.CurrentContent;
                            port = p;
                            portIndex = i;
                            break;
                        }
                    }
                }
            }

            return port;
        }

        public IDesignTimeBlockProperty FindPropertyByIdentifier(string identifier, out int foundPropertyIndex, out int foundInterchangeableIndex)
        {
            if (_isDestroyed)
            {
                throw new InvalidOperationException("Block is destroyed");
            }

            foundPropertyIndex = -1;
            foundInterchangeableIndex = -1;
            IDesignTimeBlockProperty property = null;

            for (int i = 0; i < _properties.Count; i++)
            {
                // The identifier is compared through the descriptor using Equals. This throws if a
                // descriptor's identifier is null.
                if (_properties[i].Descriptor.Identifier.Equals(identifier))
                {
                    property = _properties[i];
                    // At most one of the two indexes is set: the property index for a fixed
                    // property, or the input index for an input that currently holds a property.
                    foundPropertyIndex = i;
                    break;
                }
            }

            if (property == null)
            {
                for (var i = 0; i < InterchangeableInputs.Count; i++)
                {
                    var input = InterchangeableInputs[i];
                    if (input.CurrentContentType == InterchangeableInputType.Property)
                    {
                        if (input.Identifier == identifier)
                        {
                            var prop = (IDesignTimeBlockProperty)input.CurrentContent;
                            property = prop;
                            foundInterchangeableIndex = i;
                            break;
                        }
                    }
                }
            }

            return property;
        }

        public IDesignTimeBlockProperty FindPropertyByIdentifier(string identifier)
        {
            int foundPropertyIndex;
            int foundInterchangeableIndex;
            return FindPropertyByIdentifier(identifier, out foundPropertyIndex, out foundInterchangeableIndex);
        }

        /// <inheritdoc cref="IDesignTimeBlock.FindInputByIdentifier(string)"/>
        public IDesignTimeInterchangeableInput FindInputByIdentifier(string identifier)
        {
            int index;
            return FindInputByIdentifier(identifier, out index);
        }

        /// <inheritdoc cref="IDesignTimeBlock.FindInputByIdentifier(string,out int)"/>
        public IDesignTimeInterchangeableInput FindInputByIdentifier(string identifier, out int index)
        {
            if (_isDestroyed)
            {
                throw new InvalidOperationException("Block is destroyed");
            }

            index = -1;
            IDesignTimeInterchangeableInput foundInput = null;

            for (int i = 0; i < InterchangeableInputs.Count; i++)
            {
                IDesignTimeInterchangeableInput input = InterchangeableInputs[i];
                // This search looks at all inputs whatever their current content type. On
                // duplicate identifiers the first match is returned.
                if (input.Identifier == identifier)
                {
                    foundInput = input;
                    index = i;
                    break;
                }
            }

            return foundInput;
        }
        
        /// <inheritdoc cref="IDesignTimeBlock.GetPort"/>
        public IDesignTimePort GetPort(IPortDescriptor descriptor)
        {
            if (_isDestroyed)
            {
                throw new InvalidOperationException("Block is destroyed");
            }

            IDesignTimePort foundPort = null;

            for (int i = 0; i < Ports.Count; i++)
            {
                IDesignTimePort p = Ports[i];
                // Ports are matched by descriptor reference, not by identifier. After that, inputs
                // whose current content is a port are searched as well.
                if (ReferenceEquals(p.PortDescriptor, descriptor))
                {
                    foundPort = p;
                    break;
                }
            }

            if (foundPort == null)
            {
                for (var i = 0; i < InterchangeableInputs.Count; i++)
                {
                    IDesignTimeInterchangeableInput input = InterchangeableInputs[i];
                    if (input.CurrentContentType == InterchangeableInputType.Port)
                    {
                        var p = (IDesignTimePort)input.CurrentContent;
                        if (ReferenceEquals(p.PortDescriptor, descriptor))
                        {
                            foundPort = p;
                            break;
                        }
                    }
                }
            }

            return foundPort;
        }

		/// <inheritdoc cref="IDesignTimeBlock.GetInput"/>
		public IDesignTimeInterchangeableInput GetInput(InterchangeableInputDescriptor descriptor)
		{
			if (_isDestroyed)
			{
				throw new InvalidOperationException("Block is destroyed");
			}

			IDesignTimeInterchangeableInput foundInput = null;

			// There is no break here, so with duplicate descriptors the last match is returned.
			for (int i = 0; i < _interchangeableInputs.Count; i++)
			{
				if (_interchangeableInputs[i].InputDescriptor.Equals(descriptor))
				{
					foundInput = _interchangeableInputs[i];
				}
			}

			return foundInput;
		}

        /// <inheritdoc cref="IDesignTimeBlock.OverrideSavedPropertyValue"/>
        public virtual void OverrideSavedPropertyValue(IDesignTimeBlockProperty property, ref string savedValue)
        {
        }

        /// <inheritdoc cref="IDesignTimeBlock.OnParentModelLoaded"/>
        public virtual void OnParentModelLoaded()
        {
        }

        public void BeginUpdate()
        {
            // Subscribers receive the pair (false, true). EndUpdate sends (true, false) regardless
            // of whether BeginUpdate was called first.
            IsUpdating = true;
            if (UpdateTransactionChanged != null)
            {
                UpdateTransactionChanged(this, new ValueChangedEventArgs<bool>(!IsUpdating, IsUpdating));
            }
        }

        public void EndUpdate()
        {
            IsUpdating = false;
            if (UpdateTransactionChanged != null)
            {
                UpdateTransactionChanged(this, new ValueChangedEventArgs<bool>(!IsUpdating, IsUpdating));
            }
        }

        /// <summary>
        /// Set the data type of a given property or interchangeable input property.
        /// </summary>
        /// <param name="newDataType"></param>
        /// <param name="property"></param>
        public void SetPropertyDataType(IDesignTimeBlockProperty property, IBlockDataType newDataType)
        {
            if (_isDestroyed)
            {
                throw new InvalidOperationException("Block is destroyed");
            }

            // The property is first looked up by reference and then by identifier, because the
            // caller may be holding a stale instance. The input lookup only matches by reference.
            int propertyIndex = _properties.IndexOf(property);
            if (propertyIndex < 0)
            {
                propertyIndex = _properties.FindIndex(i => i.Identifier == property.Identifier);
            }

            int interchangeableIndex =
                _interchangeableInputs.FindIndex(i => ReferenceEquals(i.CurrentContent, property));

			// This cast requires newDataType to implement IBlockDataTypeInternal. A null
			// descriptor means the type does not fit this property, and the call does nothing.
			BlockPropertyDescriptor newDescriptor = ((IBlockDataTypeInternal)newDataType).CreateSuitableDescriptor
				(property.Descriptor);
            if (newDescriptor != null)
            {
                if (propertyIndex != -1)
                {
                    IDesignTimeBlockProperty oldProperty = _properties[propertyIndex];

                    // A new property instance replaces the old one and only its display name is
                    // copied over. The value is not carried across, and anyone holding the old
                    // instance keeps a detached property.
                    var newProp = newDescriptor.CreateDesignTimeInstance(this);
                    newProp.DisplayName = oldProperty.DisplayName;
                    _properties[propertyIndex] = newProp;
                    OnPropertyDataTypeChanged(newProp);

	                if (PropertiesChanged != null)
	                {
		                PropertiesChanged(this,
		                    new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace,
																 _properties[propertyIndex], oldProperty));
	                }
                }
                else if (interchangeableIndex != -1)
                {
                    IDesignTimeInterchangeableInput input = _interchangeableInputs[interchangeableIndex];

                    // A new input is built from a descriptor that keeps the port descriptor and
                    // content type but uses the new property descriptor. The old input is not
                    // disconnected, and no port subscription is moved.
                    var newInputDescriptor = new InterchangeableInputDescriptor(input.InputDescriptor.PortDescriptor,
                                                                                newDescriptor,
                                                                                input.CurrentContentType);
                    IDesignTimeInterchangeableInput newInput =
                        newInputDescriptor.CreateDesignTimeInterchangeableInput(this, input.CurrentContentType);

                    _interchangeableInputs[interchangeableIndex] = newInput;
                    OnPropertyDataTypeChanged((IDesignTimeBlockProperty)newInput.CurrentContent);

                    // This Replace event is suppressed while the owner is silent, but the
                    // properties Replace event above is raised regardless of the owner's silent
                    // state.
                    if (InterchangeableInputsChanged != null && !Owner.SilentUpdate)
                    {
                        InterchangeableInputsChanged(this,
                            new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace,
                                _interchangeableInputs[interchangeableIndex], input));
                    }
                }
            }
        }

		#endregion

		#region protected

	    /// <summary>
	    /// Hook in here to override loading the property.
	    /// </summary>
	    /// <param name="source"></param>
	    /// <param name="target"></param>
	    /// <param name="success"></param>
	    /// <returns></returns>
        protected virtual bool OnOverridePropertyLoading(IPersistentWorkflowProperty source,
														 IDesignTimeBlockProperty target, out bool success)
	    {
		    // Returning false means the hook does not handle loading, so the success flag is
		    // ignored.
		    success = true;
		    return false;
	    }

		/// <summary>
		/// Hook in here to do stuff after loading a property from a persistent representation.
		/// </summary>
		/// <param name="property"></param>
		/// <param name="persistentProperty"></param>
	    protected virtual void OnPropertyLoaded(IDesignTimeBlockProperty property,
												IPersistentWorkflowProperty persistentProperty)
	    {			
	    }

		/// <def cref="IBlockChangeNotificationTarget.OnPropertyIsChanging"/>
		protected virtual bool OnPropertyIsChanging(IDesignTimeBlockProperty property, ref object newValue)
		{
			// Returning false rejects the change. A derived class may also rewrite newValue before
			// it is applied.
			return true;
		}
		
		/// <def cref="IBlockChangeNotificationTarget.OnPropertyChanged"/>
		protected virtual void OnPropertyChanged(IDesignTimeBlockProperty property)
		{
		}

		/// <def cref="IBlockChangeNotificationTarget.OnInterchangeableInputTypeIsChanging"/>
		protected virtual void OnInterchangeableInputTypeIsChanging(
			IDesignTimeInterchangeableInput interchangeableInput, object newValue)
		{
		}

		/// <def cref="IBlockChangeNotificationTarget.OnInterchangeableInputTypeChanged"/>
		protected virtual void OnInterchangeableInputTypeChanged(
			IDesignTimeInterchangeableInput interchangeableInput, IInterchangeableInputContent oldContent)
		{
		}

		/// <summary>
		/// Hook in here to react to changed data types of ports.
		/// </summary>
		/// <param name="port"></param>
		protected virtual void OnPortDataTypeChanged(IDesignTimeDataPort port)
		{
		}

        /// <summary>
        /// Hook in here to react to changed data types of properties.
        /// </summary>
        /// <param name="property"></param>
        protected virtual void OnPropertyDataTypeChanged(IDesignTimeBlockProperty property)
        {
        }

		/// <summary>
		/// This method is called before loading a block -properties and ports will not be loaded yet-.
		/// </summary>
		/// <param name="source"></param>
		protected virtual void OnPreBlockLoading(IPersistentWorkflowBlock source)
		{
		}

        /// <summary>
        /// Hook in here to do stuff after loading persistent properties.
        /// </summary>
        /// <param name="persistentProperties"> The persistent properties that were loaded. </param>
		protected virtual void OnPropertiesLoaded(IList<IPersistentWorkflowProperty> persistentProperties)
	    {
	    }

		/// <summary>
		/// Hook in here to do stuff after loading persistent interchangeable inputs.
		/// </summary>
		/// <param name="persistentInputs"> The persistent inputs that were loaded. </param>
		protected virtual void OnInterchangeableInputsLoaded(IList<IPersistentWorkflowInterchangeableInput> persistentInputs)
		{
		}

		/// <summary>
		/// Hook in here to do stuff after loading persistent ports.
		/// </summary>
		/// <param name="persistentPorts"> The persistent ports that were loaded. </param>
		protected virtual void OnPortsLoaded(IList<IPersistentWorkflowPort> persistentPorts)
	    {
	    }

		/// <summary>
		/// This method is called at the very end of the loading process.
		/// </summary>
		protected virtual void OnBlockLoaded()
	    {
	    }

        /// <summary>
        /// Hook in here to do stuff after the <see cref="IDesignTimeBlock.TargetId" />
        /// property has changed.
        /// </summary>
        /// <param name="oldTargetId">
        /// The old value of the <see cref="IDesignTimeBlock.TargetId" /> property.
        /// </param>
        /// <param name="newTargetId">
        /// The new value of the <see cref="IDesignTimeBlock.TargetId" /> property.
        /// </param>
        protected virtual void OnTargetIdChanged(string oldTargetId, string newTargetId)
        {
        }

        /// <summary>
        /// Hook in here to do stuff after the <see cref="IDesignTimeBlock.TargetDisplayName" />
        /// property has changed.
        /// </summary>
        /// <param name="oldValue">
        /// The old value of the <see cref="IDesignTimeBlock.TargetDisplayName" /> property.
        /// </param>
        /// <param name="newValue">
        /// The new value of the <see cref="IDesignTimeBlock.TargetDisplayName" /> property.
        /// </param>
        protected virtual void OnTargetDisplayNameChanged(string oldValue, string newValue)
        {
            
        }

        /// <summary>
        /// Hook in here to be notified if the target of this block is about to change.
        /// </summary>
        /// <param name="oldTargetId">
        /// The old value of the <see cref="IDesignTimeBlock.TargetId" /> property.
        /// </param>
        /// <param name="newTargetId">
        /// The new value of the <see cref="IDesignTimeBlock.TargetId" /> property.
        /// </param>
        protected virtual void OnTargetIdChanging(string oldTargetId, string newTargetId)
        {
        }

	    /// <summary>
	    /// Inheriters can override this method to do stuff if another block in the same workflow
	    /// has the same target assigned.
	    /// </summary>
	    protected virtual void SiblingAdded(IDesignTimeBlock sibling)
	    {
	    }

	    /// <summary>
	    /// Inheriters can override this method to do stuff if another block in the same workflow
	    /// has the same target removed.
	    /// </summary>
	    /// <param name="sibling"></param>
	    protected virtual void SiblingRemoved(IDesignTimeBlock sibling)
	    {
	    }

        /// <summary>
        /// Find a port by its unique identifier.
        /// </summary>
        /// <param name="identifier"> Specify the port identifier.</param>
        /// <returns> The port or <code>null</code>. </returns>
		protected IDesignTimePort GetPort(string identifier)
		{
		    if (_isDestroyed)
		    {
		        throw new InvalidOperationException("Block is destroyed");
		    }

		    IDesignTimePort foundPort = null;

			for (int i = 0; i < Ports.Count; i++)
			{
				IDesignTimePort p = Ports[i];

				// Ports are matched on the descriptor identifier, which can differ from the port's
				// own Identifier that FindPortByIdentifier uses.
				if (p.PortDescriptor.Identifier == identifier)
				{
					foundPort = p;
					break;
				}
			}

			if (foundPort == null)
			{
				for (var i = 0; i < InterchangeableInputs.Count; i++)
				{
					IDesignTimeInterchangeableInput input = InterchangeableInputs[i];
					if (input.CurrentContentType == InterchangeableInputType.Port)
					{
						var p = (IDesignTimePort)input.CurrentContent;

						if (p.PortDescriptor.Identifier == identifier)
						{
							foundPort = p;
							break;
						}
					}
				}
			}
			
			return foundPort;
		}

        
		/// <summary>
		/// Find an input by its unique identifier.
		/// </summary>
		/// <param name="identifier"> Specify the port identifier.</param>
		/// <returns> The input or <code>null</code>. </returns>
		protected IDesignTimeInterchangeableInput GetInput(string identifier)
		{
			if (_isDestroyed)
			{
				throw new InvalidOperationException("Block is destroyed");
			}

			IDesignTimeInterchangeableInput foundInput = null;

			for (int i = 0; i < _interchangeableInputs.Count; i++)
			{
				// This search has no break, so with duplicate identifiers the last matching input
				// is returned.
				if (_interchangeableInputs[i].InputDescriptor.Identifier == identifier)
				{
					foundInput = _interchangeableInputs[i];
				}
			}

			return foundInput;
		}
		
		/// <summary>
		/// Called when the block is about to be removed from the workflow.
		/// </summary>
		protected virtual void OnPreDestroy()
		{
		}

		/// <summary>Called when the block is being removed from the workflow.</summary>
		protected virtual void OnDestroy()
		{
		}

		/// <summary>
		/// Creates a design time port for each of the given descriptors.
		/// </summary>
		/// <param name="portDescriptors"> The  descriptors for which ports should be created. </param>
		protected List<IDesignTimePort> CreateDesignTimePorts(params IList<IPortDescriptor> portDescriptors)
		{
		    // In the constructor, _isDestroyed is still false, so this check does not stop the
		    // creation methods from being called there.
		    if (_isDestroyed)
		    {
		        throw new InvalidOperationException("Block is destroyed");
		    }

		    var result = new List<IDesignTimePort>();
			int descriptorCount = portDescriptors.Count;
			for(int i=0; i<descriptorCount; i++)
			{
				result.Add(portDescriptors[i].CreateDesignTimePort(this));
			}
			return result;
		}

        /// <summary>
        /// Creates a design time property for each of the given descriptors.
        /// </summary>
        /// <param name="propertyDescriptors"> The descriptors for which properties should be created. </param>
		protected List<IDesignTimeBlockProperty> CreateDesignTimeProperties(
                                params IList<BlockPropertyDescriptor> propertyDescriptors)
		{
		    if (_isDestroyed)
		    {
		        throw new InvalidOperationException("Block is destroyed");
		    }

		    var result = new List<IDesignTimeBlockProperty>();

			int descriptorCount = propertyDescriptors.Count;
			for(int i=0; i<descriptorCount; i++)
			{
				result.Add(propertyDescriptors[i].CreateDesignTimeInstance(this));
			}
			
			return result;
		}

		/// <summary>
		/// Creates a design time interchangeable input for each of the given descriptors,
		/// using the initial type of each descriptor.
		/// </summary>
		/// <param name="interchangeableInputDescriptors"> The  descriptors for which inputs should be created. </param>
		protected List<IDesignTimeInterchangeableInput> CreateDesignTimeInterchangableInputs(
																 params IList<InterchangeableInputDescriptor> interchangeableInputDescriptors)
		{
		    if (_isDestroyed)
		    {
		        throw new InvalidOperationException("Block is destroyed");
		    }

		    var result = new List<IDesignTimeInterchangeableInput>();
			int descriptorCount = interchangeableInputDescriptors.Count;
			for(int i=0; i < descriptorCount; i++)
			{
				result.Add(interchangeableInputDescriptors[i].CreateDesignTimeInterchangeableInput(this,
					interchangeableInputDescriptors[i].InitialType));
			}
			return result;
		}

		/// <summary>
		/// Update the port collection manually. This shouldn't be required most of the times but is sometimes
		/// also it senseful. You have to ensure that every port you removed is not
		/// used anywhere else otherwise the behaviour is undocumented. Therefore perform every step you require
		/// to remove all connections from a port before doing the actual assignment.
		/// Note: Assigning the same values won't have any effect.
		/// </summary>
		/// <param name="newPorts"></param>
		protected void SetPorts(IList<IDesignTimePort> newPorts)
		{
		    if (_isDestroyed)
		    {
		        throw new InvalidOperationException("Block is destroyed");
		    }

		    // When the new list holds the same instances in the same order, nothing happens: no
		    // disconnects and no event.
		    if (_ports.Count == newPorts.Count)
			{
				// Check every port
				bool identical = true;

				for (int i = 0, c = _ports.Count; i < c; ++i)
				{
					if (!ReferenceEquals(_ports[i], newPorts[i]))
					{
						identical = false;
						break;
					}
				}

				if (identical)
				{
					return;
				}
			}

			for (int i = 0; i < _ports.Count; i++)
			{
                var port = _ports[i];

                // Ports that are no longer present are disconnected and their signal flags
                // cleared. Ports that remain keep their connections.
                if (!newPorts.Contains(port))
				{
                    // port is being removed
                    port.Disconnect();

                    // Also clear any evaluation result references stored in the workflow model
                    var converted = port.SignalFlags.ToList();
                    foreach (var signalFlag in converted)
                    {
                        port.RemoveSignalFlag(signalFlag);
                    }
                }

				// Every old data port is unsubscribed, including ports that stay, and the
				// resubscribe loop below subscribes them again. This keeps each port to a single
				// handler.
				var dataPort = port as IDesignTimeDataPort;
				if (dataPort != null)
				{
					dataPort.DataTypeChanged -= HandleDataPortDataTypeChanged;
				}
			}

			var oldItems = new List<IDesignTimePort>(_ports);

			_ports.Clear();
			_ports.AddRange(newPorts);

			for (var i = 0; i < _ports.Count; ++i)
			{
				var port = _ports[i] as IDesignTimeDataPort;
				if (port != null)
				{
					port.DataTypeChanged += HandleDataPortDataTypeChanged;
				}
			}

			if (!Owner.SilentUpdate && PortsChanged != null)
			{
				// The event reports a single Replace of the whole list, with copies of the new and
				// old items.
				PortsChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace,
					new List<IDesignTimePort>(newPorts), oldItems));
			}
		}
		
        /// <summary>
        /// Use this method to add new ports.
        /// Using this method is required to update the UI appropriately.
        /// </summary>
        /// <param name="newPorts"> New ports to add.</param>
		protected void AddPorts(IList<IDesignTimePort> newPorts)
		{
		    if (_isDestroyed)
		    {
		        throw new InvalidOperationException("Block is destroyed");
		    }

			int startIndex = _ports.Count;
			
            _ports.AddRange(newPorts);

            // Only the newly added range is subscribed. Ports that were already present are not
            // subscribed a second time.
            for (var i = startIndex; i < _ports.Count; ++i)
            {
                var port = _ports[i] as IDesignTimeDataPort;
                if (port != null)
                {
                    port.DataTypeChanged += HandleDataPortDataTypeChanged;
                }
            }

            if (!Owner.SilentUpdate && PortsChanged != null)
			{
				PortsChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new List<IDesignTimePort>(newPorts)));
			}
		}

		/// <summary>
		/// Use this method to insert new ports.
		/// </summary>
		/// <param name="index">The index at which to insert the port.</param>
		/// <param name="newPort">The port to insert.</param>
		protected void InsertPort(int index, IDesignTimePort newPort)
		{
		    if (_isDestroyed)
		    {
		        throw new InvalidOperationException("Block is destroyed");
		    }

		    // index must point at an existing port. Appending at Count is rejected, so an empty
		    // list cannot take an insert; AddPorts is used for appending.
		    if (index < 0 || index >= _ports.Count)
			{
				throw new IndexOutOfRangeException();
			}
			
			_ports.Insert(index, newPort);
			
			var port = newPort as IDesignTimeDataPort;

			if (port != null)
            {
                port.DataTypeChanged += HandleDataPortDataTypeChanged;
            }
			
			if (!Owner.SilentUpdate && PortsChanged != null)
			{
				PortsChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
											new List<IDesignTimePort> { newPort }));
			}
		}

		/// <summary>
		/// Use this method to insert a range of new ports.
		/// </summary>
		/// <param name="index">The index at which to insert the block</param>
		/// <param name="newPorts">The ports to insert at the <paramref name="index"/>.</param>
		protected void InsertPorts(int index, IList<IDesignTimePort> newPorts)
		{
		    if (_isDestroyed)
		    {
		        throw new InvalidOperationException("Block is destroyed");
		    }

		    if (index < 0 || index >= _ports.Count)
			{
				throw new IndexOutOfRangeException();
			}
			
			_ports.InsertRange(index, newPorts);

		    for (var i = 0; i < newPorts.Count; ++i)
		    {
		        var port = newPorts[i] as IDesignTimeDataPort;
		        if (port != null)
		        {
		            port.DataTypeChanged += HandleDataPortDataTypeChanged;
		        }
		    }

            if (!Owner.SilentUpdate && PortsChanged != null)
			{
				PortsChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
																new List<IDesignTimePort>(newPorts)));
			}
		}

        /// <summary>
        /// Remove a number of ports from the port list of this block.
        /// </summary>
        /// <param name="ports">
        /// This method will only remove the ports found in this collection in the list of ports.
        /// </param>
		protected void RemovePorts(IList<IDesignTimePort> ports)
		{
		    if (_isDestroyed)
		    {
		        throw new InvalidOperationException("Block is destroyed");
		    }

		    var removedPorts = new List<IDesignTimePort>();
			
            for (int i = 0; i < ports.Count; i++)
			{
                var port = ports[i];
			    var index = _ports.IndexOf(port);

                // Ports that do not belong to this block are ignored and are not included in the
                // Remove event.
                if (index != -1)
			    {
			        RemovePort(port, index, removedPorts);
			    }
			}

			if (!Owner.SilentUpdate && PortsChanged != null)
			{
				PortsChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedPorts));
			}
		}

        /// <summary>
        /// Remove a number of ports by specifying a start index and a maximum count.
        /// </summary>
        /// <param name="startIndex"> The index to start removing ports. </param>
        /// <param name="count"> The maximum amount of ports to remove. </param>
		protected void RemovePorts(int startIndex, int count)
		{
		    if (_isDestroyed)
		    {
		        throw new InvalidOperationException("Block is destroyed");
		    }

		    var removedPorts = new List<IDesignTimePort>();

			// Each removal shifts the following ports down, so startIndex stays fixed. For
			// example, with 5 ports, startIndex 3 and count 4, ports 3 and 4 are removed and the
			// loop stops early.
			for (; count > 0; --count)
			{
				if (startIndex >= _ports.Count)
				{
					break;
				}

			    var port = _ports[startIndex];
                RemovePort(port, startIndex, removedPorts);
			}

			if (!Owner.SilentUpdate && PortsChanged != null)
			{
				PortsChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedPorts));
			}
		}

		/// <summary>
		/// Interchange two port positions.
		/// </summary>
		/// <param name="fromIndex">The index of the port to move.</param>
		/// <param name="toIndex">The destination index.</param>
		protected bool SwapPortPosition(int fromIndex, int toIndex)
		{
			// These reorders raise no PortsChanged event. The UI only sees the new order after
			// some later notification.
			if (fromIndex == toIndex)
				return false;

			if (fromIndex >= _ports.Count || fromIndex < 0)
				return false;

			if (toIndex >= _ports.Count || toIndex < 0)
				return false;

			IDesignTimePort portToMove = _ports[fromIndex];

			if (portToMove == null)
				return false;

			// This is a move rather than a true swap. For example, with ports [A,B,C], moving
			// index 0 to index 2 gives [B,C,A].
			_ports.RemoveAt(fromIndex);
			_ports.Insert(toIndex, portToMove);

			return true;
		}

		protected void SortPortsByIdentifier()
		{
			_ports.Sort((x,y) => String.Compare(x.Identifier, y.Identifier, StringComparison.Ordinal));
		}

		/// <summary>
		/// Change the order in which the ports are presented.
		/// </summary>
		/// <param name="newPortOrder">
		/// Specify the new arranged list. This list should match the count of the original port list and it should contain each port once.
		/// </param>
		/// <exception cref="ArgumentException">
		/// <code>newPortOrder</code> has either a different item count than the current list,
		/// contains a port multiple times, or contains a port of another block.
		/// </exception>
		protected void ChangePortOrder(IList<IDesignTimePort> newPortOrder)
		{
			// The checks run before anything is changed, so an invalid list leaves the ports
			// untouched.
			if (newPortOrder.Count != _ports.Count)
				throw new ArgumentException("The size of the list must match the size of the current port list", "newPortOrder");
			for (int i = 0; i < newPortOrder.Count; i++)
			{
				if (!ReferenceEquals(newPortOrder[i].Owner, this))
					throw new ArgumentException(string.Format("The '{0}'th element is not owned by this block.", i), "newPortOrder");
			}
			// Uniqueness uses the default equality of the port objects.
			if (newPortOrder.Distinct().Count() != newPortOrder.Count)
				throw new ArgumentException("The elements in the list must be unique", "newPortOrder");

		    var oldItems = new List<IDesignTimePort>(_ports);

            _ports.Clear();

            // The new order is reported as a Remove of all old items followed by an Add of all
            // items. The Add event carries the live list itself, not a copy.
            if (!Owner.SilentUpdate && PortsChanged != null)
            {
                PortsChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldItems));
            }

            _ports.AddRange(newPortOrder);

            if (!Owner.SilentUpdate && PortsChanged != null)
            {
                PortsChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, _ports));
            }
		}

		/// <summary>
		/// Update the interchangeable input collection manually. This shouldn't be required most of the times but is sometimes
		/// also it senseful. You have to ensure that every input you removed is not
		/// used anywhere else otherwise the behaviour is undocumented. Therefore perform every step you require
		/// to remove all connections from a input before doing the actual assignment.
		/// Note: Assigning the same values won't have any effect.
		/// </summary>
		/// <param name="newInterchangeableInputs"></param>
		protected void SetInterchangeableInputs(IList<IDesignTimeInterchangeableInput> newInterchangeableInputs)
		{
			// This is not forced, so passing an identical list does nothing.
			SetInterchangeableInputs(newInterchangeableInputs, false);
		}

		/// <summary>
		/// Use this method to add new inputs.
		/// </summary>
		/// <param name="newInterchangeableInputs"> New inputs to add.</param>
		protected void AddInterchangeableInputs(IList<IDesignTimeInterchangeableInput> newInterchangeableInputs)
		{
		    if (_isDestroyed)
		    {
		        throw new InvalidOperationException("Block is destroyed");
		    }

		    int startIndex = _interchangeableInputs.Count;

			_interchangeableInputs.AddRange(newInterchangeableInputs);

		    for (var i = startIndex; i < _interchangeableInputs.Count; ++i)
		    {
		        var input = _interchangeableInputs[i];
                if (input.CurrentContentType == InterchangeableInputType.Port)
		        {
		            var port = input.CurrentContent as IDesignTimeDataPort;
		            if (port != null)
		            {
		                port.DataTypeChanged += HandleDataPortDataTypeChanged;
		            }
		        }
		    }

		    if (InterchangeableInputsChanged != null && !Owner.SilentUpdate)
			{
				InterchangeableInputsChanged(this,
											 new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
											 new List<IDesignTimeInterchangeableInput>(newInterchangeableInputs)));
			}
		}

        /// <summary>
        /// Remove a number of interchangeable inputs from the input list of this block.
        /// </summary>
        /// <param name="interchangeableInputs">
        /// This method will only remove the interchangeable inputs found in this collection in the list of inputs.
        /// </param>
		protected void RemoveInterchangeableInputs(IList<IDesignTimeInterchangeableInput> interchangeableInputs)
		{
		    if (_isDestroyed)
		    {
		        throw new InvalidOperationException("Block is destroyed");
		    }

		    var removedInterchangeableInputs = new List<IDesignTimeInterchangeableInput>();

		    for (int i = 0; i < interchangeableInputs.Count; i++)
            {
                var input = interchangeableInputs[i];
                var index = _interchangeableInputs.IndexOf(input);

                if (index != -1)
                {
                    // Only content that is a port is unsubscribed and disconnected. Property
                    // content is removed as it is.
                    if (input.CurrentContentType == InterchangeableInputType.Port)
                    {
                        var port = (IDesignTimePort) input.CurrentContent;
                        var dataPort = port as IDesignTimeDataPort;
                        if (dataPort != null)
                        {
                            dataPort.DataTypeChanged -= HandleDataPortDataTypeChanged;
                        }
                        port.Disconnect();
                    }
                    _interchangeableInputs.RemoveAt(index);
                    removedInterchangeableInputs.Add(input);
                }
            }

			if (InterchangeableInputsChanged != null && !Owner.SilentUpdate)
			{
				InterchangeableInputsChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedInterchangeableInputs));
			}
		}

        /// <summary>
        /// Remove a number of interchangeable inputs by specifying a start index and a maximum count.
        /// </summary>
        /// <param name="startIndex"> The index to start removing inputs. </param>
        /// <param name="count"> The maximum amount of inputs to remove. </param>
		protected void RemoveInterchangeableInputs(int startIndex, int count)
		{
		    if (_isDestroyed)
		    {
		        throw new InvalidOperationException("Block is destroyed");
		    }

		    var removedInterchangeableInputs = new List<IDesignTimeInterchangeableInput>();


			for (; count > 0; --count)
			{
				if (startIndex >= _interchangeableInputs.Count)
				{
					break;
				}
                
                var input = _interchangeableInputs[startIndex];

                if (input.CurrentContentType == InterchangeableInputType.Port)
                {
                    var port = (IDesignTimePort)input.CurrentContent;
                    var dataPort = port as IDesignTimeDataPort;
                    if (dataPort != null)
                    {
                        dataPort.DataTypeChanged -= HandleDataPortDataTypeChanged;
                    }
                    port.Disconnect();
                }

                removedInterchangeableInputs.Add(input);
                _interchangeableInputs.RemoveAt(startIndex);
			}

			if (InterchangeableInputsChanged != null && !Owner.SilentUpdate)
			{
				InterchangeableInputsChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedInterchangeableInputs));
			}

		}

		/// <summary>
		/// Change the order in which the inputs are presented.
		/// </summary>
		/// <param name="newInputOrder">
		/// Specify the new arranged list. This list should match the count of the original input list and it should contain each input once.
		/// </param>
		/// <exception cref="ArgumentException">
		/// <code>newInputOrder</code> has either a different item count than the current list,
		/// contains a input multiple times, or contains a input of another block.
		/// </exception>
		protected void ChangeInterchangeableInputOrder(IList<IDesignTimeInterchangeableInput> newInputOrder)
		{
			if (newInputOrder.Count != _interchangeableInputs.Count)
				throw new ArgumentException("The size of the list must match the size of the current input list", "newInputOrder");
			for (int i = 0; i < newInputOrder.Count; i++)
			{
				if (!ReferenceEquals(newInputOrder[i].Owner, this))
					throw new ArgumentException(string.Format("The '{0}'th element is not owned by this block.", i), "newInputOrder");
			}
			if (newInputOrder.Distinct().Count() != newInputOrder.Count)
				throw new ArgumentException("The elements in the list must be unique", "newInputOrder");

		    var oldItems = new List<IDesignTimeInterchangeableInput>(_interchangeableInputs);

            _interchangeableInputs.Clear();

			if (InterchangeableInputsChanged != null && !Owner.SilentUpdate)
			{
				InterchangeableInputsChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldItems));
			}

			_interchangeableInputs.AddRange(newInputOrder);

			if (InterchangeableInputsChanged != null && !Owner.SilentUpdate)
			{
				InterchangeableInputsChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, _interchangeableInputs));
			}
		}

		/// <summary> Update the property collection manually. This can be useful at edit-time, when you
		/// want to add or remove properties depending on another property.
		/// Note: Assigning the same values won't have any effect.
		/// </summary>
		/// <param name="newProperties">New properties.</param>
		protected void SetProperties(IList<IDesignTimeBlockProperty> newProperties)
		{
		    if (_isDestroyed)
		    {
		        throw new InvalidOperationException("Block is destroyed");
		    }

		    if (_properties.Count == newProperties.Count)
			{
				// Check every property
				bool identical = true;

				for (int i = 0, c = _properties.Count; i < c; ++i)
				{
					// This is the same reference-equality shortcut as in SetPorts. Properties that
					// are removed are not notified in any way.
					if (!ReferenceEquals(_properties[i], newProperties[i]))
					{
						identical = false;
						break;
					}
				}

				if (identical)
				{
					return;
				}
			}

            var oldItems = new List<IDesignTimeBlockProperty>(_properties);

            _properties.Clear();
		    _properties.AddRange(newProperties);

		    if (!Owner.SilentUpdate && PropertiesChanged != null)
            {
                PropertiesChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, 
                                                     new List<IDesignTimeBlockProperty>(newProperties), 
                                                     oldItems));
            }
		}

        /// <summary>
        /// Use this method to add new properties.
        /// </summary>
        /// <param name="newProperties"> New properties to add.</param>
		protected void AddProperties(IList<IDesignTimeBlockProperty> newProperties)
		{
		    if (_isDestroyed)
		    {
		        throw new InvalidOperationException("Block is destroyed");
		    }

		    // Unlike ports, properties have no subscription to set up, so the list is only
		    // extended and the change reported.
		    _properties.AddRange(newProperties);

			if (!Owner.SilentUpdate && PropertiesChanged != null)
			{
				PropertiesChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
															new List<IDesignTimeBlockProperty>(newProperties)));
			}
		}

        /// <summary>
        /// Use this method to change a property. It takes care of sending all required notifications.
        /// </summary>
        /// <typeparam name="TValueType"> The property type. </typeparam>
        /// <param name="target"> A reference to the field that is being changed. </param>
        /// <param name="handler"> The change event to raise. </param>
        /// <param name="newValue"> The new value. </param>
        protected void ChangeProperty<TValueType>(ref TValueType target,
                EventHandler<ValueChangedEventArgs<TValueType>> handler, TValueType newValue)
        {
            if (_isDestroyed)
            {
                throw new InvalidOperationException("Block is destroyed");
            }

            var oldValue = target;
            target = newValue;

            // The field is changed even while the owner is silent; only the event is suppressed.
            // The change check is left to the callers; ChangeProperty itself always assigns and
            // raises.
            if (!Owner.SilentUpdate && handler != null)
            {
                handler(this, new ValueChangedEventArgs<TValueType>(oldValue, newValue));
            }
        }

        /// <summary>
        /// Remove a number of properties by specifying a start index and a maximum count.
        /// </summary>
        /// <param name="startIndex"> The index to start removing properties. </param>
        /// <param name="count"> The maximum amount of properties to remove. </param>
        protected void RemoveProperties(int startIndex, int count)
        {
            if (_isDestroyed)
            {
                throw new InvalidOperationException("Block is destroyed");
            }

            var removedProperties = new List<IDesignTimeBlockProperty>();

            for (; count > 0; --count)
            {
                if (startIndex >= _properties.Count)
                {
                    break;
                }

                var input = _properties[startIndex];
                _properties.RemoveAt(startIndex);
                removedProperties.Add(input);
            }

            if (!Owner.SilentUpdate && PropertiesChanged != null)
            {
                PropertiesChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedProperties));
            }
        }

        /// <summary>
        /// Properties that are not in this block are ignored by Remove, but they are still listed
        /// in the Remove event.
        /// </summary>
        protected void RemoveProperties(IList<IDesignTimeBlockProperty> propertiesToRemove)
        {
            if (_isDestroyed)
            {
                throw new InvalidOperationException("Block is destroyed");
            }

            for (var i = 0; i < propertiesToRemove.Count; i++)
            {
                _properties.Remove(propertiesToRemove[i]);
            }

            if (!Owner.SilentUpdate && PropertiesChanged != null)
            {
                PropertiesChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, 
                                                               new List<IDesignTimeBlockProperty>(propertiesToRemove)));
            }
        }
        #endregion

        #region internal

        internal void PreDestroy()
		{
			OnPreDestroy();
		}

		internal void Destroy()
        {
            // The sibling handler is removed first, so that removing this block from the owner
            // does not call back into it. _isDestroyed is set last, so OnDestroy and
            // RemoveDesignTimeBlock still run before the guards start throwing.
            Owner.SiblingsForTargetChanged -= HandleDesignTimeWorkflowModelSiblingsForTargetChanged;

            OnDestroy();
            Owner.RemoveDesignTimeBlock(this);
            _isDestroyed = true;
		}
        #endregion

        #region private
        
        private void RemovePort(IDesignTimePort port, int index, List<IDesignTimePort> removedPorts)
	    {
            var dataPort = port as IDesignTimeDataPort;
            if (dataPort != null)
		    {
		        dataPort.DataTypeChanged -= HandleDataPortDataTypeChanged;
		    }

		    port.Disconnect();

		    // Only output ports give their signal flags back to the owner. The ports' own flag
		    // collections are left as they are.
		    if (port.Direction == PortDirection.Out)
		    {
		        for (int s=0;s<port.SignalFlags.Count; ++s)
                {
                    Owner.RemoveSignalFlag(port.SignalFlags[s]);
                }
		    }
		    _ports.RemoveAt(index);
		    removedPorts.Add(port);
	    }

        private void SetInterchangeableInputs(IList<IDesignTimeInterchangeableInput> newInterchangeableInputs, bool forceUpdate)
		{
		    if (_isDestroyed)
		    {
		        throw new InvalidOperationException("Block is destroyed");
		    }

		    // forceUpdate bypasses the reference-equality check that would otherwise skip the
		    // update.
		    if (_interchangeableInputs.Count == newInterchangeableInputs.Count && !forceUpdate)
			{
				// Check every input
				bool identical = true;

				for (int i = 0, c = _interchangeableInputs.Count; i < c; ++i)
				{
					if (!ReferenceEquals(_interchangeableInputs[i], newInterchangeableInputs[i]))
					{
						identical = false;
						break;
					}
				}

				if (identical)
				{
					return;
				}
			}

			for (int i = 0; i < _interchangeableInputs.Count; i++)
			{
				var input = _interchangeableInputs[i];
				// Only inputs that are removed and that currently hold a port are disconnected.
				// Every data-port input is unsubscribed here and subscribed again below.
				if (!newInterchangeableInputs.Contains(input) && input.CurrentContentType == InterchangeableInputType.Port)
				{
					((IDesignTimePort)input.CurrentContent).Disconnect();
				}

				var port = input.CurrentContent as IDesignTimeDataPort;
                if (port != null)
                {
                    port.DataTypeChanged -= HandleDataPortDataTypeChanged;
                }
            }
		    
			var oldItems = new List<IDesignTimeInterchangeableInput>(_interchangeableInputs);

			_interchangeableInputs.Clear();
			_interchangeableInputs.AddRange(newInterchangeableInputs);

			for (var i = 0; i < _interchangeableInputs.Count; ++i)
			{
				var input = _interchangeableInputs[i];
				var port = input.CurrentContent as IDesignTimeDataPort;
				if (port != null)
				{
					port.DataTypeChanged += HandleDataPortDataTypeChanged;
				}
			}
			
			if (InterchangeableInputsChanged != null && !Owner.SilentUpdate)
			{
				InterchangeableInputsChanged(this,
											 new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace,
											 new List<IDesignTimeInterchangeableInput>(newInterchangeableInputs),
											 oldItems));
			}
		}
		#endregion

		#region interface: IBlockChangeNotificationTarget
		bool IBlockChangeNotificationTarget.ValidateBlockPropertyChanging(IDesignTimeBlockProperty source,
																		  ref object newValue)
		{
			return OnPropertyIsChanging(source, ref newValue);
		}
		
		void IBlockChangeNotificationTarget.NotifyBlockPropertyChanged(IDesignTimeBlockProperty source)
		{
			OnPropertyChanged(source);
		}

		void IBlockChangeNotificationTarget.NotifyInterchangeableInputTypeChanging(IDesignTimeInterchangeableInput source, 
																				InterchangeableInputType newValue)
		{
            // Before an input changes type, the handler is detached from the outgoing port, and it
            // is attached to the incoming port afterwards. This keeps the subscriptions matched.
            if (source.CurrentContentType == InterchangeableInputType.Port)
            {
                var port = (IDesignTimeDataPort)source.CurrentContent;
                port.DataTypeChanged -= HandleDataPortDataTypeChanged;
            }

			OnInterchangeableInputTypeIsChanging(source, newValue);
		}

		void IBlockChangeNotificationTarget.NotifyInterchangeableInputTypeChanged(
			IDesignTimeInterchangeableInput source, IInterchangeableInputContent oldContent)
		{
            if (source.CurrentContentType == InterchangeableInputType.Port)
            {
                var port = (IDesignTimeDataPort)source.CurrentContent;
                port.DataTypeChanged += HandleDataPortDataTypeChanged;
            }

			OnInterchangeableInputTypeChanged(source, oldContent);
		}
		#endregion
        #endregion

        #region [eventhandling]

        private void HandleDataPortDataTypeChanged(object sender, ValueChangedEventArgs<IBlockDataType> e)
        {
            OnPortDataTypeChanged((IDesignTimeDataPort)sender);
        }

        private void HandleDesignTimeWorkflowModelSiblingsForTargetChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Sibling notifications only apply when this block has a target. Only the first item
            // of an Add or Remove event is looked at.
            if (!string.IsNullOrEmpty(TargetId))
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    var sibling = (IDesignTimeBlock)e.NewItems[0];

                    // A sibling must have the same target id and the very same block type
                    // instance.
                    if (sibling.TargetId == TargetId && ReferenceEquals(sibling.Type, Type))
                    {
                        SiblingAdded(sibling);
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    var sibling = (IDesignTimeBlock)e.OldItems[0];

                    if (sibling.TargetId == TargetId && ReferenceEquals(sibling.Type, Type))
                    {
                        SiblingRemoved(sibling);
                    }
                }
            }
        }

        #endregion
    }
}
