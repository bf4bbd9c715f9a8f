using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using SympholightCore.Workflow.Blocks.Data;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Design time block that represents a Compare Condition block.
    /// </summary>
    internal sealed class CheckConditionDesignTimeBlock : EventTriggeredDesignTimeBlock
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CheckConditionDesignTimeBlock"/> class.
        /// </summary>
        /// <param name="owner">Design time workflow model that owns this block.</param>
        /// <param name="type">Type of the block.</param>
        /// <param name="posX">X position of the center of the block.</param>
        /// <param name="posY">Y position of the center of the block.</param>
        /// <param name="tabView">ID of the <see cref="IWorkflowComponentTab"/> containing this block.</param>
        /// <param name="blockId">ID that was assigned to the design time block.</param>
        /// <param name="scheduleMode">The scheduling mode of the block.</param>
        /// <param name="scheduleInstance">The <see cref="Guid"/> of the <see cref="IManagedScheduleBlock"/> the stand alone block (or <see cref="Guid.Empty"/> if
        /// this is a design time instance).</param>
        /// <remarks>Because this type supports <see cref="IDynamicDesignTimeDataPort"/> type ports, in order for this constructor
        /// to complete, the design time <see cref="IBlockDataType"/> for that port should be set, in order to prevent
        /// property binding resolution errors (when duplicating a dynamic port you don't want to have the source be unresolved
        /// when it is associated at design time). Design time resolution should be set by interchangeable input type selection, etc.</remarks>
        public CheckConditionDesignTimeBlock(
            IDesignTimeWorkflowModel owner,
            IBlockType type,
            double posX,
            double posY,
            Guid tabView,
            Guid blockId,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance)
            : base(owner, type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, CheckConditionBlock.RunPortDisplayName)
        {
            // The title is set from the current operator value so it is correct as soon as the
            // block exists. OnPropertyChanged keeps it up to date after that.
            TargetDisplayName = $"If A {GetPropertyValue<CompareOperator, CompareOperator>(CheckConditionBlock.PropertyCompareOperator)} B";
        }

        /// <summary>
        /// This function is called when the property values change.
        /// </summary>
        /// <param name="property">Property that changed.</param>
        protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
        {
            // The check compares descriptor instances, so only the static PropertyCompareOperator
            // descriptor counts as a match.
            if (CheckConditionBlock.PropertyCompareOperator == property.Descriptor)
            {
                // The title uses the operator's text value, giving for example "If A Equals B".
                TargetDisplayName = "If A " + property.GetTextValue() + " B";
            }

            // The base call comes after the title is updated, so base handling already sees the
            // new title.
            base.OnPropertyChanged(property);
        }

        /// <summary>
        /// Called when we change the type for an interchangeable value.
        /// </summary>
        /// <param name="interchangeableInput">The interchangeable we are targeting.</param>
        /// <param name="oldContent">a description of the old interchangeable type.</param>
        protected override void OnInterchangeableInputTypeChanged(IDesignTimeInterchangeableInput interchangeableInput, IInterchangeableInputContent oldContent)
        {
            // The base switches B's content first. Only then does the type of the content that was
            // replaced get copied onto A.
            base.OnInterchangeableInputTypeChanged(interchangeableInput, oldContent);

            IBlockDataType interchangeableDataType;
            // B has just become a port. A takes the type the previous property content had, so the
            // two comparands stay in agreement.
            if (interchangeableInput.CurrentContentType == InterchangeableInputType.Port)
            {
                interchangeableDataType = (oldContent as IDesignTimeBlockProperty)?.CurrentDataType;

                if (interchangeableDataType != null)
                    this.ChangeComparandADataType(interchangeableDataType);
            }
            else
            {
                // B has just become a property. A takes the type of the previous port content, but
                // only while A is unconnected. A connected A keeps the type its link supplies.
                interchangeableDataType = (oldContent as IDesignTimeDataPort)?.CurrentDataType;
                var portA = (IDynamicDesignTimeDataPort)GetPort(CheckConditionBlock.ComparandA.Identifier);
                
                // If the old content had no data type, or was not of the expected kind, A is left
                // unchanged.
                if (interchangeableDataType != null && !portA.IsConnected)
                    this.ChangeComparandADataType(interchangeableDataType);
            }
        }

        /// <summary>
        /// Called when the data type for a property changes.
        /// </summary>
        /// <param name="property">Property whose data type changed.</param>
        protected override void OnPropertyDataTypeChanged(IDesignTimeBlockProperty property)
        {
            base.OnPropertyDataTypeChanged(property);

            // Only a type change on B's property variant is propagated. Changes on A or other
            // properties are ignored here, which prevents a loop.
            if (property.Descriptor.Identifier.Equals(CheckConditionBlock.ComparandB.PropertyDescriptor.Identifier))
            {
                this.ChangeComparandADataType(property.CurrentDataType);
            }
        }

        /// <summary>
        /// Called when the data type for a port changes.
        /// </summary>
        /// <param name="port">Port whose data type changed.</param>
        protected override void OnPortDataTypeChanged(IDesignTimeDataPort port)
        {
            base.OnPortDataTypeChanged(port);

            // The same rule applies for the port variant of B: A follows B's current data type.
            if (Equals(port.PortDescriptor.Identifier, CheckConditionBlock.ComparandB.PortDescriptor.Identifier))
            {
                ChangeComparandADataType(port.CurrentDataType);
            }
        }

        /// <summary>
        /// The cast assumes port A is always present and dynamic, which
        /// CheckConditionBlock.ComparandA guarantees.
        /// </summary>
        private void ChangeComparandADataType(IBlockDataType newBlockDataType)
        {
            var portA = (IDynamicDesignTimeDataPort)GetPort(CheckConditionBlock.ComparandA.Identifier);
            portA.CurrentDataType = newBlockDataType;
        }
    }
}
