/*
 * Design-time model of the DALI light sensor block. It passes the sensor block type, a hardware id
 * and a fixed 80d to its target-based base. It also reacts to edits of the value output type
 * property by showing or hiding the resolution output port.
 */
namespace SympholightCore.Workflow.Blocks.Dali.Model
{
    using System;
    using Workflow.Model;

    /// <summary>
    /// Block supporting DALI line devices and accessing Light Sensor device attributes at design time.
    /// </summary>
    internal sealed class DaliLightSensorDesignTimeBlock : TargetBasedDesignTimeBlock
    {
        public DaliLightSensorDesignTimeBlock(
             IDesignTimeWorkflowModel owner,
             string targetId,
             string hardwareId,
             double posX,
             double posY,
             Guid tabView,
             Guid blockId,
             WorkflowScheduleModes scheduleMode,
             Guid scheduleInstance
             )
             : base(owner,
                    DaliLightSensorBlock.Type,
                    targetId,
                    hardwareId,
                    posX,
                    posY,
                    tabView,
                    blockId,
                    scheduleMode,
                    scheduleInstance,
                    80d)
        {
        }

        /// <summary>
        /// Runs the base handling first. Then, only for the value output type property, it casts
        /// the new value to DaliLightSensorValueType and sets the Hidden flag on the resolution
        /// port's PortHiddenAttribute. A null value leaves the port as it was.
        /// </summary>
        protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
        {
            base.OnPropertyChanged(property);
            if (property.Identifier == DaliLightSensorBlock.PropIdValueOutType)
            {
                if (property != null && property.Value != null)
                {
                    var valueType = (DaliLightSensorValueType)(property?.Value);
                    // Only Absolute makes the port visible: Absolute gives portIsVisible true, so
                    // Hidden becomes false, and any other value type hides the port.
                    var portIsVisible = valueType == DaliLightSensorValueType.Absolute;
                    ((PortHiddenAttribute)GetPort(DaliLightSensorBlock.ResolutionOut).GetAttribute(PortHiddenAttribute.AttributeID)).Hidden = !portIsVisible;
                }
            }
        }
    }
}
