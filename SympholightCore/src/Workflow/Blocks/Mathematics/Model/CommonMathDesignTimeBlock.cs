/*
 * Design-time base for math blocks that take a variable number of inputs. It pairs the fixed
 * input-one port with a list of interchangeable inputs, each either a port or a property, and
 * starts with two inputs in total. The list grows or shrinks when the input-count property
 * changes. HandlePortValueChanged is attached to input one and to every interchangeable input that
 * is currently a port, so derived blocks can react to values. The handler is detached again when
 * an input is removed, switches away from being a port, or the block is destroyed.
 * GatherInputValues reads the current numbers in input order.
 */
namespace SympholightCore.Workflow.Blocks.Mathematics.Model
{
    using System;
    using System.Collections.Generic;

    using Torverex.Contracts.Internal.EventArgs;

    using SympholightCore.Workflow.Model;
    using SympholightCore.Workflow.Model.Descriptors;
    using SympholightCore.Workflow.Model.DataTypes;

    using SympholightCore.Workflow.Blocks.Mathematics.Engine;

    internal abstract class CommonMathDesignTimeBlock : EventTriggeredDesignTimeBlock
    {

        /// <summary>
        /// The list this class owns and edits, always at its end, before handing it to
        /// SetInterchangeableInputs. It holds only the extra inputs, never the fixed input-one
        /// port.
        /// </summary>
        private readonly List<IDesignTimeInterchangeableInput> _currentInterchangeableInputs;

        /// <summary>
        /// Ensures that input one's port is subscribed exactly once, on the first call of
        /// UpdateInterchangeableInputCount, which the constructor makes.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Subscribed to input one and to every interchangeable port input, so any change to a
        /// connected value reaches the derived block.
        /// </summary>
        protected abstract void HandlePortValueChanged(object sender, ValueChangedEventArgs<object> e);

        protected CommonMathDesignTimeBlock(IDesignTimeWorkflowModel owner, IBlockType type, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance)
        {
            // Must exist before the resize below, which adds to it.
            this._currentInterchangeableInputs = new List<IDesignTimeInterchangeableInput>();

            // Count 2 means input one plus one interchangeable input. With no existing
            // interchangeable inputs, difference is 2 - 0 - 1 = 1, and one input with id 0 + 0 + 2
            // = 2 ("Input2") is created.
            this.UpdateInterchangeableInputCount(2, type);
        }

        /// <summary>
        /// The count includes the fixed input-one port, so the target number of interchangeable
        /// inputs is count - 1. Example: count 4 with 1 existing input gives difference 2, so
        /// inputs "Input3" and "Input4" are added. The difference is computed, and the first-call
        /// subscription is made, before count is checked.
        /// </summary>
        private void UpdateInterchangeableInputCount(int count, IBlockType type)
        {
            //There is always an port, so subtract 1
            var difference = count - this.InterchangeableInputs.Count - 1;

            // Runs only on the first call, so input one's handler is never attached twice.
            if (!this._isInitialized)
            {
                this._isInitialized = true;

                var designTimePort = this.GetPort(CommonMathBlock.InputOnePort) as IDesignTimeDataPort;

                if (designTimePort != null)
                {
                    designTimePort.ValueChanged += this.HandlePortValueChanged;
                }
            }

            // Zero or negative counts throw, after the one-time subscription has already happened.
            if (count < 1)
            {
                throw new ArgumentOutOfRangeException("count", "Less than one input is not supported");
            }

            if (difference > 0)
            {
                for (var idx = 0; idx < difference; idx++)
                {
                    // InterchangeableInputs.Count is not updated until SetInterchangeableInputs
                    // runs, so idx is added to keep ids unique. The +2 continues numbering after
                    // input one.
                    this._currentInterchangeableInputs.Add(this.GetNewInput(this.InterchangeableInputs.Count + idx + 2, type));

                    // Only inputs created as ports get the handler. Division inputs start as
                    // properties, so none is attached for them here.
                    if (this._currentInterchangeableInputs[this._currentInterchangeableInputs.Count - 1].CurrentContentType == InterchangeableInputType.Port)
                    {
                        var designTimePort = this._currentInterchangeableInputs[this._currentInterchangeableInputs.Count - 1].CurrentContent as IDesignTimeDataPort;
                        if (designTimePort != null)
                        {
                            designTimePort.ValueChanged += this.HandlePortValueChanged;
                        }
                    }
                }
            }
            else if (difference < 0)
            {
                // Removes from the end, newest first. The handler is detached before removal so a
                // dropped port no longer triggers recalculation.
                var limit = Math.Abs(difference);
                for (var idx = 0; idx < limit; idx++)
                {
                    if (this._currentInterchangeableInputs[this._currentInterchangeableInputs.Count - 1].CurrentContentType == InterchangeableInputType.Port)
                    {
                        var designTimePort = this._currentInterchangeableInputs[this._currentInterchangeableInputs.Count - 1].CurrentContent as IDesignTimeDataPort;
                        if (designTimePort != null)
                        {
                            designTimePort.ValueChanged -= this.HandlePortValueChanged;
                        }
                    }

                    this._currentInterchangeableInputs.RemoveAt(this._currentInterchangeableInputs.Count - 1);
                }
            }

            // Called even when the difference is 0, so the base always holds the current list.
            this.SetInterchangeableInputs(this._currentInterchangeableInputs);
        }

