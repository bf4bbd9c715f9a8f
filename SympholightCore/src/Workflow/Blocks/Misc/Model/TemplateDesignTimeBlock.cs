/*
 * Mirrors the template input and output blocks that sit on this block's own tab (blocks whose
 * ShowTab equals this block's Id) as ports, interchangeable inputs or properties on the template
 * block itself. Three dictionaries keyed by io block id hold small mapping structures that pair
 * each template-side member with the io block's interface port. They are filled from persisted
 * data in OnPreBlockLoading, by parsing "blockId:portId" identifiers, or live through the
 * BlocksChanged handler via CreateIos and AddTemplateIo. OnParentModelLoaded then attaches
 * interface ports and event handlers to the persisted entries, and ActOnTemplateLoaded copies
 * initial values. Property-change handlers rebuild an io by calling RemoveTemplateIo and then
 * AddTemplateIo; ReplaceTemplateIo does the same while saving and restoring connections. Two name
 * registries keep input names and output names unique, and blocks that create instance-based
 * blocks have their target id property exposed on the template.
 */
using System;
using System.Collections.Generic;
using Torverex.Base.Data;
using Torverex.Contracts.Internal.EventArgs;
using SympholightCore.ShowManagement.Persistence.WorkflowModel;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;
using SympholightCore.Workflow.Persistence;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Design-time block whose ports, interchangeable inputs and properties are derived from the io
    /// blocks on its tab. Every derived member's identifier has the form "ioBlockId:ioMemberId", so
    /// the owning io block can be recovered from the identifier alone.
    /// </summary>
    internal sealed class TemplateDesignTimeBlock : DesignTimeBlock
    {
        /// <summary>
        /// Key is the id of the template io block, value is the interface between the interface ports and the template
        /// </summary>
        private readonly Dictionary<Guid, IoPortMappingStructure> _ioBlockIdToPort =
            new Dictionary<Guid, IoPortMappingStructure>();

        /// <summary>
        /// Key is the id of the template input block, value is the interface between the interface inputs and the template
        /// </summary>
        private readonly Dictionary<Guid, IoInputMappingStructure> _ioBlockIdToInput =
            new Dictionary<Guid, IoInputMappingStructure>();

        /// <summary>
        /// Key is the id of the template input block, value is the interface between the interface properties and the template
        /// </summary>
        private readonly Dictionary<Guid, IoPropertyMappingStructure> _ioBlockIdToProperty =
            new Dictionary<Guid, IoPropertyMappingStructure>();

        /// <summary>
        /// Holds a collection of all blocks that create target based ports and the device target id properties that are created for them.
        /// </summary>
        private readonly Dictionary<IDesignTimeBlock, IDesignTimeBlockProperty>
            _targetBasedBlockToTargetIdProperty = new Dictionary<IDesignTimeBlock, IDesignTimeBlockProperty>();

        /// <summary>
        /// Registry of input block names. The rename handlers treat a SuggestName result that
        /// differs from the requested name as a clash, release the returned name, and reject the
        /// change.
        /// </summary>
        private readonly UniqueNameComponent _uniqueInputNames =
            new UniqueNameComponent("Undefined Name");

        /// <summary>
        /// Output names are kept in a separate registry, so an input and an output can share a name
        /// without either being rejected.
        /// </summary>
        private readonly UniqueNameComponent _uniqueOutputNames =
            new UniqueNameComponent("Undefined Name");

        /// <summary>
        /// Creates an instance of a TemplateDesignTimeBlock in the specified container at the given location.
        /// </summary>
        /// <param name="owner">The owner of this block.</param>
        /// <param name="posX">The horizontal position of the block, in pixels.</param>
        /// <param name="posY">The vertical position of the block, in pixels.</param>
        /// <param name="tabView">The tab this blocks resides in.</param>
        /// <param name="blockId">The id of this block</param>
        /// <param name="scheduleMode">The thread schedule of this block, if CustomInherited, use the schedule instance.</param>
        /// <param name="scheduleInstance">The id of the schedule this block will run on, only applies if CustomInherited.</param>
        public TemplateDesignTimeBlock(IDesignTimeWorkflowModel owner, double posX, double posY, Guid tabView,
            Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance) : base(
            owner, TemplateBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80)
        {
            // Watches every block added to or removed from the owning model so that io blocks on
            // this tab are picked up as they appear. OnDestroy removes this subscription.
            owner.BlocksChanged += HandleDesignTimeModelBlocksChanged;
            // The block's own id is the default template id. OnPreBlockLoading replaces it with
            // the persisted TemplateId.
            TemplateId = blockId;
            // A new block starts at version 1. Only this constructor sets it here.
            Version = 1;
        }

        /// <summary>
        /// Identifies the template this block was created from. It is copied from the persistent
        /// block while loading.
        /// </summary>
        public Guid TemplateId { get; set; }

        /// <summary>
        /// The version of this template, used for keeping track of what version each block was created in
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// This is called once a template has been fully loaded in, for the template to setup the bindings to the actual inputs/outputs.
        /// </summary>
        public void ActOnTemplateLoaded()
        {
            // Does nothing while the owner model is still loading, so the caller must invoke this
            // again once loading has finished for initial values to be applied.
            if (Owner.IsModelLoading) return;
            
            // Each template property identifier is parsed back to its io block id. Identifiers
            // that are not in "guid:id" form give Guid.Empty, which finds no block and is skipped.
            for (var i = 0; i < Properties.Count; i++)
            {
                var blockId = GetIoBlockIdFromStringIdentifier(Properties[i].Identifier);
                var block = Owner.FindBlockByBlockId(blockId);
                // The null-conditional operator covers an id with no matching block, and a block
                // without an initial value property yields null, which also skips the entry.
                var initialValue = block?.FindPropertyByIdentifier(TemplateInputDesignTimeBlock.PropertyInitialValueId);
                // Only properties registered in _ioBlockIdToProperty are bound. Ports and
                // interchangeable inputs get their values elsewhere.
                if (initialValue != null && _ioBlockIdToProperty.TryGetValue(blockId, out var mappingStructure))
                {
                    // Rebinds the mapping to the live property instance at index i, so later name
                    // and data type updates reach the member the block actually holds.
                    mappingStructure.BlockProperty = Properties[i];
                    // Example: an input block G with initial value 5 sets the template property
                    // "G:…" to 5.
                    mappingStructure.BlockProperty.Value = initialValue.Value;
                }
            }
        }

        /// <summary>
        /// Runs after the owning model has loaded. The mapping entries already exist from
        /// OnPreBlockLoading, and this pass fills in their interface ports and mode properties and
        /// subscribes the handlers. Because the dictionary indexers are used, an io block whose
        /// entry was not persisted under the matching kind throws KeyNotFoundException.
        /// </summary>
        public override void OnParentModelLoaded()
        {
            // load all blocks in our block tab and create an input for all template inputs
            for (var i = 0; i < Owner.Blocks.Count; i++)
            {
                var block = Owner.Blocks[i];
                // Only blocks placed on this template's tab (ShowTab equal to this block's Id)
                // belong to the template.
                if (block.ShowTab == Id)
                {
                    StringDesignTimeBlockProperty nameProperty = null;
                    EnumDesignTimeBlockProperty<PossiblePortModes> possiblePortModes = null;
                    IDesignTimeDataPort interfacePort = null;
                    // Set when the port mode stored on the template member no longer matches the
                    // io block's allowed modes. In that case the member is rebuilt at the end of
                    // this iteration.
                    var revalidate = false;

                    // if its an input we start listening for a change in the properties
                    if (block is TemplateInputDesignTimeBlock)
                    {
                        // Input name property. Its value becomes the display name of the matching
                        // template member in every branch below.
                        nameProperty = (StringDesignTimeBlockProperty) block.GetProperty(TemplateInputBlock.InputNameProperty);
                        var portType = block.GetPropertyValue(TemplateInputBlock.PortTypeProperty);
                        // Data inputs can be exposed as a port, an interchangeable input or a
                        // property. Event inputs can only be exposed as a port.
                        if (portType == PortType.Data)
                        {
                            var inputType = (EnumDesignTimeBlockProperty<InputType>) block.GetProperty(TemplateInputBlock.InputTypeProperty);
                            // Switching the input type later rebuilds the io in its new form
                            // through HandleInputTypePropertyChanged.
                            inputType.PropertyChanged += HandleInputTypePropertyChanged;

                            interfacePort = block.GetPort(TemplateInputBlock.InputValuePort) as DesignTimeDataPort;
                            // The input type decides which of the three dictionaries holds this
                            // block's entry.
                            switch (inputType.Value)
                            {
                                case InputType.Port:
                                    possiblePortModes = (EnumDesignTimeBlockProperty<PossiblePortModes>) block.GetProperty(TemplateInputBlock.AllowedPortModesProperty);
                                    var port = _ioBlockIdToPort[block.Id];
                                    port.InterfacePortModesProperty = possiblePortModes;
                                    port.InterfacePort = interfacePort;
                                    port.BlockPort.DisplayName = nameProperty.Value;
                                    // Example: the io block allows Passive while the persisted
                                    // template port was built with Both, so the two mode values
                                    // differ and revalidate becomes true.
                                    var portModes = MapPortMode(possiblePortModes.Value);
                                    revalidate = ((DataPortDescriptor) port.BlockPort.PortDescriptor).PortModes != portModes;
                                    break;
                                case InputType.Input:
                                    possiblePortModes = (EnumDesignTimeBlockProperty<PossiblePortModes>) block.GetProperty(TemplateInputBlock.AllowedPortModesProperty);
                                    var input = _ioBlockIdToInput[block.Id];
                                    input.InterfacePortModesProperty = possiblePortModes;
                                    input.InterfacePort = interfacePort;
                                    input.BlockInput.CurrentContent.DisplayName = nameProperty.Value;
                                    // When the input currently shows its property content there is
                                    // no port whose modes could disagree, so no revalidation is
                                    // needed.
                                    if (input.BlockInput.CurrentContentType != InterchangeableInputType.Port)
                                        break;
                                    // Compares against the port content of the interchangeable
                                    // input rather than against the input itself.
                                    var inputPortModes = MapPortMode(possiblePortModes.Value);
                                    var dataPort = (IDesignTimeDataPort) input.BlockInput.CurrentContent;
                                    revalidate = dataPort.PortDescriptor.PortModes != inputPortModes;
                                    break;
                                case InputType.Property:
                                    // Property-mapped inputs have no port modes, so only the
                                    // interface port and the display name are wired.
                                    var property = _ioBlockIdToProperty[block.Id];
                                    property.InterfacePort = interfacePort;
                                    property.BlockProperty.DisplayName = nameProperty.Value;
                                    break;
                                default:
                                    // Reached only for an InputType value outside the three
                                    // handled cases.
                                    throw new ArgumentOutOfRangeException();
                            }
                        }
                        else
                        {
                            // Event inputs are always stored as ports. Only the name and the event
                            // interface port need wiring.
                            var port = _ioBlockIdToPort[block.Id];
                            port.BlockPort.DisplayName = nameProperty.Value;
                            port.InterfacePort = block.GetPort(TemplateInputBlock.InputEventPort);
                        }

                        // The port-type handler is attached only when the input is mapped as a
                        // port. Interchangeable-input and property mappings are not subscribed to
                        // port-type changes here.
                        if (_ioBlockIdToPort.ContainsKey(block.Id))
                            ((EnumDesignTimeBlockProperty<PortType>) block.GetProperty(TemplateInputBlock.PortTypeProperty))
                                .PropertyChanged += HandlePortTypePropertyChanged;
                        // Reserves the existing name so that a later rename or a new input with
                        // the same name is detected. The returned suggestion is not used here.
                        _uniqueInputNames.SuggestName(block.DisplayName);
                        // A PropertyChanging subscription allows the uniqueness check to cancel a
                        // rename by throwing before the value changes.
                        nameProperty.PropertyChanging += HandleInputNamePropertyPropertyChanging;
                    }
                    // start listening to output changes and set initial output value
                    else if (block is TemplateOutputDesignTimeBlock)
                    {
                        // Output blocks are always mapped as ports, whether they carry data or
                        // events.
                        var port = _ioBlockIdToPort[block.Id];
                        nameProperty =
                            (StringDesignTimeBlockProperty) block.GetProperty(TemplateOutputBlock.OutputNameProperty);
                        port.BlockPort.DisplayName = nameProperty.Value;
                        // Output names go into their own registry, mirroring what is done for
                        // inputs above.
                        _uniqueOutputNames.SuggestName(block.DisplayName);
                        nameProperty.PropertyChanging += HandleOutputNamePropertyPropertyChanging;
                        ((EnumDesignTimeBlockProperty<PortType>) block.GetProperty(TemplateOutputBlock.PortTypeProperty))
                            .PropertyChanged += HandlePortTypePropertyChanged;
                        // Data outputs also track allowed modes and data type. Event outputs only
                        // need their event port.
                        var portType = block.GetPropertyValue(TemplateOutputBlock.PortTypeProperty);
                        if (portType == PortType.Data)
                        {
                            possiblePortModes =
                                (EnumDesignTimeBlockProperty<PossiblePortModes>) block.GetProperty(TemplateOutputBlock
                                    .AllowedPortModesProperty);
                            // The value port is cast directly, so a data output without a data
                            // value port throws InvalidCastException.
                            interfacePort = (IDesignTimeDataPort) block.GetPort(TemplateOutputBlock.OutputValuePort);
                            port.InterfacePortModesProperty = possiblePortModes;
                            port.InterfacePort = interfacePort;
                        }
                        else
                        {
                            // No modes property is set for event outputs, so
                            // InterfacePortModesProperty stays null in this case.
                            port.InterfacePort = block.GetPort(TemplateOutputBlock.OutputEventPort);
                        }
                    }
                    else if (Owner.BlockDictionary[block.Type].CreatesInstanceBasedBlocks)
                    {
                        AddTargetIdProperty(block);
                    }

                    // nameProperty is non-null only for input and output blocks, so the shared
                    // subscriptions below apply only to io blocks.
                    if (nameProperty != null)
                    {
                        nameProperty.PropertyChanged += HandlePortNamePropertyChanged;
                        // Only data ports have allowed-modes properties, so event ports skip this
                        // subscription.
                        if (possiblePortModes != null)
                        {
                            possiblePortModes.PropertyChanged += HandleAllowedPortModesPropertyChanged;
                        }

                        if (interfacePort != null)
                        {
                            interfacePort.DataTypeChanged += HandleDataPortDataTypeChanged;
                        }

                        // Rebuilds the member with its current modes, keeping any connections it
                        // already had.
                        if (revalidate)
                        {
                            ReplaceTemplateIo(block);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Base teardown runs first, then every io mapping is unwound and both name registries are
        /// emptied.
        /// </summary>
        protected override void OnPreDestroy()
        {
            base.OnPreDestroy();
            ClearAllIoBlocks();
        }

        /// <summary>
        /// Unsubscribes from BlocksChanged before deleting blocks, so the removals below do not
        /// re-enter HandleDesignTimeModelBlocksChanged.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            Owner.BlocksChanged -= HandleDesignTimeModelBlocksChanged;

            // remove all ports that were created from the template input
            for (int i = Owner.Blocks.Count - 1; i >= 0; i--)
            {
                var block = Owner.Blocks[i];
                if (block.ShowTab == Id)
                {
                    // Every block on this template's tab is deleted together with the template.
                    Owner.RemoveDesignTimeBlock(block);
                }
            }
        }

        /// <summary>
        /// Loads the persisted template id, checks that identifiers are unique, and for a freshly
        /// built block creates the template members from the persisted data.
        /// </summary>
        protected override void OnPreBlockLoading(IPersistentWorkflowBlock source)
        {
            base.OnPreBlockLoading(source);

            // Overrides the default template id that the constructor set from the block id.
            TemplateId = source.TemplateId;

            // check for duplicate ids
            var multidraft = new HashSet<string>();
            foreach (var property in source.Properties)
                if (!multidraft.Add(property.Identifier))
                    throw new InvalidOperationException(string.Format(SympholightCore.Properties.Resources.InvalidOperationExceptionDuplicateTemplateIdentifiers, source.DisplayName));

            foreach (var port in source.Ports)
                if (!multidraft.Add(port.Identifier))
                    throw new InvalidOperationException(string.Format(SympholightCore.Properties.Resources.InvalidOperationExceptionDuplicateTemplateIdentifiers, source.DisplayName));

            foreach (var inputs in source.InterchangeableInputs)
            {
                if (inputs.Port != null && !multidraft.Add(inputs.Port.Identifier))
                    throw new InvalidOperationException(string.Format(SympholightCore.Properties
                        .Resources.InvalidOperationExceptionDuplicateTemplateIdentifiers,
                        source.DisplayName));
                if (inputs.Property != null && !multidraft.Add(inputs.Property.Identifier))
                    throw new InvalidOperationException(string.Format(SympholightCore.Properties
                            .Resources.InvalidOperationExceptionDuplicateTemplateIdentifiers,
                        source.DisplayName));
            }

            // no ports in this block! it must have been spawned from a template
            if (Ports.Count == 0 && InterchangeableInputs.Count == 0 && Properties.Count == 1)
            {
                // Properties, ports and inputs are each registered in their own dictionary. All
                // three parse the io block id from the identifier prefix.
                CreateProperties(source.Properties);
                CreatePorts(source.Ports);
                CreateInputs(source.InterchangeableInputs);
            }
        }

        /// <summary>
        /// Rebuilds the persisted interchangeable inputs. Each one gets a dynamic port and a bool
        /// property that share one identifier, starts in port mode, and accepts every data type.
        /// Mapping entries get only BlockInput here; OnParentModelLoaded fills in the interface
        /// port and modes afterwards.
        /// </summary>
        private void CreateInputs(IList<IPersistentWorkflowInterchangeableInput> source)
        {
            var toAdd = new List<InterchangeableInputDescriptor>();
            for (var i = 0; i < source.Count; i++)
            {
                var input = source[i];
                // The port identifier is used when a port is present, otherwise the property
                // identifier. A missing display name falls back to the input value port's display
                // name.
                var portId = input.Port == null ? input.Property.Identifier : input.Port.Identifier;
                var portDisplay = input.Port == null
                    ? (input.Property.DisplayName ?? TemplateInputBlock.InputValuePort.DisplayName)
                    : (input.Port.DisplayName ?? TemplateInputBlock.InputValuePort.DisplayName);
                var desc = new InterchangeableInputDescriptor(
                    new DynamicPortDescriptor(portId, portDisplay, PortDirection.In,
                        AllowedPortModes.Both, null, AllDataTypes.List),
                    new BoolBlockPropertyDescriptor(portId, portDisplay, false, WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                        "SomeDescription", null, AllDataTypes.List), InterchangeableInputType.Port);

                toAdd.Add(desc);
            }

            // All inputs are created and added in one batch before the mapping entries are
            // recorded.
            var blockInputs = CreateDesignTimeInterchangableInputs(toAdd);
            AddInterchangeableInputs(blockInputs);

            // add mapping structure from block guid to created ports
            for (var i = 0; i < blockInputs.Count; i++)
            {
                var blockInput = blockInputs[i];
                var mappingStructure = new IoInputMappingStructure
                {
                    BlockInput = blockInput,
                };

                // Example: identifier "G:value" splits into "G", which becomes the dictionary key.
                // A prefix that is not a GUID throws FormatException, and a repeated block id
                // throws from Dictionary.Add.
                var blockIdString = blockInput.Identifier.Split(':')[0];
                _ioBlockIdToInput.Add(new Guid(blockIdString), mappingStructure);
            }
        }

        /// <summary>
        /// Rebuilds persisted ports. Data ports become dynamic ports allowing both modes and every
        /// data type. Event ports keep their persisted direction. A missing display name falls back
        /// to the default name of the input or output port for that direction.
        /// </summary>
        private void CreatePorts(List<IPersistentWorkflowPort> source)
        {
            var toAdd = new List<IPortDescriptor>();
            for (var i = 0; i < source.Count; i++)
            {
                var port = source[i];
                IPortDescriptor descriptor;
                if (port.Type == PortClass.DataPort)
                {
                    var name = port.DisplayName;
                    if (name == null)
                    {
                        if (port.Direction == PortDirection.In)
                            name = TemplateInputBlock.InputValuePort.DisplayName;
                        else
                            name = TemplateOutputBlock.OutputValuePort.DisplayName;
                    }

                    descriptor = new DynamicPortDescriptor(port.Identifier, name,
                        port.Direction, AllowedPortModes.Both, null, AllDataTypes.List);
                    toAdd.Add(descriptor);
                }
                else
                {
                    if (port.Direction == PortDirection.In)
                    {
                        var name = port.DisplayName ?? TemplateInputBlock.InputEventPort.DisplayName;
                        descriptor = new EventInPortDescriptor(port.Identifier, name, null);
                    }
                    else
                    {
                        var name = port.DisplayName ?? TemplateOutputBlock.OutputEventPort.DisplayName;
                        descriptor = new EventOutPortDescriptor(port.Identifier, name, null);
                    }

                    toAdd.Add(descriptor);
                }
            }

            // All ports are created in one call, so their order matches source.
            var blockPorts = CreateDesignTimePorts(toAdd);
            // An InvalidOperationException from AddPorts is swallowed, and the mapping entries are
            // still recorded for every created port.
            try
            {
                AddPorts(blockPorts);
            }
            catch (InvalidOperationException)
            {
                // empty block
            }

            // add mapping structure from block guid to created ports
            for (var i = 0; i < blockPorts.Count; i++)
            {
                var blockPort = blockPorts[i];
                var mappingStructure = new IoPortMappingStructure
                {
                    BlockPort = blockPort,
                };

                // Same "ioBlockId:portId" parsing as for inputs, with the same FormatException and
                // duplicate-key behaviour.
                var blockIdString = blockPort.Identifier.Split(':')[0];
                _ioBlockIdToPort.Add(new Guid(blockIdString), mappingStructure);
            }
        }

        /// <summary>
        /// Rebuilds persisted template properties. Only identifiers ending in the input value port
        /// identifier are taken, so unrelated properties in source are skipped. Each becomes a bool
        /// property accepting every data type, with a trailing space appended to its display name,
        /// as the other property builders also do.
        /// </summary>
        private void CreateProperties(IList<IPersistentWorkflowProperty> source)
        {
            var toAdd = new List<BlockPropertyDescriptor>();
            for (int i = 0; i < source.Count; i++)
            {
                var inputValue = source[i];
                // An ordinal comparison keeps the suffix match independent of culture.
                if (inputValue.Identifier.EndsWith(TemplateInputBlock.InputValuePort.Identifier, StringComparison.Ordinal))
                {
                    var name = inputValue.DisplayName ?? TemplateInputBlock.InputValuePort.DisplayName;
                    BlockPropertyDescriptor desc = new BoolBlockPropertyDescriptor(inputValue.Identifier, name + " ",
                        false, WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                        "SomeDescription", null, AllDataTypes.List);
                    toAdd.Add(desc);
                }
            }

            var properties = CreateDesignTimeProperties(toAdd);

            // The properties are added to the block before they are mapped, so ActOnTemplateLoaded
            // can later find them in Properties.
            AddProperties(properties);
            for (var i = 0; i < properties.Count; i++)
            {
                var property = properties[i];

                var mappingStructure = new IoPropertyMappingStructure
                {
                    BlockProperty = property,
                };

                // The key is the io block id taken from the part of the identifier before the
                // first colon.
                var blockIdString = property.Identifier.Split(':')[0];
                _ioBlockIdToProperty.Add(new Guid(blockIdString), mappingStructure);
            }
        }

        /// <summary>
        /// Handles one newly added block. The template itself and blocks on other tabs are ignored.
        /// Io blocks are given a unique name, a rename veto and a template member, and
        /// instance-creating blocks get their target id exposed.
        /// </summary>
        private void CreateIos(IDesignTimeBlock currentBlock)
        {
            if (ReferenceEquals(this, currentBlock)) return;
            if (currentBlock.ShowTab != Id) return;
            if (currentBlock.Type == TemplateInputBlock.Type)
            {
                // Example: if "In" is already taken and another input named "In" arrives,
                // SuggestName returns a different name, and that name is written back to the
                // block.
                currentBlock.DisplayName = _uniqueInputNames.SuggestName(currentBlock.DisplayName);
                var nameProperty = currentBlock.GetProperty(TemplateInputBlock.InputNameProperty);
                nameProperty.PropertyChanging += HandleInputNamePropertyPropertyChanging;
                // The input descriptors are passed because AddTemplateIo is shared between inputs
                // and outputs.
                AddTemplateIo(currentBlock, PortDirection.In,
                    TemplateInputBlock.InputValuePort,
                    TemplateInputBlock.InputEventPort, TemplateInputBlock.InputNameProperty,
                    TemplateInputBlock.PortTypeProperty, TemplateInputBlock.AllowedPortModesProperty);
            }
            else if (currentBlock.Type == TemplateOutputBlock.Type)
            {
                currentBlock.DisplayName = _uniqueOutputNames.SuggestName(currentBlock.DisplayName);
                var nameProperty = currentBlock.GetProperty(TemplateOutputBlock.OutputNameProperty);
                nameProperty.PropertyChanging += HandleOutputNamePropertyPropertyChanging;
                AddTemplateIo(currentBlock, PortDirection.Out,
                    TemplateOutputBlock.OutputValuePort,
                    TemplateOutputBlock.OutputEventPort, TemplateOutputBlock.OutputNameProperty,
                    TemplateOutputBlock.PortTypeProperty, TemplateOutputBlock.AllowedPortModesProperty);
            }
            else if (Owner.BlockDictionary[currentBlock.Type].CreatesInstanceBasedBlocks)
            {
                // Uses the owner's block dictionary entry for the type, so a block type missing
                // from BlockDictionary throws here.
                AddTargetIdProperty(currentBlock);
            }
        }

        /// <summary>
        /// Adds the block's own target id property instance to the template, renames it "&lt;block
        /// name&gt; Target", keeps that name in step with later renames, and registers the change
        /// veto. Blocks without a target id property are left alone. Registering the same block
        /// twice throws from Dictionary.Add.
        /// </summary>
        private void AddTargetIdProperty(IDesignTimeBlock currentBlock)
        {
            var targetIdProperty =
                currentBlock.GetProperty(TargetBasedBlock.TargetId);

            if (targetIdProperty != null)
            {
                AddProperties(new List<IDesignTimeBlockProperty>{targetIdProperty});
                targetIdProperty.PropertyChanging += HandleTargetIdPropertyPropertyChanging;
                targetIdProperty.DisplayName = currentBlock.DisplayName + " Target";
                currentBlock.DisplayNameChanged += HandleCurrentBlockDisplayNameChanged;
                _targetBasedBlockToTargetIdProperty.Add(currentBlock, targetIdProperty);
            }
        }

        /// <summary>
        /// Reverses AddTargetIdProperty: removes the property from the template, detaches both
        /// handlers and forgets the block. The " Target" display name is left as it was.
        /// </summary>
        private void RemoveTargetIdProperty(IDesignTimeBlock currentBlock)
        {
            var targetIdProperty =
                currentBlock.GetProperty(TargetBasedBlock.TargetId);

            if (targetIdProperty != null)
            {
                RemoveProperties(new List<IDesignTimeBlockProperty>{targetIdProperty});
                targetIdProperty.PropertyChanging -= HandleTargetIdPropertyPropertyChanging;
                
                currentBlock.DisplayNameChanged -= HandleCurrentBlockDisplayNameChanged;
                _targetBasedBlockToTargetIdProperty.Remove(currentBlock);
            }
        }

        /// <summary>
        /// Rebuilds an io block's port or interchangeable input while keeping its connections. Each
        /// connection is saved as a pair of the peer port and its signal flag id, the member is
        /// removed and re-added, and the pairs are reconnected. Property-only mappings match
        /// neither lookup, so nothing happens for them.
        /// </summary>
        private void ReplaceTemplateIo(IDesignTimeBlock ioBlock)
        {
            // get the port/input matching this ioBlock
            IoPortMappingStructure port;
            IoInputMappingStructure input = null;
            // Because of short-circuit evaluation, the input dictionary is searched only when no
            // port entry exists, so input stays null whenever a port was found.
            if (_ioBlockIdToPort.TryGetValue(ioBlock.Id, out port) ||
                _ioBlockIdToInput.TryGetValue(ioBlock.Id, out input))
            {
                var connectionsList =
                    new List<Tuple<IDesignTimePort, Guid>>();
                // For an input the template-side port receives connections, so each saved peer is
                // the connection's OutPort.
                if (ioBlock is TemplateInputDesignTimeBlock)
                {
                    // if there are any connections we need to save them
                    string identifier = null;
                    if (port != null)
                    {
                        // save the connections to the port
                        identifier = port.BlockPort.Identifier;
                        for (var j = 0; j < port.BlockPort.Connections.Count; j++)
                        {
                            var connection = port.BlockPort.Connections[j];
                            var item = new Tuple<IDesignTimePort, Guid>(connection.OutPort, connection.SignalFlagId);
                            connectionsList.Add(item);
                        }
                    }
                    else if (input != null && input.BlockInput.CurrentContentType == InterchangeableInputType.Port)
                    {
                        // save the connections to the input, if its a port type
                        var content = (IDesignTimePort) input.BlockInput.CurrentContent;
                        identifier = content.Identifier;
                        for (var j = 0; j < content.Connections.Count; j++)
                        {
                            var connection = content.Connections[j];
                            var item = new Tuple<IDesignTimePort, Guid>(connection.OutPort, connection.SignalFlagId);
                            connectionsList.Add(item);
                        }
                    }

                    // RemoveTemplateIo deletes the dictionary entry, so AddTemplateIo builds a
                    // fresh member using the io block's current modes.
                    RemoveTemplateIo(ioBlock, TemplateInputBlock.InputNameProperty,
                        TemplateInputBlock.PortTypeProperty);
                    AddTemplateIo(ioBlock, PortDirection.In,
                        TemplateInputBlock.InputValuePort,
                        TemplateInputBlock.InputEventPort, TemplateInputBlock.InputNameProperty,
                        TemplateInputBlock.PortTypeProperty, TemplateInputBlock.AllowedPortModesProperty);

                    // since we removed all the ports from the block we just need to grab them again based on the guid
                    if (port != null)
                    {
                        if (!string.IsNullOrEmpty(identifier))
                        {
                            port.BlockPort = GetPort(identifier);
                            for (var j = 0; j < connectionsList.Count; j++)
                                port.BlockPort.Connect(connectionsList[j].Item1, connectionsList[j].Item2);
                        }
                    }
                    else if (input != null && input.BlockInput.CurrentContentType == InterchangeableInputType.Port)
                    {
                        // The rebuilt input is looked up by the identifier of its former port
                        // content, which is shared by the input.
                        input.BlockInput = GetInput(identifier);
                        var content = (IDesignTimePort) input.BlockInput.CurrentContent;
                        for (var j = 0; j < connectionsList.Count; j++)
                        {
                            content.Connect(connectionsList[j].Item1, connectionsList[j].Item2);
                        }
                    }
                }
                else
                {
                    // Outputs exist only as ports. Their saved peers are the connections' InPort
                    // because the template-side port is the sending end.
                    var identifier = "";
                    if (port != null)
                    {
                        // save the connections to the port
                        identifier = port.BlockPort.Identifier;
                        for (var j = 0; j < port.BlockPort.Connections.Count; j++)
                        {
                            var connection = port.BlockPort.Connections[j];
                            var item = new Tuple<IDesignTimePort, Guid>(connection.InPort, connection.SignalFlagId);
                            connectionsList.Add(item);
                        }
                    }

                    RemoveTemplateIo(ioBlock, TemplateOutputBlock.OutputNameProperty,
                        TemplateOutputBlock.PortTypeProperty);

                    AddTemplateIo(ioBlock, PortDirection.Out, TemplateOutputBlock.OutputValuePort,
                        TemplateOutputBlock.OutputEventPort, TemplateOutputBlock.OutputNameProperty,
                        TemplateOutputBlock.PortTypeProperty, TemplateOutputBlock.AllowedPortModesProperty);

                    if (port != null)
                    {
                        // An empty identifier means no port was saved, so reconnecting is skipped.
                        if (!string.IsNullOrEmpty(identifier))
                        {
                            port.BlockPort = GetPort(identifier);
                            for (var j = 0; j < connectionsList.Count; j++)
                                port.BlockPort.Connect(connectionsList[j].Item1, connectionsList[j].Item2);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the template member for an io block according to its input type. Blocks without
        /// an input type property, such as outputs, always become ports.
        /// </summary>
        private void AddTemplateIo(IDesignTimeBlock ioBlock, PortDirection direction,
            DynamicPortDescriptor dataPortDescriptor, IPortDescriptor eventPortDescriptor,
            StringBlockPropertyDescriptor namePropertyDescriptor, EnumBlockPropertyDescriptor<PortType> portTypePropertyDescriptor,
            EnumBlockPropertyDescriptor<PossiblePortModes> allowedPortModesPropertyDescriptor)
        {
            var possibleInputType =
                (EnumDesignTimeBlockProperty<InputType>) ioBlock.GetProperty(TemplateInputBlock.InputTypeProperty);
            var inputType = InputType.Port;
            if (possibleInputType != null)
            {
                inputType = possibleInputType.Value;
                // The type switch must be observed so the io can be rebuilt as a port, an input or
                // a property. Any earlier subscription is dropped first so it is held only once.
                possibleInputType.PropertyChanged -= HandleInputTypePropertyChanged;
                possibleInputType.PropertyChanged += HandleInputTypePropertyChanged;
            }

            // The Port branch also covers event ports. The Input and Property branches always use
            // the template input descriptors.
            switch (inputType)
            {
                case InputType.Port:
                    CreatePort(ioBlock, direction, dataPortDescriptor, eventPortDescriptor, namePropertyDescriptor,
                        portTypePropertyDescriptor, allowedPortModesPropertyDescriptor);
                    break;
                case InputType.Input:
                    CreateInput(ioBlock);
                    break;
                case InputType.Property:
                    CreateProperty(ioBlock);
                    break;
                default:
                    // Reached only for an InputType value outside the three handled cases.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Removes the template member for an io block and detaches the handlers attached when it
        /// was created. It checks the port, property and input mappings in that order and stops
        /// after the first one found. The name is released from both registries because the caller
        /// may pass either an input or an output block.
        /// </summary>
        private void RemoveTemplateIo(IDesignTimeBlock ioBlock,
            StringBlockPropertyDescriptor namePropertyDescriptor, EnumBlockPropertyDescriptor<PortType> portTypePropertyDescriptor)
        {
            _uniqueInputNames.ReleaseName(ioBlock.DisplayName);
            _uniqueOutputNames.ReleaseName(ioBlock.DisplayName);
            if (_ioBlockIdToPort.TryGetValue(ioBlock.Id, out var port))
            {
                // remove the actual port
                var blockPort = port.BlockPort;
                // The port is located by identifier to obtain its index. The mapping entry is
                // dropped only when a matching port is actually found.
                for (var i = 0; i < Ports.Count; i++)
                {
                    if (Ports[i].Identifier == blockPort.Identifier)
                    {
                        _ioBlockIdToPort.Remove(ioBlock.Id);
                        RemovePorts(i, 1);

                        // unsubscribe from block modification events, in case they modify the block while it is gone
                        var portType =
                            (EnumDesignTimeBlockProperty<PortType>) ioBlock.GetProperty(portTypePropertyDescriptor);
                        portType.PropertyChanged -= HandlePortTypePropertyChanged;

                        var name =
                            (StringDesignTimeBlockProperty) ioBlock.GetProperty(namePropertyDescriptor);
                        name.PropertyChanged -= HandlePortNamePropertyChanged;
                        // Only data interface ports had data type and allowed-modes handlers, so
                        // event ports skip this block.
                        var dataPort = port.InterfacePort as IDesignTimeDataPort;
                        if (dataPort != null)
                        {
                            dataPort.DataTypeChanged -= HandleDataPortDataTypeChanged;

                            var portModes =
                                (EnumDesignTimeBlockProperty<PossiblePortModes>) port.InterfacePortModesProperty;
                            portModes.PropertyChanged -= HandleAllowedPortModesPropertyChanged;
                        }

                        // Output blocks have no input type property and return null here, so the
                        // unsubscribe is skipped for them.
                        var inputType = (EnumDesignTimeBlockProperty<InputType>) ioBlock.GetProperty(TemplateInputBlock.InputTypeProperty);
                        if (inputType != null)
                            inputType.PropertyChanged -= HandleInputTypePropertyChanged;
                        break;
                    }
                }

                return;
            }

            // or its a property
            if (_ioBlockIdToProperty.TryGetValue(ioBlock.Id, out var prop))
            {
                // remove the actual property
                var blockProperty = prop.BlockProperty;
                // Same index search as for ports, but over Properties.
                for (var i = 0; i < Properties.Count; i++)
                {
                    if (Properties[i].Identifier == blockProperty.Identifier)
                    {
                        _ioBlockIdToProperty.Remove(ioBlock.Id);
                        RemoveProperties(i, 1);

                        // unsubscribe from block modification events, in case they modify the block while it is gone
                        var name =
                            (StringDesignTimeBlockProperty) ioBlock.GetProperty(namePropertyDescriptor);
                        name.PropertyChanged -= HandlePortNamePropertyChanged;
                        var dataPort = prop.InterfacePort as IDesignTimeDataPort;
                        if (dataPort != null)
                        {
                            dataPort.DataTypeChanged -= HandleDataPortDataTypeChanged;
                        }

                        // Detaches the handler that CreateProperty attached to the template
                        // property itself.
                        prop.BlockProperty.DataTypeChanged -= HandlePropertyDataTypeChanged;
                        break;
                    }
                }

                return;
            }

            // or its an input
            if (_ioBlockIdToInput.TryGetValue(ioBlock.Id, out var inp))
            {
                // remove the actual input
                var blockInput = inp.BlockInput;
                // Same index search over InterchangeableInputs, followed by the input-specific
                // unsubscribes.
                for (var i = 0; i < InterchangeableInputs.Count; i++)
                {
                    if (InterchangeableInputs[i].Identifier == blockInput.Identifier)
                    {
                        _ioBlockIdToInput.Remove(ioBlock.Id);
                        RemoveInterchangeableInputs(i, 1);

                        // unsubscribe from block modification events, in case they modify the block while it is gone
                        var name =
                            (StringDesignTimeBlockProperty) ioBlock.GetProperty(namePropertyDescriptor);
                        name.PropertyChanged -= HandlePortNamePropertyChanged;
                        var dataPort = inp.InterfacePort as IDesignTimeDataPort;
                        if (dataPort != null)
                        {
                            dataPort.DataTypeChanged -= HandleDataPortDataTypeChanged;

                            var portModes =
                                (EnumDesignTimeBlockProperty<PossiblePortModes>)inp.InterfacePortModesProperty;
                            portModes.PropertyChanged -= HandleAllowedPortModesPropertyChanged;
                        }
                        // Stops the initial-value copy that CreateInput subscribed on content
                        // switches.
                        inp.BlockInput.CurrentContentChanged -= HandleBlockInputCurrentContentChanged;

                        break;
                    }
                }
            }
        }


        /// <summary>
        /// Creates a port at runtime
        /// </summary>
        /// <param name="ioBlock">The Block this port belongs to</param>
        /// <param name="direction">The direction Of the port</param>
        /// <param name="dataPortDescriptor">The data port descriptor of the port</param>
        /// <param name="eventPortDescriptor">The event port descriptor of the port</param>
        /// <param name="namePropertyDescriptor">The name property descriptor of the block</param>
        /// <param name="portTypePropertyDescriptor">The port type property descriptor of the block</param>
        /// <param name="allowedPortModesPropertyDescriptor">the allowed port modes descriptor of the block</param>
        private void CreatePort(IDesignTimeBlock ioBlock, PortDirection direction,
            DynamicPortDescriptor dataPortDescriptor,
            IPortDescriptor eventPortDescriptor, StringBlockPropertyDescriptor namePropertyDescriptor,
            EnumBlockPropertyDescriptor<PortType> portTypePropertyDescriptor,
            EnumBlockPropertyDescriptor<PossiblePortModes> allowedPortModesPropertyDescriptor)
        {
            // Chooses the data or event builder from the io block's current port type.
            var portType = (EnumDesignTimeBlockProperty<PortType>) ioBlock.GetProperty(portTypePropertyDescriptor);
            if (portType.Value == PortType.Data)
            {
                CreateDataPort(ioBlock, direction, dataPortDescriptor, namePropertyDescriptor,
                    allowedPortModesPropertyDescriptor);
            }
            else
            {
                CreateEventPort(ioBlock, eventPortDescriptor, namePropertyDescriptor);
            }

            // Subscribed after the port is built, so a later data/event switch reaches
            // HandlePortTypePropertyChanged and triggers a rebuild.
            portType.PropertyChanged += HandlePortTypePropertyChanged;
        }

        /// <summary>
        /// Creates a data port at runtime
        /// </summary>
        private void CreateDataPort(IDesignTimeBlock ioBlock, PortDirection direction,
            DynamicPortDescriptor blockPortDescriptor,
            StringBlockPropertyDescriptor namePropertyDescriptor, EnumBlockPropertyDescriptor<PossiblePortModes> allowedPortModesPropertyDescriptor)
        {
            // add the port into dynamic workflow area
            var intport = (IDesignTimeDataPort) ioBlock.GetPort(blockPortDescriptor);
            // The name and allowed modes are read from the io block and used both to create the
            // port and to react to later changes.
            var name = (StringDesignTimeBlockProperty) ioBlock.GetProperty(namePropertyDescriptor);
            var allowedPortModes = (EnumDesignTimeBlockProperty<PossiblePortModes>) ioBlock.GetProperty(allowedPortModesPropertyDescriptor);
            // With no existing entry, a new dynamic port "ioBlockId:interfacePortId" is created
            // with the io block's name, direction and mapped modes, and the data type of the
            // interface port is copied onto it. Example: block G with interface port "value" gives
            // "G:value".
            if (!_ioBlockIdToPort.TryGetValue(ioBlock.Id, out var structure))
            {
                DataPortDescriptor descriptor = new DynamicPortDescriptor(
                    GenerateIoId(ioBlock.Id.ToString(), intport.Identifier), name.Value,
                    direction, MapPortMode(allowedPortModes.Value), null, AllDataTypes.List);
                // Exactly one descriptor is passed, so ports[0] is the only created port.
                var ports = CreateDesignTimePorts(descriptor);
                ((IDynamicDesignTimeDataPort) ports[0]).CurrentDataType = intport.CurrentDataType;

                // As in CreatePorts, an InvalidOperationException from AddPorts is swallowed and
                // the mapping is still recorded.
                try
                {
                    AddPorts(ports);
                }
                catch (InvalidOperationException)
                {
                    // empty block
                }

                structure = new IoPortMappingStructure
                {
                    BlockPort = ports[0],
                    InterfacePort = intport,
                    InterfacePortModesProperty = allowedPortModes
                };

                _ioBlockIdToPort.Add(ioBlock.Id, structure);
            }
            else
            {
                // An entry already exists when it was loaded from persisted data. The interface
                // side is rebound, and the same port object is removed and added back.
                structure.InterfacePort = intport;
                structure.InterfacePortModesProperty = allowedPortModes;
                
                //we delete the blockport, because we can not change the porttype with the existing blockport
                var ports = new IDesignTimePort[]
                {
                    structure.BlockPort
                };
                PersistentWorkflowSignalFlag persistentSignal = null;
                // For an outgoing port with signal flags, the first flag is saved to its
                // persistent form before removal, because removing the port detaches it.
                if (structure.BlockPort.Direction == PortDirection.Out && structure.BlockPort.SignalFlags.Count > 0)
                {
                    var signalFlag = structure.BlockPort.Owner.Owner.GetSignalFlag(structure.BlockPort.SignalFlags[0]);
                    persistentSignal = PersistentModelWriter.SavePersistentSignalFlag(signalFlag);
                }
                RemovePorts(ports);
                //Now create a the blockport with the new Port Type (DataPort)
                try
                {
                    if (persistentSignal != null)
                    {
                        // The saved flag is reloaded into the owning model and reattached to the
                        // port before the port is added back.
                        var newSignal = PersistentModelReader.LoadPersistentSignalFlag(structure.BlockPort.Owner.Owner, persistentSignal, ports);
                        newSignal.AddPort(structure.BlockPort);
                        structure.BlockPort.AddSignalFlag(newSignal.Id);
                    }
                    AddPorts(ports);
                }
                catch (InvalidOperationException)
                {
                    // empty block
                }
            }

            // Name, data type and mode changes on the io block are pushed onto the template port
            // by the matching handlers.
            name.PropertyChanged += HandlePortNamePropertyChanged;
            intport.DataTypeChanged += HandleDataPortDataTypeChanged;
            allowedPortModes.PropertyChanged += HandleAllowedPortModesPropertyChanged;
        }
        
        /// <summary>
        /// Builds or refreshes the template event port. The direction is mirrored: an event-in
        /// interface port produces an event-out template port, and any other port produces an
        /// event-in template port.
        /// </summary>
        private void CreateEventPort(IDesignTimeBlock ioBlock, IPortDescriptor blockPortDescriptor,
            StringBlockPropertyDescriptor namePropertyDescriptor)
        {
            var name = (StringDesignTimeBlockProperty) ioBlock.GetProperty(namePropertyDescriptor);
            // add the port into dynamic workflow area
            var intport = ioBlock.GetPort(blockPortDescriptor);
            // The new port uses the same "ioBlockId:portId" identifier scheme as data ports.
            if (!_ioBlockIdToPort.TryGetValue(ioBlock.Id, out var structure))
            {
                IPortDescriptor descriptor;
                if (intport is IDesignTimeEventInPort)
                {
                    descriptor = new EventOutPortDescriptor(
                        GenerateIoId(ioBlock.Id.ToString(), intport.Identifier), name.Value, null);
                }
                else
                {
                    descriptor = new EventInPortDescriptor(
                        GenerateIoId(ioBlock.Id.ToString(), intport.Identifier), name.Value, null);
                }

                var ports = CreateDesignTimePorts(descriptor);
                // Unlike the data-port path, this AddPorts call is not wrapped in a catch.
                AddPorts(ports);
                structure = new IoPortMappingStructure
                {
                    BlockPort = ports[0],
                    InterfacePort = intport,
                };

                _ioBlockIdToPort.Add(ioBlock.Id, structure);
            }
            else
            {
                // For an existing entry, only the interface port is rebound, and the same template
                // port is removed and added back.
                structure.InterfacePort = intport;
                
                var ports = new IDesignTimePort[]
                {
                    structure.BlockPort
                };
                RemovePorts(ports);
                AddPorts(ports);
            }

            // Event ports have no data type or modes, so only the name is tracked.
            name.PropertyChanged += HandlePortNamePropertyChanged;
        }

        /// <summary>
        /// Builds or refreshes an interchangeable input for a data input. The port and property
        /// halves share the identifier "ioBlockId:portId", the property's name gets a trailing
        /// space, and the port content takes the interface port's data type and name.
        /// </summary>
        private void CreateInput(IDesignTimeBlock ioBlock)
        {
            var intport = (IDesignTimeDataPort) ioBlock.GetPort(TemplateInputBlock.InputValuePort);
            var name = (StringDesignTimeBlockProperty) ioBlock.GetProperty(TemplateInputBlock.InputNameProperty);
            var allowedPortModes = (EnumDesignTimeBlockProperty<PossiblePortModes>) ioBlock.GetProperty(TemplateInputBlock.AllowedPortModesProperty);
            // With no existing entry, a new input is created. Otherwise the existing input is
            // renamed, rebound, and removed and added back.
            if (!_ioBlockIdToInput.TryGetValue(ioBlock.Id, out var structure))
            {
                // add the port into dynamic workflow area
                var uniquePort = GenerateIoId(ioBlock.Id.ToString(), intport.Identifier);
                var descriptor = new InterchangeableInputDescriptor(new DynamicPortDescriptor(
                        uniquePort, name.Value,
                        PortDirection.In, MapPortMode(allowedPortModes.Value), null, AllDataTypes.List),
                    new BoolBlockPropertyDescriptor(uniquePort, name.Value + " ", false,
                        WorkflowPropertyAccess.DesignTimeRuntimeReadable, "SomeDescription", null,
                        AllDataTypes.List), InterchangeableInputType.Port);

                // A single descriptor is passed, so inputs[0] is the created input, and its
                // initial content is the port because the descriptor starts in Port mode.
                var inputs = CreateDesignTimeInterchangableInputs(descriptor);
                var dynPortDescription = ((IDesignTimeDataPort) inputs[0].CurrentContent);
                dynPortDescription.CurrentDataType = intport.CurrentDataType;
                dynPortDescription.DisplayName = name.Value;
                AddInterchangeableInputs(inputs);

                structure = new IoInputMappingStructure
                {
                    BlockInput = inputs[0],
                    InterfacePort = intport,
                    InterfacePortModesProperty = allowedPortModes
                };

                _ioBlockIdToInput.Add(ioBlock.Id, structure);
            }
            else
            {
                structure.BlockInput.CurrentContent.DisplayName = name.Value;
                structure.InterfacePort = intport;
                structure.InterfacePortModesProperty = allowedPortModes;
                
                var inputs = new IDesignTimeInterchangeableInput[]
                {
                    structure.BlockInput,
                };
                RemoveInterchangeableInputs(inputs);
                AddInterchangeableInputs(inputs);
            }

            // The content-change subscription copies the io block's initial value when the input
            // switches to its property content.
            structure.BlockInput.CurrentContentChanged += HandleBlockInputCurrentContentChanged;
            name.PropertyChanged += HandlePortNamePropertyChanged;
            intport.DataTypeChanged += HandleDataPortDataTypeChanged;
            allowedPortModes.PropertyChanged += HandleAllowedPortModesPropertyChanged;
        }

        /// <summary>
        /// Builds or refreshes a template property for a data input. A placeholder bool descriptor
        /// is turned into one that suits the interface port's current data type, and the resulting
        /// instance is owned by this block.
        /// </summary>
        private void CreateProperty(IDesignTimeBlock ioBlock)
        {
            var intport = (IDesignTimeDataPort) ioBlock.GetPort(TemplateInputBlock.InputValuePort);
            var name = (StringDesignTimeBlockProperty) ioBlock.GetProperty(TemplateInputBlock.InputNameProperty);
            if (!_ioBlockIdToProperty.TryGetValue(ioBlock.Id, out var structure))
            {
                var uniqueProp = GenerateIoId(ioBlock.Id.ToString(), intport.Identifier);
                // add the port into dynamic workflow area
                BlockPropertyDescriptor descriptor1 = new BoolBlockPropertyDescriptor(
                        uniqueProp, name.Value + " ", false, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "SomeDescription", null,
                        AllDataTypes.List);

                // CreateSuitableDescriptor replaces the placeholder so the property matches the
                // data type the interface port currently has.
                var descriptor = ((IBlockDataTypeInternal) intport.CurrentDataType).CreateSuitableDescriptor(descriptor1);

                IDesignTimeBlockProperty property = descriptor.CreateDesignTimeInstance(this);
                property.DisplayName = name.Value;
                AddProperties(new List<IDesignTimeBlockProperty> { property });

                structure = new IoPropertyMappingStructure
                {
                    BlockProperty = property,
                    InterfacePort = intport,
                };
                // Template-side type changes are pushed back to the interface port by
                // HandlePropertyDataTypeChanged.
                property.DataTypeChanged += HandlePropertyDataTypeChanged;
                _ioBlockIdToProperty.Add(ioBlock.Id, structure);
            }
            else
            {
                // For an existing, persisted entry only the interface port is rebound. The
                // property itself is kept.
                structure.InterfacePort = intport;
            }

            name.PropertyChanged += HandlePortNamePropertyChanged;
            intport.DataTypeChanged += HandleDataPortDataTypeChanged;
        }

        /// <summary>
        /// Unwinds every io mapping that has an interface port, then empties both name registries.
        /// Entries that were never wired to an interface port are not collected, so they stay in
        /// the dictionaries.
        /// </summary>
        private void ClearAllIoBlocks()
        {
            // since calling RemoveTemplateIo will alter the collection we are enumerating we have to
            // add it to a new list
            // locking on the enumeration wont work in case the value is accessed elsewhere
            // using a concurrent dictionary might work too.
            var toRemove = new List<IDesignTimeBlock>();
            foreach (var mappingStructure in _ioBlockIdToPort.Values)
                if (mappingStructure.InterfacePort != null)
                    toRemove.Add(mappingStructure.InterfacePort.Owner);
            foreach (var mappingStructure in _ioBlockIdToInput.Values)
                if (mappingStructure.InterfacePort != null)
                    toRemove.Add(mappingStructure.InterfacePort.Owner);
            foreach (var mappingStructure in _ioBlockIdToProperty.Values)
                if (mappingStructure.InterfacePort != null)
                    toRemove.Add(mappingStructure.InterfacePort.Owner);

            // Each owner is dispatched by type to the matching descriptors. Owners of any other
            // type are ignored.
            for (var i = 0; i < toRemove.Count; i++)
            {
                var ioBlock = toRemove[i];
            if (ioBlock.Type == TemplateInputBlock.Type) 
                    RemoveTemplateIo(ioBlock, TemplateInputBlock.InputNameProperty, TemplateInputBlock.PortTypeProperty);
            else if (ioBlock.Type == TemplateOutputBlock.Type)
                    RemoveTemplateIo(ioBlock, TemplateOutputBlock.OutputNameProperty,
                        TemplateOutputBlock.PortTypeProperty);
            }

            // Names are cleared after the removals, which also release names one by one.
            _uniqueInputNames.Clear();
            _uniqueOutputNames.Clear();
        }

        /// <summary>
        /// Keeps the template in step with the owner's block list. A clear unwinds everything,
        /// removed blocks on this tab lose their template members, and added blocks are passed to
        /// CreateIos. Within one event, removals are handled before additions.
        /// </summary>
        private void HandleDesignTimeModelBlocksChanged(object sender,
            ListChangedEventArgs<IDesignTimeBlock> e)
        {
            // if the model asked to be cleared, remove all the ios
            if (e.Action == ListAction.Clear)
            {
                ClearAllIoBlocks();
                return;
            }

            // if the model asked for some item to be removed, do some preventive checks
            // may have been removed because of a deletion from workflow
            if (e.OldItems != null)
            {
                for (var i = 0; i < e.OldItems.Count; i++)
                {
                    var currentBlock = e.OldItems[i];
                    // Skips the template itself and blocks that do not belong to this template's
                    // tab.
                    if (ReferenceEquals(this, currentBlock) || currentBlock.ShowTab != Id) continue;

                    if (currentBlock.Type == TemplateInputBlock.Type) 
                    {
                        var name =
                            currentBlock.GetProperty(TemplateInputBlock.InputNameProperty);
                        // Drops the rename veto before the member is removed, so the removed
                        // block's name no longer reaches the registry.
                        name.PropertyChanging -= HandleInputNamePropertyPropertyChanging;

                        RemoveTemplateIo(currentBlock, TemplateInputBlock.InputNameProperty,
                            TemplateInputBlock.PortTypeProperty);
                    }
                    else if (currentBlock.Type == TemplateOutputBlock.Type)
                    {
                        var name =
                            currentBlock.GetProperty(TemplateOutputBlock.OutputNameProperty);
                        name.PropertyChanging -= HandleOutputNamePropertyPropertyChanging;
                        RemoveTemplateIo(currentBlock, TemplateOutputBlock.OutputNameProperty, TemplateOutputBlock.PortTypeProperty);
                    }
                    else if (Owner.BlockDictionary[currentBlock.Type].CreatesInstanceBasedBlocks)
                    {
                        // Instance-creating blocks had only their target id exposed, so that is
                        // all that is undone.
                        RemoveTargetIdProperty(currentBlock);
                    }
                }
            }

            // if the model asked for something to be added, add all the things
            if (e.NewItems != null) for (var i = 0; i < e.NewItems.Count; i++) CreateIos(e.NewItems[i]);
        }

        /// <summary>
        /// An input switched between port, input and property form. The old member is removed and a
        /// new one built in the new form. AddTemplateIo subscribes this handler again without
        /// duplicating it.
        /// </summary>
        private void HandleInputTypePropertyChanged(object sender, DesignTimeBlockPropertyEventArgs e)
        {
            var input = (TemplateInputDesignTimeBlock) e.Property.Owner;
            RemoveTemplateIo(input, TemplateInputBlock.InputNameProperty, TemplateInputBlock.PortTypeProperty);
            AddTemplateIo(input, PortDirection.In,
                TemplateInputBlock.InputValuePort,
                TemplateInputBlock.InputEventPort, TemplateInputBlock.InputNameProperty,
                TemplateInputBlock.PortTypeProperty, TemplateInputBlock.AllowedPortModesProperty);
        }

        /// <summary>
        /// Outside model loading, when an interchangeable input switches to its property content,
        /// the io block's initial value is copied into that property. Identifiers not in "guid:id"
        /// form give Guid.Empty and are ignored.
        /// </summary>
        private void HandleBlockInputCurrentContentChanged(object sender, ValueChangedEventArgs<IInterchangeableInputContent> e)
        {
            if (!Owner.IsModelLoading)
            {
                // update the name and initial value property when its being changed
                if (e.NewValue is IDesignTimeBlockProperty property)
                {
                    var guid = GetIoBlockIdFromStringIdentifier(property.Identifier);
                    if (guid != Guid.Empty && _ioBlockIdToInput.TryGetValue(guid, out var structure))
                    {
                        var initialValue = structure.InterfacePort.Owner.FindPropertyByIdentifier(
                            TemplateInputDesignTimeBlock.PropertyInitialValueId);
                        if (initialValue != null)
                            property.Value = initialValue.Value;
                    }
                }
            }
        }

        /// <summary>
        /// The sender is the name property of an io block. Its owner id selects the mapping,
        /// checked in the order port, property, input, and the new name becomes the display name of
        /// the template member.
        /// </summary>
        private void HandlePortNamePropertyChanged(object sender, DesignTimeBlockPropertyEventArgs e)
        {
            if (_ioBlockIdToPort.TryGetValue(((IDesignTimeBlockProperty) sender).Owner.Id, out var port))
                port.BlockPort.DisplayName = (string) e.Property.Value;
            else
            {
                if (_ioBlockIdToProperty.TryGetValue(((IDesignTimeBlockProperty) sender).Owner.Id, out var prop))
                    prop.BlockProperty.DisplayName = (string) e.Property.Value;
                else
                {
                    if (_ioBlockIdToInput.TryGetValue(((IDesignTimeBlockProperty) sender).Owner.Id, out var input))
                        input.BlockInput.CurrentContent.DisplayName = (string) e.Property.Value;
                }
            }
        }

        /// <summary>
        /// Mirrors an interface port's new data type onto the template member. For an
        /// interchangeable input, whichever content is current (port or property) is updated.
        /// </summary>
        private void HandleDataPortDataTypeChanged(object sender,
            ValueChangedEventArgs<IBlockDataType> e)
        {
            // the data type of a port was changed, so update the template port to match
            if (_ioBlockIdToPort.TryGetValue(((IDesignTimePort) sender).Owner.Id,
                out var mappingStructure))
            {
                var port = (IDynamicDesignTimeDataPort) mappingStructure.BlockPort;
                port.CurrentDataType = e.NewValue;
            }
            else
            {
                if (_ioBlockIdToProperty.TryGetValue(((IDesignTimePort) sender).Owner.Id,
                    out var mappingStructure1))
                {
                    mappingStructure1.BlockProperty.CurrentDataType = e.NewValue;
                }
                else
                {
                    if (_ioBlockIdToInput.TryGetValue(((IDesignTimePort) sender).Owner.Id,
                        out var mappingStructure2))
                    {
                        if (mappingStructure2.BlockInput.CurrentContentType == InterchangeableInputType.Port)
                            ((IDesignTimeDataPort) mappingStructure2.BlockInput.CurrentContent).CurrentDataType =
                                e.NewValue;
                        else
                            ((IDesignTimeBlockProperty) mappingStructure2.BlockInput.CurrentContent).CurrentDataType =
                                e.NewValue;
                    }
                }
            }
        }

        /// <summary>
        /// The reverse direction: a template property's new data type is pushed to the io block's
        /// interface port. The io block id is taken from the property identifier.
        /// </summary>
        private void HandlePropertyDataTypeChanged(object sender, ValueChangedEventArgs<IBlockDataType> e)
        {
            if (_ioBlockIdToProperty.TryGetValue(GetIoBlockIdFromStringIdentifier(((IDesignTimeBlockProperty) sender).Identifier),
                out var mappingStructure))
            {
                var port = (IDynamicDesignTimeDataPort) mappingStructure.InterfacePort;
                port.CurrentDataType = e.NewValue;
            }
        }

        /// <summary>
        /// A switch between data and event rebuilds the member. Any owner that is not an input is
        /// cast to an output block, so other owner types throw InvalidCastException.
        /// </summary>
        private void HandlePortTypePropertyChanged(object sender, DesignTimeBlockPropertyEventArgs e)
        {
            if (e.Property.Owner is TemplateInputDesignTimeBlock input)
            {
                RemoveTemplateIo(input, TemplateInputBlock.InputNameProperty, TemplateInputBlock.PortTypeProperty);

                AddTemplateIo(input, PortDirection.In,
                    TemplateInputBlock.InputValuePort,
                    TemplateInputBlock.InputEventPort, TemplateInputBlock.InputNameProperty,
                    TemplateInputBlock.PortTypeProperty, TemplateInputBlock.AllowedPortModesProperty);
            }
            else
            {
                var output = (TemplateOutputDesignTimeBlock) e.Property.Owner;
                RemoveTemplateIo(output, TemplateOutputBlock.OutputNameProperty,
                    TemplateOutputBlock.PortTypeProperty);

                AddTemplateIo(output, PortDirection.Out,
                    TemplateOutputBlock.OutputValuePort,
                    TemplateOutputBlock.OutputEventPort, TemplateOutputBlock.OutputNameProperty,
                    TemplateOutputBlock.PortTypeProperty, TemplateOutputBlock.AllowedPortModesProperty);
            }
        }

        /// <summary>
        /// New allowed modes require a rebuilt port. ReplaceTemplateIo keeps the existing
        /// connections.
        /// </summary>
        private void HandleAllowedPortModesPropertyChanged(object sender, DesignTimeBlockPropertyEventArgs e)
        {
            ReplaceTemplateIo(e.Property.Owner);
        }

        /// <summary>
        /// Keeps the exposed target id property named "&lt;block name&gt; Target" after the block
        /// is renamed.
        /// </summary>
        private void HandleCurrentBlockDisplayNameChanged(object sender, ValueChangedEventArgs<string> e)
        {
            if (sender is IDesignTimeBlock block && _targetBasedBlockToTargetIdProperty.TryGetValue(block, out var property))
            {
                property.DisplayName = block.DisplayName + " Target";
            }
        }

        /// <summary>
        /// Rejects the change only when this template block's own ShowTab is Guid.Empty and the new
        /// value is a non-empty Guid. Setting Guid.Empty is always let through, and so is any
        /// change while the template sits on a tab.
        /// </summary>
        private void HandleTargetIdPropertyPropertyChanging(object sender, DesignTimeBlockPropertyChangingEventArgs e)
        {
            if (ShowTab == Guid.Empty && e.NewValue is Guid)
            {
                var id = (Guid)e.NewValue;
                if (id != Guid.Empty)
                {
                    var exceptionMessage = "Changing the targetId in a template block is not allowed.";
                    // The warning is reported before the throw, and the throw cancels the property
                    // change.
                    _notifier.Warn(exceptionMessage);
                    throw new InvalidOperationException(exceptionMessage);
                }
            }
        }

        /// <summary>
        /// Sees that a new output block has a unique displayname
        /// </summary>
        private void HandleOutputNamePropertyPropertyChanging(object sender, DesignTimeBlockPropertyChangingEventArgs e)
        {
            // Example: with "A" taken, renaming another output to "A" makes SuggestName return a
            // different name, which is released again before rejecting. Renaming "B" to "C"
            // reserves "C" and releases "B".
            var newName = (string) e.NewValue;
            var tempOutputName = _uniqueOutputNames.SuggestName(newName);
            if (newName != tempOutputName)
            {
                _uniqueOutputNames.ReleaseName(tempOutputName);

                var exceptionMessage = "An output port with this name already exists.";

                // The error is reported, and the ArgumentException then cancels the rename.
                _notifier.Error(exceptionMessage);
                throw new ArgumentException(exceptionMessage);
            }

            // The old name is released only after the new one has been reserved successfully.
            _uniqueOutputNames.ReleaseName((string) e.OldValue);
        }

        /// <summary>
        /// Sees that a new input block has a unique displayname
        /// </summary>
        private void HandleInputNamePropertyPropertyChanging(object sender, DesignTimeBlockPropertyChangingEventArgs e)
        {
            // Same reserve-check-release sequence as for outputs, applied to the input name
            // registry.
            var newName = (string) e.NewValue;
            var tempInputName = _uniqueInputNames.SuggestName(newName);
            if (newName != tempInputName)
            {
                _uniqueInputNames.ReleaseName(tempInputName);

                var exceptionMessage = "An input port with this name already exists.";

                _notifier.Error(exceptionMessage);
                throw new ArgumentException(exceptionMessage);
            }

            // Frees the previous input name so it can be used again.
            _uniqueInputNames.ReleaseName((string)e.OldValue);
        }

        #region Static Helpers

        /// <summary>
        /// Generate a unique id for a port based on the block id and the port id
        /// If we could guarantee that everything was on the same tab with unique ids,
        /// then we could just use the port id, but we can't so this must be done.
        /// </summary>
        /// <param name="blockId">the id of the block the port belongs to</param>
        /// <param name="portId">The id of the port</param>
        private static string GenerateIoId(string blockId, string portId)
        {
            // Example: block "G" and port "value" give "G:value". GetIoBlockIdFromStringIdentifier
            // and the Create* methods split on this colon.
            return blockId + ":" + portId;
        }

        /// <summary>
        /// Get an io blocks Id from a unique port id
        /// </summary>
        /// <param name="ioPortId">the port id</param>
        /// <returns>the id of the block that port belongs to</returns>
        private static Guid GetIoBlockIdFromStringIdentifier(string ioPortId)
        {
            // Falls back to Guid.Empty when the identifier does not split into exactly two parts
            // or the first part is not a valid GUID. Example: "G:value" gives G, "value" gives
            // Guid.Empty, and "a:b:c" gives Guid.Empty.
            var ioBlockGuid = Guid.Empty;

            var split = ioPortId.Split(':');
            if (split.Length == 2) Guid.TryParse(split[0], out ioBlockGuid);

            return ioBlockGuid;
        }

        /// <summary>
        /// convert port modes enum
        /// </summary>
        private static AllowedPortModes MapPortMode(PossiblePortModes allowedPortModes)
        {
            // One-to-one mapping from PossiblePortModes to AllowedPortModes. Any value outside the
            // three handled cases throws ArgumentOutOfRangeException.
            AllowedPortModes mappedPortModes;
            switch (allowedPortModes)
            {
                case PossiblePortModes.Active:
                    mappedPortModes = AllowedPortModes.Active;
                    break;
                case PossiblePortModes.Passive:
                    mappedPortModes = AllowedPortModes.Passive;
                    break;
                case PossiblePortModes.Both:
                    mappedPortModes = AllowedPortModes.Both;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return mappedPortModes;
        }

        #endregion

        /// <summary>
        /// Pairs a template port (BlockPort) with the io block port it mirrors (InterfacePort) and
        /// the io block's allowed-modes property. InterfacePort and the modes property stay null
        /// until wired, and the modes property stays null for event ports.
        /// </summary>
        private class IoPortMappingStructure
        {
            public IDesignTimePort BlockPort;
            public IDesignTimePort InterfacePort;
            public IDesignTimeBlockProperty InterfacePortModesProperty;
        }

        /// <summary>
        /// Same pairing for an interchangeable input. BlockInput is replaced when ReplaceTemplateIo
        /// rebuilds the input.
        /// </summary>
        private class IoInputMappingStructure
        {
            public IDesignTimeInterchangeableInput BlockInput;
            public IDesignTimePort InterfacePort;
            public IDesignTimeBlockProperty InterfacePortModesProperty;
        }

        /// <summary>
        /// Pairing for a property-mapped input. There are no port modes, so only the template
        /// property and the interface port are held.
        /// </summary>
        private class IoPropertyMappingStructure
        {
            public IDesignTimeBlockProperty BlockProperty;
            public IDesignTimePort InterfacePort;
        }
    }
}
