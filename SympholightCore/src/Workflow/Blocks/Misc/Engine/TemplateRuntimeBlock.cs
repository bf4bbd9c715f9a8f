/*
 * Links a template block's own ports and properties to the input and output blocks inside its
 * template. Each identifier of the form "guid:portId" names an inner block and one of that block's
 * ports. Values and events that arrive at the template, and property changes scheduled through
 * OnPropertyChanged, are pushed into the mapped input block when the template runs. In the other
 * direction, each mapped output block gets callbacks that set the template's data port or fire its
 * event port. Mappings are built when ports and properties are created, and rebuilt for all of
 * them after each model update.
 */
using System;
using System.Collections.Generic;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    public class TemplateRuntimeBlock : RuntimeBlock
    {
        /// <summary>
        /// Keyed by the full port or property identifier. Ports and properties share this map
        /// because both feed an input block.
        /// </summary>
        private readonly Dictionary<string, TemplateInputRuntimeBlock> _inputIdentifierToInputBlock = new Dictionary<string, TemplateInputRuntimeBlock>();
        /// <summary>
        /// Used only to find which output block's callbacks to detach when a template port is
        /// removed.
        /// </summary>
        private readonly Dictionary<string, TemplateOutputRuntimeBlock> _portIdentifierToOutputBlock = new Dictionary<string, TemplateOutputRuntimeBlock>();

        public TemplateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId,
            object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance, string targetId = null) : base(owner, notifyInitialized, TemplateBlock.Type, blockId, designTimeBlockIdentifier,
            scheduleMode, scheduleInstance, targetId)
        {
        }

        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks,
            ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;

            // An identifier with no mapping is ignored, and the block still reports that it ran.
            if (initiator is RuntimePort port)
            {
                if (_inputIdentifierToInputBlock.TryGetValue(port.Identifier, out var targetBlock))
                {
                    // A data port forwards its current value. Any other port is treated as an
                    // event.
                    if (port is RuntimeDataPort dataPort)
                        targetBlock.SetValue(dataPort.CurrentValue);
                    else
                        targetBlock.FireEvent();
                }
            }
            else
            {
                // Non-port initiators come from ScheduleBlock(property) in OnPropertyChanged. Any
                // other kind of initiator would fail this cast.
                var property = ((RuntimeBlockProperty)initiator);
                if (_inputIdentifierToInputBlock.TryGetValue(property.Identifier, out var targetBlock))
                {
                    targetBlock.SetValue(property.Value);
                }
            }
            return true;
        }

        protected override void OnPortCreated(RuntimePort port)
        {
            base.OnPortCreated(port);
            CreatePortMapping(port);
        }

        protected override void OnPortRemoved(RuntimePort port)
        {
            base.OnPortRemoved(port);

            // Inbound ports only feed input blocks, so they have no callbacks to detach.
            if (port.PortDescriptor.Direction == PortDirection.In)
            {
                _inputIdentifierToInputBlock.Remove(port.Identifier);
                return;
            }

            if (_portIdentifierToOutputBlock.TryGetValue(port.Identifier, out var outputBlock))
            {
                // With the callbacks cleared, the inner output block throws its "callback not set"
                // error if it runs before being mapped again.
                outputBlock.RegisterDataPortChangedHandler(null);
                outputBlock.RegisterEventFiredHandler(null);
                _portIdentifierToOutputBlock.Remove(port.Identifier);
            }
        }

        protected override void OnPropertyCreated(RuntimeBlockProperty property)
        {
            base.OnPropertyCreated(property);
            CreatePropertyMapping(property);
        }

        protected override void OnPropertyRemoved(RuntimeBlockProperty property)
        {
            base.OnPropertyRemoved(property);
            _inputIdentifierToInputBlock.Remove(property.Identifier);
        }

        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            base.OnPropertyChanged(property);
            // Runs the block with the property as initiator, so RunInternal copies the new value
            // into the mapped input block.
            ScheduleBlock(property);
        }

        protected override void OnModelUpdateEnded()
        {
            base.OnModelUpdateEnded();

            // Maps every port and property again. This links those whose inner block or port could
            // not be found when they were created.
            for (var i = 0; i < Ports.Count; i++)
            {
                CreatePortMapping(Ports[i]);
            }

            for (var i = 0; i < Properties.Count; i++)
            {
                CreatePropertyMapping(Properties[i]);
            }
        }

        private void CreatePortMapping(RuntimePort port)
        {
            // Identifiers that do not split into exactly two parts are skipped. A first part that
            // is not a GUID makes Guid.Parse throw.
            var split = port.Identifier.Split(':');
            if (split.Length == 2)
            {
                var targetBlockId = Guid.Parse(split[0]);
                var targetBlock = Owner.FindBlock(targetBlockId);
                if (targetBlock is TemplateInputRuntimeBlock inputTargetBlock)
                {
                    var targetPort = inputTargetBlock.GetPortById(split[1]);
                    if (targetPort != null)
                    {
                        // The indexer overwrites, so a port mapped on creation and again here is
                        // harmless, as in CreatePropertyMapping.
                        _inputIdentifierToInputBlock[port.Identifier] = inputTargetBlock;
                        // The current value is pushed at once only for an inbound port with at
                        // least two connections whose inner input block has the event port type.
                        // If the port is not a data port, the cast fails and the catch swallows
                        // the error, leaving the mapping in place.
                        if (targetPort.Connections.Count >= 2 && targetPort.PortDescriptor.Direction == PortDirection.In &&
                            inputTargetBlock.GetPropertyValue<PortType, PortType>(TemplateInputBlock.PortTypeProperty) == PortType.Event)
                        {
                            try
                            {
                                //set the current value to the port value - some blocks work only with data and not with messages
                                inputTargetBlock.SetValue(((RuntimeDataPort)port).CurrentValue);
                            }
                            catch
                            {
                                // ignored
                            }
                        }
                    }
                }
                else if (targetBlock is TemplateOutputRuntimeBlock outputTargetBlock)
                {
                    var targetPort = outputTargetBlock.GetPortById(split[1]);
                    if (targetPort != null)
                    {
                        _portIdentifierToOutputBlock[port.Identifier] = outputTargetBlock;

                        // An output block holds one callback of each kind. Mapping a second
                        // template port to the same output block therefore replaces the first
                        // port's callbacks.
                        outputTargetBlock.RegisterDataPortChangedHandler(value =>
                        {
                            // Both lambdas capture this port. Only the one matching the port's
                            // kind does anything; the other is a no-op.
                            if (port is RuntimeDataPort dataPort)
                                dataPort.SetValueFromOwner(this, value);
                        });

                        outputTargetBlock.RegisterEventFiredHandler(() =>
                        {
                            if (port is RuntimeEventOutPort eventPort)
                                eventPort.FireEvent();
                        });
                    }
                }
            }
        }

        private void CreatePropertyMapping(RuntimeBlockProperty property)
        {
            var split = property.Identifier.Split(':');
            if (split.Length == 2)
            {
                var targetBlockId = Guid.Parse(split[0]);
                var targetBlock = Owner.FindBlock(targetBlockId);
                if (targetBlock is TemplateInputRuntimeBlock inputTargetBlock)
                {
                    var targetPort = inputTargetBlock.GetPortById(split[1]);
                    if (targetPort != null)
                    {
                        // Copying the value here means the input block holds it before any
                        // property change schedules the template. Errors from SetValue are
                        // swallowed.
                        _inputIdentifierToInputBlock[property.Identifier] = inputTargetBlock;
                        try
                        {
                            //set the current value to the property value
                            inputTargetBlock.SetValue(property.Value);
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                }
            }
        }
    }
}
