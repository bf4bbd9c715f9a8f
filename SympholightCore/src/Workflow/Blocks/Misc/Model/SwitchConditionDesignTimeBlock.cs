/*
 * Keeps a state-condition block's case inputs consistent with its Result output at design time.
 * The constructor looks up the Condition and Result ports, subscribes to Result's port mode
 * changes, and builds "True" and "False" case inputs when Condition is boolean. A data type change
 * on a port or a property is copied to Result and to the other case inputs, so they all share one
 * type. Port mode changes keep the case input ports on one mode and Result on the other.
 * Subscriptions to each input port's mode event are added and removed as inputs are created,
 * swapped between port and property, or removed.
 */
using System;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using System.Linq;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal sealed class SwitchConditionDesignTimeBlock : DesignTimeBlock
    {
        /// <summary>
        /// Condition input; its data type decides whether case inputs are created at all.
        /// </summary>
        private readonly ISingleTypeDesignTimeDataPort _conditionPort;
        /// <summary>
        /// Result output; its data type and mode are the reference copied into new or swapped case
        /// inputs.
        /// </summary>
        private readonly ISingleTypeDesignTimeDataPort _outputPort;
        public SwitchConditionDesignTimeBlock(IDesignTimeWorkflowModel owner, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
                : base(owner, SwitchConditionBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80)
        {
            _conditionPort = (ISingleTypeDesignTimeDataPort)GetPort(SwitchConditionBlock.Condition);
            _outputPort = (ISingleTypeDesignTimeDataPort)GetPort(SwitchConditionBlock.Output);
            _outputPort.PortModeChanged += HandleOutputPortPortModeChanged;
            // This runs only in the constructor, so case inputs exist only if Condition already
            // reports BoolDataType at this point. Nothing else in this class calls
            // CreateInputPorts.
            CreateInputPorts();
        }

        /// <summary>
        /// Copies a changed port's data type to Result (unless Result is the changed port) and to
        /// every other case input, whether that input holds a port or a property. No check limits
        /// this to case inputs, so a type reported for the Condition port is copied the same way.
        /// </summary>
        protected override void OnPortDataTypeChanged(IDesignTimeDataPort port)
        {
            base.OnPortDataTypeChanged(port);

            if (port != _outputPort)
            {
                _outputPort.CurrentDataType = port.CurrentDataType;
            }

            for (int index = 0; index < InterchangeableInputs.Count; index++)
            {
                IDesignTimeInterchangeableInput input = InterchangeableInputs[index];
                // The changed content is skipped, so its own type is not written back to it.
                if (input.CurrentContent != port)
                {
                    if (input.CurrentContentType == InterchangeableInputType.Port)
                    {
                        ((IDesignTimeDataPort)input.CurrentContent).CurrentDataType = port.CurrentDataType;
                    }
                    else
                    {
                        ((IDesignTimeBlockProperty)input.CurrentContent).CurrentDataType = port.CurrentDataType;
                    }
                }
            }
        }

        /// <summary>
        /// Same propagation for a case input held as a property. Result is always updated here,
        /// since a property is never the output port.
        /// </summary>
        protected override void OnPropertyDataTypeChanged(IDesignTimeBlockProperty property)
        {
            base.OnPropertyDataTypeChanged(property);

            _outputPort.CurrentDataType = property.CurrentDataType;

            for (int index = 0; index < InterchangeableInputs.Count; index++)
            {
                IDesignTimeInterchangeableInput input = InterchangeableInputs[index];
                if (input.CurrentContent != property)
                {
                    if (input.CurrentContentType == InterchangeableInputType.Port)
                    {
                        ((IDesignTimeDataPort)input.CurrentContent).CurrentDataType = property.CurrentDataType;
                    }
                    else
                    {
                        ((IDesignTimeBlockProperty)input.CurrentContent).CurrentDataType = property.CurrentDataType;
                    }
                }
            }
        }

        /// <summary>
        /// Called before the swap. If the old content is a port, its mode handler is detached so
        /// the discarded port no longer drives the other inputs.
        /// </summary>
        protected override void OnInterchangeableInputTypeIsChanging(IDesignTimeInterchangeableInput interchangeableInput, object newValue)
        {
            base.OnInterchangeableInputTypeIsChanging(interchangeableInput, newValue);

            if (interchangeableInput.CurrentContentType == InterchangeableInputType.Port)
            {
                ((IDesignTimeDataPort)interchangeableInput.CurrentContent).PortModeChanged -= HandleInputPortPortModeChanged;
            }
        }

        /// <summary>
        /// After the swap, the new content takes Result's data type. A new port is also subscribed
        /// and given the mode opposite to Result: Result Active gives the input Passive, and any
        /// other Result mode gives Active.
        /// </summary>
        protected override void OnInterchangeableInputTypeChanged(IDesignTimeInterchangeableInput interchangeableInput, IInterchangeableInputContent oldContent)
        {
            base.OnInterchangeableInputTypeChanged(interchangeableInput, oldContent);

            if (interchangeableInput.CurrentContentType == InterchangeableInputType.Port)
            {
                var port = (IDesignTimeDataPort)interchangeableInput.CurrentContent;
                port.PortModeChanged += HandleInputPortPortModeChanged;
                port.CurrentDataType = _outputPort.CurrentDataType;
                port.CurrentPortMode = _outputPort.CurrentPortMode == PortMode.Active ? PortMode.Passive : PortMode.Active;
            }
            else
            {
                ((IDesignTimeBlockProperty)interchangeableInput.CurrentContent).CurrentDataType = _outputPort.CurrentDataType;
            }
        }

        /// <summary>
        /// When a case input changes mode, Result takes that input's previous mode and every port
        /// case input takes the new one. For example, an input going from Passive to Active makes
        /// Result Passive and sets the other port input to Active.
        /// </summary>
        private void HandleInputPortPortModeChanged(object sender, Torverex.Contracts.Internal.EventArgs.ValueChangedEventArgs<PortMode> e)
        {
            _outputPort.CurrentPortMode = e.OldValue;

            for (int index = 0; index < InterchangeableInputs.Count; index++)
            {
                IDesignTimeInterchangeableInput input = InterchangeableInputs[index];
                if (input.CurrentContentType == InterchangeableInputType.Port)
                {
                    ((IDesignTimeDataPort)input.CurrentContent).CurrentPortMode = e.NewValue;
                }
            }
        }

        /// <summary>
        /// When Result changes mode, each port case input takes Result's previous mode: Active
        /// stays Active, and any other old value becomes Passive. For example, Result going from
        /// Active to Passive sets the inputs to Active.
        /// </summary>
        private void HandleOutputPortPortModeChanged(object sender, Torverex.Contracts.Internal.EventArgs.ValueChangedEventArgs<PortMode> e)
        {
            PortMode mode = e.OldValue == PortMode.Active ? PortMode.Active : PortMode.Passive;

            for (int index = 0; index < InterchangeableInputs.Count; index++)
            {
                IDesignTimeInterchangeableInput input = InterchangeableInputs[index];
                if (input.CurrentContentType == InterchangeableInputType.Port)
                {
                    ((IDesignTimeDataPort)input.CurrentContent).CurrentPortMode = mode;
                }
            }
        }

        /// <summary>
        /// Rebuilds the case inputs. Existing ones are detached and removed first. "True" and
        /// "False" inputs are then created only when Condition is boolean; each gets Result's data
        /// type, and port forms also get the mode handler.
        /// </summary>
        private void CreateInputPorts()
        {
            RemoveInputPorts();

            if (_conditionPort.CurrentDataType == BoolDataType.Instance)
            {
                var descriptor = SwitchConditionBlock.CreateInputDescriptor("True", AllowedPortModes.Both);
                IDesignTimeInterchangeableInput inputTrue = descriptor.CreateDesignTimeInterchangeableInput(this, descriptor.InitialType);

                if (inputTrue.CurrentContentType == InterchangeableInputType.Port)
                {
                    var dataPort = (IDesignTimeDataPort)inputTrue.CurrentContent;
                    dataPort.CurrentDataType = _outputPort.CurrentDataType;
                    dataPort.PortModeChanged += HandleInputPortPortModeChanged;
                }
                else
                {
                    ((IDesignTimeBlockProperty)inputTrue.CurrentContent).CurrentDataType = _outputPort.CurrentDataType;
                }

                var descriptorFalse = SwitchConditionBlock.CreateInputDescriptor("False", AllowedPortModes.Both);
                IDesignTimeInterchangeableInput inputFalse = descriptorFalse.CreateDesignTimeInterchangeableInput(this, descriptorFalse.InitialType);
                if (inputFalse.CurrentContentType == InterchangeableInputType.Port)
                {
                    var dataPort = (IDesignTimeDataPort)inputFalse.CurrentContent;
                    dataPort.CurrentDataType = _outputPort.CurrentDataType;
                    dataPort.PortModeChanged += HandleInputPortPortModeChanged;
                }
                else
                {
                    ((IDesignTimeBlockProperty)inputFalse.CurrentContent).CurrentDataType = _outputPort.CurrentDataType;
                }

                // Both inputs are added in one call, True first, after their types and handlers
                // are set.
                AddInterchangeableInputs(new IDesignTimeInterchangeableInput[] { inputTrue, inputFalse });
            }
        }

        /// <summary>
        /// Handlers are detached before removal, so removed ports stop calling back into this
        /// block. RemoveInterchangeableInputs then drops every input starting at index 0.
        /// </summary>
        private void RemoveInputPorts()
        {
            for (int index = 0; index < InterchangeableInputs.Count; index++)
            {
                IDesignTimeInterchangeableInput input = InterchangeableInputs[index];
                if (input.CurrentContentType == InterchangeableInputType.Port)
                {
                    ((IDesignTimeDataPort)input.CurrentContent).PortModeChanged -= HandleInputPortPortModeChanged;
                }
            }
            
            if (InterchangeableInputs.Count > 0)
            {
                RemoveInterchangeableInputs(0, InterchangeableInputs.Count);
            }
        }
    }
}