        /// <summary>
        /// The port and the property share the name "Input{id}". For division the property defaults
        /// to 1 and the input starts as a property. For every other block type it defaults to 0 and
        /// starts as a port.
        /// </summary>
        private IDesignTimeInterchangeableInput GetNewInput(int id, IBlockType type)
        {
            var portDescriptor = new DoublePortDescriptor(string.Format("Input{0}", id), string.Format("Input {0}", id), PortDirection.In, AllowedPortModes.Both);
            var propertyDescriptor = type == DivisionBlock.Type
                ? new DoubleBlockPropertyDescriptor(string.Format("Input{0}", id), string.Format("Input {0}", id), 1, WorkflowPropertyAccess.DesignTimeRuntimeReadable, string.Format("The Input Value {0}", id))
                : new DoubleBlockPropertyDescriptor(string.Format("Input{0}", id), string.Format("Input {0}", id), 0, WorkflowPropertyAccess.DesignTimeRuntimeReadable, string.Format("The Input Value {0}", id));
            var settings = type == DivisionBlock.Type
                ? new InterchangeableInputDescriptor(portDescriptor, propertyDescriptor, InterchangeableInputType.Property)
                : new InterchangeableInputDescriptor(portDescriptor, propertyDescriptor, InterchangeableInputType.Port);
            return type == DivisionBlock.Type ? settings.CreateDesignTimeInterchangeableInput(this, InterchangeableInputType.Property) : settings.CreateDesignTimeInterchangeableInput(this, InterchangeableInputType.Port);
        }

        /// <summary>
        /// The input-count value is unboxed as long, then narrowed to int, before resizing. Other
        /// properties only go to the base.
        /// </summary>
        protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
        {
            base.OnPropertyChanged(property);

            if (property.Descriptor == CommonMathBlock.InputCountProperty)
            {
                this.UpdateInterchangeableInputCount((int)((long)property.Value), this.Type);
            }
        }

        /// <summary>
        /// Runs before the content is swapped, so it detaches from the port that is about to be
        /// replaced.
        /// </summary>
        protected override void OnInterchangeableInputTypeIsChanging(IDesignTimeInterchangeableInput interchangeableInput, object newValue)
        {
            base.OnInterchangeableInputTypeIsChanging(interchangeableInput, newValue);

            if (interchangeableInput.CurrentContentType == InterchangeableInputType.Port)
            {
                var port = interchangeableInput.CurrentContent as IDesignTimeDataPort;
                if (port != null)
                {
                    port.ValueChanged -= this.HandlePortValueChanged;
                }
            }
        }

        /// <summary>
        /// Runs after the swap. The -= before += leaves exactly one subscription even if the new
        /// port was already attached.
        /// </summary>
        protected override void OnInterchangeableInputTypeChanged(IDesignTimeInterchangeableInput interchangeableInput, IInterchangeableInputContent oldContent)
        {
            base.OnInterchangeableInputTypeChanged(interchangeableInput, oldContent);

            if (interchangeableInput.CurrentContentType == InterchangeableInputType.Port)
            {
                var port = interchangeableInput.CurrentContent as IDesignTimeDataPort;
                if (port != null)
                {
                    port.ValueChanged -= this.HandlePortValueChanged;
                    port.ValueChanged += this.HandlePortValueChanged;
                }
            }
        }

        /// <summary>
        /// Detaches from every interchangeable port and from input one, so a destroyed block no
        /// longer receives value changes.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            for (var idx = 0; idx < this.InterchangeableInputs.Count; idx++)
            {
                if (this.InterchangeableInputs[idx].CurrentContentType == InterchangeableInputType.Port)
                {
                    var port = this.InterchangeableInputs[idx].CurrentContent as IDesignTimeDataPort;
                    if (port != null)
                    {
                        port.ValueChanged -= this.HandlePortValueChanged;
                    }
                }
            }

            var designTimePort = this.GetPort(CommonMathBlock.InputOnePort) as IDesignTimeDataPort;

            if (designTimePort != null)
            {
                designTimePort.ValueChanged -= this.HandlePortValueChanged;
            }
        }

        /// <summary>
        /// Values come in order: input one first, then interchangeable inputs in list order. A port
        /// with no runtime value is skipped, while a property always contributes. So input one = 6
        /// with Input2 a property of 3 gives [6, 3]. Any exception, such as a failed cast, returns
        /// an empty list.
        /// </summary>
        public List<double> GatherInputValues()
        {
            try
            {
                var inputValues = new List<double>();

                //gather input value for "input one port"
                var inputOnePort = (IDesignTimeDataPort)this.GetPort(CommonMathBlock.InputOnePort);

                if (inputOnePort != null && inputOnePort.CurrentRuntimeValue != null)
                {
                    inputValues.Add((double)inputOnePort.CurrentRuntimeValue);
                }

                for (var idx = 0; idx < this.InterchangeableInputs.Count; idx++)
                {
                    if (this.InterchangeableInputs[idx].CurrentContentType == InterchangeableInputType.Port)
                    {
                        var port = this.InterchangeableInputs[idx].CurrentContent as IDesignTimeDataPort;
                        if (port != null && port.CurrentRuntimeValue != null)
                        {
                            inputValues.Add((double)port.CurrentRuntimeValue);
                        }
                    }
                    else if (this.InterchangeableInputs[idx].CurrentContentType == InterchangeableInputType.Property)
                    {
                        var property = this.InterchangeableInputs[idx].CurrentContent as IDesignTimeBlockProperty;
                        if (property != null)
                        {
                            inputValues.Add((double)property.Value);
                        }
                    }
                }


                return inputValues;
            }
            catch (Exception)
            {
                return new List<double>();
            }
        }

    }
}
