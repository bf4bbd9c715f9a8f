namespace SympholightCore.Workflow.Model
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using Descriptors;

    /// <summary>
    /// The design time block used for event triggered blocks.
    /// </summary>
    internal class EventTriggeredDesignTimeBlock : DesignTimeBlock
    {
        /// <summary>
        /// The optional display name for <see cref="EventTriggeredBlock.RunEvent"/> .
        /// </summary>
        private readonly string _runPortDisplayName;

        /// <summary>
        /// Remembers each input port's mode from before event mode forced it to Active, so
        /// data-flow mode can restore it.
        /// </summary>
        private readonly Dictionary<IDesignTimeDataPort, PortMode> _portModeDictionary = new Dictionary<IDesignTimeDataPort, PortMode>();

        /// <summary>
        /// Initializes a new instance of the <see cref="EventTriggeredDesignTimeBlock"/> class.
        /// This constructor is used to generate a new instance.
        /// </summary>
        /// <param name="owner">The <see cref="IDesignTimeWorkflowModel"/> that owns this design time block.</param>
        /// <param name="type">The block type of this block.</param>
        /// <param name="posX">The x coordinate position for this block.</param>
        /// <param name="posY">The y coordinate position for this block.</param>
        /// <param name="tabView">The guid for the visual workflow this block is represented in.</param>
        /// <param name="blockId">The block identifier of this block.</param>
        /// <param name="scheduleMode">The schedule mode.</param>
        /// <param name="scheduleInstance">A guid representing the schedule this block should execute in.</param>
        /// <param name="runPortDisplayName">An optional display name for <see cref="EventTriggeredBlock.RunEvent"/> .</param>
        public EventTriggeredDesignTimeBlock(
            IDesignTimeWorkflowModel owner,
            IBlockType type,
            double posX,
            double posY,
            Guid tabView,
            Guid blockId,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance,
            string runPortDisplayName = null)
            : base(owner, type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80)
        {
            _runPortDisplayName = runPortDisplayName;
            // Port and input collection changes keep the saved modes in step; OnDestroy
            // unsubscribes both handlers.
            this.PortsChanged += this.HandlePortChangedEvent;
            this.InterchangeableInputsChanged += this.HandleInterchangeableInputsChangedEvent;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EventTriggeredDesignTimeBlock"/> class.
        /// This constructor is used to restore an existing design time block.
        /// </summary>
        /// <param name="owner">The <see cref="IDesignTimeWorkflowModel"/> that owns this design time block.</param>
        /// <param name="type">The block type of this block.</param>
        /// <param name="targetId">The id of the target where this block will be placed on.</param>
        /// <param name="posX">The x coordinate position for this block.</param>
        /// <param name="posY">The y coordinate position for this block.</param>
        /// <param name="tabView">The guid for the visual workflow this block is represented in.</param>
        /// <param name="blockId">The block identifier of this block.</param>
        /// <param name="scheduleMode">The schedule mode.</param>
        /// <param name="scheduleInstance">A guid representing the schedule this block should execute in.</param>
        /// <param name="runPortDisplayName">An optional display name for <see cref="EventTriggeredBlock.RunEvent"/> .</param>
        public EventTriggeredDesignTimeBlock(
            IDesignTimeWorkflowModel owner,
            IBlockType type,
            string targetId,
            double posX,
            double posY,
            Guid tabView,
            Guid blockId,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance,
            string runPortDisplayName = null)
            : base(owner, type, targetId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80)
        {
            _runPortDisplayName = runPortDisplayName;
            this.PortsChanged += this.HandlePortChangedEvent;
            this.InterchangeableInputsChanged += this.HandleInterchangeableInputsChangedEvent;
        }

        /// <summary>
        /// The method that is called when the block is removed from the workflow surface.
        /// </summary>
        protected override void OnDestroy()
        {
            // The saved modes are cleared and the handlers detached before base teardown, so
            // collection changes raised during teardown do not touch the map.
            _portModeDictionary.Clear();
            this.PortsChanged -= this.HandlePortChangedEvent;
            this.InterchangeableInputsChanged -= this.HandleInterchangeableInputsChangedEvent;
            base.OnDestroy();
        }

        /// <summary>
        /// The method that is called after a property of this block has been changed.
        /// </summary>
        /// <param name="property">The property that was changed.</param>
        protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
        {
            // Only the IsEventBased property changes ports or port modes; other properties are
            // ignored here.
            if (property.Descriptor == EventTriggeredBlock.IsEventBased)
            {
                // The cast assumes the IsEventBased property is stored as
                // DesignTimeBlockProperty<bool>.
                if (((DesignTimeBlockProperty<bool>)property).Value)
                {
                    // Add the new run port (if it does not exist yet)
                    IDesignTimePort runPort = this.GetPort(EventTriggeredBlock.RunEvent);
                    // If the run port already exists, the port modes are also left alone, so
                    // switching on twice does not overwrite the saved modes.
                    if (runPort == null)
                    {
                        List<IDesignTimePort> newPorts =
                            this.CreateDesignTimePorts(new[] { EventTriggeredBlock.RunEvent });
                        if (newPorts != null)
                        {
                            // Without a custom name, the descriptor's display name is used.
                            newPorts[0].DisplayName = _runPortDisplayName ?? EventTriggeredBlock.RunEvent.DisplayName;
                            // Adding the run port raises PortsChanged, so Add handling stores
                            // modes before the loop below overwrites them.
                            this.AddPorts(newPorts);

                            // In event mode, set all input ports to active mode to enable autonomous updates
                            for (int i = 0; i < this.Ports.Count; i++)
                            {
                                IDesignTimeDataPort port = this.Ports[i] as IDesignTimeDataPort;
                                if (port != null && (port.Direction & PortDirection.In) == PortDirection.In)
                                {
                                    // The current mode is saved first so the switch back to
                                    // data-flow mode can restore it.
                                    _portModeDictionary[port] = port.CurrentPortMode;
                                    port.CurrentPortMode = PortMode.Active;
                                }
                            }

                            // Do the same as above for the current interface content, if available
                            for (int i = 0; i < this.InterchangeableInputs.Count; i++)
                            {
                                IDesignTimeInterchangeableInput input = this.InterchangeableInputs[i];
                                // Ports held by interchangeable inputs are not in Ports, so they
                                // are handled separately.
                                if (input.CurrentContentType == InterchangeableInputType.Port)
                                {
                                    var port = input.CurrentContent as IDesignTimeDataPort;
                                    if (port != null)
                                    {
                                        _portModeDictionary[port] = port.CurrentPortMode;
                                        port.CurrentPortMode = PortMode.Active;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Remove the run port if it exists
                    this.RemovePorts(new[] { this.GetPort(EventTriggeredBlock.RunEvent) });

                    // In data flow mode, reset the port mode of input ports
                    for (int i = 0; i < this.Ports.Count; i++)
                    {
                        var port = this.Ports[i] as IDesignTimeDataPort;
                        if (port != null && (port.Direction & PortDirection.In) == PortDirection.In)
                        {
                            // Ports with no saved mode fall back to Passive.
                            if (!_portModeDictionary.TryGetValue(port, out PortMode portMode))
                            {
                                portMode = PortMode.Passive;
                            }

                            port.CurrentPortMode = portMode;
                        }
                    }

                    // Do the same as above for the current interface content, if available
                    for (int i = 0; i < this.InterchangeableInputs.Count; i++)
                    {
                        IDesignTimeInterchangeableInput input = this.InterchangeableInputs[i];
                        if (input.CurrentContentType == InterchangeableInputType.Port)
                        {
                            var port = input.CurrentContent as IDesignTimeDataPort;
                            if (port != null)
                            {
                                if (!_portModeDictionary.TryGetValue(port, out PortMode portMode))
                                {
                                    portMode = PortMode.Passive;
                                }

                                port.CurrentPortMode = portMode;
                            }
                        }
                    }
                }
            }
        }

        /// <inheritdoc />
        protected override void OnInterchangeableInputTypeIsChanging(IDesignTimeInterchangeableInput interchangeableInput, object newValue)
        {
            // The content port is about to be replaced, so its saved mode is dropped to keep the
            // map from holding a stale port.
            if (interchangeableInput.CurrentContentType == InterchangeableInputType.Port)
            {
                // Reset port mode that was previously set via the interchangeable input.
                var port = interchangeableInput.CurrentContent as IDesignTimeDataPort;
                if (port != null)
                {
                    _portModeDictionary.Remove(port);
                }
            }
        }

        /// <inheritdoc />
        protected override void OnInterchangeableInputTypeChanged(IDesignTimeInterchangeableInput interchangeableInput, IInterchangeableInputContent oldContent)
        {
            if (interchangeableInput.CurrentContentType == InterchangeableInputType.Port)
            {
                // Set the port mode according to the current execution mode
                var port = interchangeableInput.CurrentContent as IDesignTimeDataPort;
                if (port != null)
                {
                    _portModeDictionary[port] = port.CurrentPortMode;
                    // A new content port follows the block's current mode: Active when event
                    // based, otherwise Passive.
                    port.CurrentPortMode = this.GetPropertyValue<bool, bool>(EventTriggeredBlock.IsEventBased) ? PortMode.Active : PortMode.Passive;
                }
            }
        }

        private void HandleInterchangeableInputsChangedEvent(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (IDesignTimeInterchangeableInput interchangeableInput in e.NewItems.OfType<IDesignTimeInterchangeableInput>())
                    {
                        var port = interchangeableInput.CurrentContent as IDesignTimeDataPort;

                        if (port != null)
                        {
                            // Every port content is recorded, whatever its direction, unlike the
                            // Ports handler, which keeps only input ports.
                            _portModeDictionary[port] = port.CurrentPortMode;
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (IDesignTimeInterchangeableInput interchangeableInput in e.OldItems.OfType<IDesignTimeInterchangeableInput>())
                    {
                        var port = interchangeableInput.CurrentContent as IDesignTimeDataPort;
                        if (port != null)
                        {
                            _portModeDictionary.Remove(port);
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (IDesignTimeInterchangeableInput interchangeableInput in e.NewItems.OfType<IDesignTimeInterchangeableInput>())
                    {
                        var port = interchangeableInput.CurrentContent as IDesignTimeDataPort;

                        // Existing entries are kept so that a mode saved before event mode is not
                        // overwritten by the forced Active mode.
                        if (port != null && !_portModeDictionary.ContainsKey(port))
                        {
                            _portModeDictionary[port] = port.CurrentPortMode;
                        }
                    }

                    foreach (IDesignTimeInterchangeableInput interchangeableInput in e.OldItems.OfType<IDesignTimeInterchangeableInput>())
                    {
                        var port = interchangeableInput.CurrentContent as IDesignTimeDataPort;
                        // An input that is both replaced and re-added keeps its entry.
                        if (port != null && !e.NewItems.Contains(interchangeableInput))
                        {
                            _portModeDictionary.Remove(port);
                        }
                    }

                    break;
            }
        }

        private void HandlePortChangedEvent(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (IDesignTimeDataPort port in e.NewItems.OfType<IDesignTimeDataPort>())
                    {
                        // Only input ports are tracked, since only they change mode.
                        if ((port.Direction & PortDirection.In) == PortDirection.In)
                        {
                            _portModeDictionary[port] = port.CurrentPortMode;
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (IDesignTimeDataPort port in e.OldItems.OfType<IDesignTimeDataPort>())
                    {
                        if ((port.Direction & PortDirection.In) == PortDirection.In)
                        {
                            _portModeDictionary.Remove(port);
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (IDesignTimeDataPort newPort in e.NewItems.OfType<IDesignTimeDataPort>())
                    {
                        // An existing entry is kept so the mode saved before event mode survives
                        // the replace.
                        if ((newPort.Direction & PortDirection.In) == PortDirection.In && !_portModeDictionary.ContainsKey(newPort))
                        {
                            _portModeDictionary[newPort] = newPort.CurrentPortMode;
                        }
                    }

                    foreach (IDesignTimeDataPort oldPort in e.OldItems.OfType<IDesignTimeDataPort>())
                    {
                        // A port present in both the old and new items stays tracked.
                        if ((oldPort.Direction & PortDirection.In) == PortDirection.In && !e.NewItems.Contains(oldPort))
                        {
                            _portModeDictionary.Remove(oldPort);
                        }
                    }

                    break;
            }
        }
    }
}
