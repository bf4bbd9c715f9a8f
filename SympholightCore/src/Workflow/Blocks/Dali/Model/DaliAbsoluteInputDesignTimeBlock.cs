/*
 * Updates port visibility on a DALI absolute input block in the designer when one of two
 * properties changes, through each port's PortHiddenAttribute. The base handler runs first. Then
 * the port that matches the changed property identifier is shown or hidden, and every other
 * property is left to the base class.
 */
using SympholightCore.Workflow.Model;
using System;

namespace SympholightCore.Workflow.Blocks.Dali.Model
{
    internal sealed class DaliAbsoluteInputDesignTimeBlock : TargetBasedDesignTimeBlock
    {
        #region constructor

        public DaliAbsoluteInputDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, string hardwareId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, DaliAbsoluteInputBlock.Type, targetId, hardwareId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80.0)
        {
        }

        #endregion

        protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
        {
            base.OnPropertyChanged(property);

            // With IsShowEventValue true, EventValueOut is shown; with false, it is hidden.
            if (property.Identifier == DaliGenericInputBlock.PropIdIsShowEventValue)
            {
                if ((property != null) && (property.Value != null))
                {
                    var value = (bool)property.Value;

                    var attr = (PortHiddenAttribute)GetPort(DaliGenericInputBlock.EventValueOut).GetAttribute(PortHiddenAttribute.AttributeID);
                    attr.Hidden = !value;
                }
            }
            else if (property.Identifier == DaliGenericInputBlock.PropIdIsValueOutInPercent)
            {
                if ((property != null) && (property.Value != null))
                {
                    // reverse
                    var value = !((bool)(property != null ? property.Value : null));

                    var attr = (PortHiddenAttribute)GetPort(DaliGenericInputBlock.ResolutionOut).GetAttribute(PortHiddenAttribute.AttributeID);
                    // The two negations cancel, so Hidden ends up equal to the property value.
                    // With IsValueOutInPercent true, value becomes false and ResolutionOut is
                    // hidden. With false, ResolutionOut is shown.
                    attr.Hidden = !value;
                }
            }
        }
    }
}
