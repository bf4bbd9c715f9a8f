/*
 * Declares, in one static constructor, the descriptors that make up the DALI light sensor block
 * type: two properties and five output ports. The string ids are set first, then the descriptors
 * that use them, then the port attributes, and finally the BlockType built from the property and
 * port arrays. Every field is assigned there before the type is built, so code reading Type gets a
 * fully built set of descriptors.
 */
namespace SympholightCore.Workflow.Blocks.Dali.Model;

using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

internal static class DaliLightSensorBlock
{
    /// <summary>
    /// Refers to the same descriptor objects held in the fields below, so attributes added to those
    /// fields appear on this type's ports.
    /// </summary>
    public static readonly IBlockType Type;
    internal static readonly string PropIdValueOutType;
    internal static readonly string PropIdDoValueEventOnlyOnChanges;
    internal static readonly string PortIdValueOut;
    internal static readonly string PortIdValueMinOut;
    internal static readonly string PortIdValueMaxOut;
    internal static readonly string PortIdResolutionOut;
    internal static readonly string PortIdNewValueEventOut;
    public static readonly EnumBlockPropertyDescriptor<DaliLightSensorValueType> ValueOutType;
    public static readonly BoolBlockPropertyDescriptor DoValueEventOnlyOnChanges;
    public static readonly DoublePortDescriptor ValueOut;
    internal static readonly DoublePortDescriptor ValueMinOut;
    internal static readonly DoublePortDescriptor ValueMaxOut;
    internal static readonly Int64PortDescriptor ResolutionOut;
    internal static readonly EventOutPortDescriptor NewValueEventOut;

    static DaliLightSensorBlock()
    {
        PropIdValueOutType = "ValueOutType";
        PropIdDoValueEventOnlyOnChanges = "DoValueEventOnlyOnChanges";
        PortIdValueOut = "LightValue";
        PortIdValueMinOut = "ValueMinOut";
        PortIdValueMaxOut = "ValueMaxOut";
        PortIdResolutionOut = "ResolutionOut";
        PortIdNewValueEventOut = "NewValueEventOut";
        // The value output defaults to percent.
        ValueOutType = new(PropIdValueOutType, "Value", DaliLightSensorValueType.Percent,
            WorkflowPropertyAccess.DesignTimeRuntimeReadable, "");
        // Defaults to true, so repeated identical sensor readings raise no 'New Value' event.
        DoValueEventOnlyOnChanges = new BoolBlockPropertyDescriptor(PropIdDoValueEventOnlyOnChanges,
            "Only Value Changes", true, WorkflowPropertyAccess.DesignTimeRuntimeReadable,
            "Enable this if you will get events only on value changes. Sometimes the sensor sends periodically the same value, if you enable this, you will get only a 'New Value' event when the sensor value has changed.");
        ValueOut = new DoublePortDescriptor(PortIdValueOut, "Value", PortDirection.Out,
            AllowedPortModes.Active, null, 1, 1);
        ValueMinOut = new DoublePortDescriptor(PortIdValueMinOut, "Value Min", PortDirection.Out,
            AllowedPortModes.Active, null, 1, 1);
        ValueMaxOut = new DoublePortDescriptor(PortIdValueMaxOut, "Value Max", PortDirection.Out,
            AllowedPortModes.Active, null, 1, 1);
        ResolutionOut = new Int64PortDescriptor(PortIdResolutionOut, "Resolution", PortDirection.Out,
            AllowedPortModes.Active, null,
            1, 1);
        NewValueEventOut = new EventOutPortDescriptor(PortIdNewValueEventOut, "New Value", null);
        // Each of the four value ports gets the same pair of attributes: ScheduleBlock
        // resume-after-pause behavior and unqueued input values. The event port gets neither.
        ValueOut.AddAttributes(
            new ResumeAfterPauseBehaviorPortAttribute(
                ResumeAfterPauseBehavior.ScheduleBlock));
        ValueOut.AddAttributes(new PortInputValuesUnqueuedAttribute());
        ValueMinOut.AddAttributes(
            new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.ScheduleBlock));
        ValueMinOut.AddAttributes(new PortInputValuesUnqueuedAttribute());
        ValueMaxOut.AddAttributes(
            new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.ScheduleBlock));
        ValueMaxOut.AddAttributes(new PortInputValuesUnqueuedAttribute());
        ResolutionOut.AddAttributes(
            new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.ScheduleBlock));
        ResolutionOut.AddAttributes(new PortInputValuesUnqueuedAttribute());
        // Resolution is the only port marked hidden.
        ResolutionOut.AddAttributes(new PortHiddenAttribute(true));
        var props = new BlockPropertyDescriptor[] { ValueOutType, DoValueEventOnlyOnChanges };
        var ports = new IPortDescriptor[] {
            ValueOut, ValueMinOut, ValueMaxOut, ResolutionOut, NewValueEventOut
        };
        // Property order here is ValueOutType, then DoValueEventOnlyOnChanges. Port order follows
        // the array above.
        Type = new BlockType("DaliLigthSensor", "DALI Light Sensor", false, ports, props);
    }
}
