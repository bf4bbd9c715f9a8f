/*
 * Builds, once in the static constructor, every descriptor a DALI ballast group block exposes,
 * then packs them into the single BlockType held in Type. Settings come in as block properties,
 * input values as interchangeable inputs (each a port paired with a property), commands as
 * event-in ports, and results as value-out ports plus one event-out port. The constructor creates
 * descriptors first, then adds attributes, and builds Type last from three arrays that hold
 * references to the same static objects. These descriptors are static, so all group blocks built
 * from this type share them, and an attribute added here affects every block.
 */
using System.Text.RegularExpressions;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Dali.Model;

public static class DaliGroupBlock
{
    /// <summary>
    /// Anchored only at the start, with no end anchor, so it also matches a leading number inside
    /// longer text: "3.5" matches whole, "12abc" matches "12", and "3." matches only "3" because
    /// the decimal part needs at least one digit after the dot.
    /// </summary>
    public static readonly Regex ConstRegex = new("^[0-9]+(\\.[0-9]+)?");
    /// <summary>
    /// Case-insensitive and start-anchored only; the lazy quantifier with nothing after it stops
    /// after one digit, so for "X12" the matched text is "X1" while IsMatch is still true.
    /// </summary>
    public static readonly Regex VariableRegex = new("^x[0-9]+?", RegexOptions.IgnoreCase);

    /// <summary>
    /// Assigned as the last step of the static constructor, after every descriptor below exists and
    /// has its attributes, so reading it always gives the finished type.
    /// </summary>
    public static readonly IBlockType Type;
    /// <summary>
    /// This and the three temperature fields are hidden from the property grid and marked not
    /// serializable further down, so their values are not stored with the workflow; the defaults
    /// are CIE, logarithmic, 2000 K and 20000 K.
    /// </summary>
    public static readonly EnumBlockPropertyDescriptor<DaliBallastColorType> RefBallastColorType;
    public static readonly EnumBlockPropertyDescriptor<DaliBallastDimmingCurveType> RefBallastDimmingCurve;
    public static readonly Int64BlockPropertyDescriptor RefBallastTemperatureMin;
    public static readonly Int64BlockPropertyDescriptor RefBallastTemperatureMax;
    /// <summary>
    /// Defaults to true, so by default an unchanged luminance input does not cause a repeated DAPC.
    /// </summary>
    public static readonly BoolBlockPropertyDescriptor SendDapcOnlyOnLuminanceChanges;
    public static readonly DoublePortDescriptor TargetArcValueOut;
    public static readonly DoublePortDescriptor TargetHueValueOut;
    public static readonly DoublePortDescriptor TargetSaturationValueOut;
    public static readonly Int64PortDescriptor TargetColorTemperatureOut;
    public static readonly Int64PortDescriptor SceneNumberOut;
    public static readonly StringPortDescriptor StateTextOut;

    /// <summary>
    /// The default is a DaliDevice labelled "&lt;not set&gt;", shown until the user picks a
    /// ballast.
    /// </summary>
    public static readonly SerializableBlockPropertyDescriptor<DaliDevice> ReferenceBallast;
    /// <summary>
    /// Holds comma-separated scene numbers as plain text, empty by default; the help text gives the
    /// format, where -1 means switching the group off.
    /// </summary>
    public static readonly StringBlockPropertyDescriptor ToggleSceneList;
    /// <summary>
    /// Hidden from the property grid, so it is only visible through code that reads the property.
    /// </summary>
    public static readonly SerializableBlockPropertyDescriptor<DaliSceneSetupList> DaliSceneSetups;

    /// <summary>
    /// Each interchangeable input pairs a passive in-port with a block property under the same key
    /// and starts in port mode, so a value comes from a connection unless the input is switched to
    /// its property.
    /// </summary>
    public static readonly InterchangeableInputDescriptor ArcValueIn;
    public static readonly InterchangeableInputDescriptor HueValueIn;
    public static readonly InterchangeableInputDescriptor SaturationValueIn;
    public static readonly InterchangeableInputDescriptor ColorTemperatureIn;
    public static readonly InterchangeableInputDescriptor SceneNumberIn;
    public static readonly InterchangeableInputDescriptor FadeTimeValueIn;
    public static readonly InterchangeableInputDescriptor FadeRateValueIn;

    /// <summary>
    /// These event-in ports are internal while the outputs are public, so only code in this
    /// assembly can refer to them directly.
    /// </summary>
    internal static readonly EventInPortDescriptor On;
    internal static readonly EventInPortDescriptor Off;
    internal static readonly EventInPortDescriptor Up;
    internal static readonly EventInPortDescriptor Down;
    internal static readonly EventInPortDescriptor StepUp;
    internal static readonly EventInPortDescriptor StepDown;
    internal static readonly EventInPortDescriptor StepDownAndOff;
    internal static readonly EventInPortDescriptor OnAndStepUp;
    internal static readonly EventInPortDescriptor RecallLastActiveLevel;
    internal static readonly EventInPortDescriptor RecallMaxLevel;
    internal static readonly EventInPortDescriptor RecallMinLevel;
    internal static readonly EventInPortDescriptor ToggleOnOff;
    internal static readonly EventInPortDescriptor ToggleStepUpDownStartByDirection;
    internal static readonly EventInPortDescriptor ToggleStepUpDownStartByLimit;
    internal static readonly EventInPortDescriptor ToggleStepUpDownStop;
    internal static readonly EventInPortDescriptor ToggleScenes;

    public static readonly EventOutPortDescriptor AllBallastsReady;


    /// <summary>
    /// Runs once, on first use of any static member, so the order of steps inside matters only for
    /// the arrays at the end, which must be built after all descriptors are assigned.
    /// </summary>
    static DaliGroupBlock()
    {
        RefBallastColorType = new EnumBlockPropertyDescriptor<DaliBallastColorType>("RefBallastColorType", "Reference Ballast Color Type", DaliBallastColorType.CIE,
            WorkflowPropertyAccess.DesignTimeRuntimeReadable);
        RefBallastDimmingCurve = new EnumBlockPropertyDescriptor<DaliBallastDimmingCurveType>("RefBallastDimmingCurve", "Reference Ballast Dimming Curve", DaliBallastDimmingCurveType.Logarithmic,
            WorkflowPropertyAccess.DesignTimeRuntimeReadable);
        RefBallastTemperatureMin = new Int64BlockPropertyDescriptor("RefBallastTemperatureMin", "Reference Ballast Temperature Min Kelvin", 2000,
            WorkflowPropertyAccess.DesignTimeRuntimeReadable);
        RefBallastTemperatureMax = new Int64BlockPropertyDescriptor("RefBallastTemperatureMax", "Reference Ballast Temperature Max Kelvin", 20000,
            WorkflowPropertyAccess.DesignTimeRuntimeReadable);
        // The help text spells out both modes: true skips DAPC for an unchanged luminance, false
        // sends one for every incoming value.
        SendDapcOnlyOnLuminanceChanges = new BoolBlockPropertyDescriptor("SendDapcOnlyOnLuminanceChanges", "Send DAPC only on Luminance changes", true, WorkflowPropertyAccess.DesignTimeRuntimeReadable,
            "Direct Arc Power Control (DAPC) sets the ballast luminance output.\nTrue:\nDAPC commands will only send for changed Luminance values. If there are no changes on Luminance input, the DALI engine do not send the same ballast Luminance value.\nFalse:\nEvery incoming Luminance value cause always sending a DAPC. In light regulation context this can stress your system!");

        TargetArcValueOut = new DoublePortDescriptor("TargetArcValueOut", "Target Luminance", PortDirection.Out, AllowedPortModes.Active);
        TargetHueValueOut = new DoublePortDescriptor("TargetHueValueOut", "Target Hue", PortDirection.Out, AllowedPortModes.Active);
        TargetSaturationValueOut = new DoublePortDescriptor("TargetSaturationValueOut", "Target Saturation", PortDirection.Out, AllowedPortModes.Active);
        TargetColorTemperatureOut = new Int64PortDescriptor("TargetColorTemperatureOut", "Target Temperature", PortDirection.Out, AllowedPortModes.Active);
        // The port key "SceneNoOut" differs from the field name, and StateTextOut below uses
        // "StateText", so a lookup by key must use these strings.
        SceneNumberOut = new Int64PortDescriptor("SceneNoOut", "Current Scene No", PortDirection.Out, AllowedPortModes.Active);
        StateTextOut = new StringPortDescriptor("StateText", "State Text", PortDirection.Out, AllowedPortModes.Active);

        ReferenceBallast = new SerializableBlockPropertyDescriptor<DaliDevice>("ReferenceBallast", "Reference Ballast", new DaliDevice(System.Guid.Empty, "<not set>"), WorkflowPropertyAccess.DesignTimeRuntimeReadable,
            "Select the reference ballast for this group. Be sue that the selected reference ballast is only used by one DALI Group Block. This ballast is used for getting information about the current light level, dimming curve, min max levels and ballast type.");
        ToggleSceneList = new StringBlockPropertyDescriptor("ToggleSceneList", "Toggle Scene Numbers", "", WorkflowPropertyAccess.DesignTimeRuntimeReadable,
            "This describes a comma separated scene number list, in which we can step through.\nExeample: '0,1,2,-1'\ngoto scene 0, goto scene1, goto scene 2 and switch group off.");
        DaliSceneSetups = new SerializableBlockPropertyDescriptor<DaliSceneSetupList>("DaliSceneSetups", "Scene Setups", DaliSceneSetupList.Empty, WorkflowPropertyAccess.DesignTimeRuntimeReadable,
            "Set the name of the reference ballast");
        // Hides the scene setups from the property grid; they are still part of the properties
        // array below.
        DaliSceneSetups.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));

        ArcValueIn = new InterchangeableInputDescriptor(
            new DoublePortDescriptor("ArcValue", "Luminance", PortDirection.In, AllowedPortModes.Passive),
            new DoubleBlockPropertyDescriptor("ArcValue", "Luminance", 0.0, WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "The light luminance value in percent."),
            InterchangeableInputType.Port);
        // The 0 to 100 percent range is attached only to the property side; the port side only
        // gets the unqueued attribute.
        ArcValueIn.PropertyDescriptor.AddAttributes(new BlockPropertyValueRangeAttribute(0.0, 100.0));
        ArcValueIn.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());

        HueValueIn = new InterchangeableInputDescriptor(
            new DoublePortDescriptor("HueValueIn", "Hue", PortDirection.In, AllowedPortModes.Passive),
            new DoubleBlockPropertyDescriptor("HueValueIn", "Hue", 0.0, WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "The hue value of color 0 to <360 degree, 0 is red, 120 is green and 240 is blue. Values >= 360 will be set to 0"),
            InterchangeableInputType.Port);
        // The range attribute allows 0 to 360, while the help text describes values from 360
        // upward as set to 0.
        HueValueIn.PropertyDescriptor.AddAttributes(new BlockPropertyValueRangeAttribute(0.0, 360.0));
        HueValueIn.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());

        SaturationValueIn = new InterchangeableInputDescriptor(
            new DoublePortDescriptor("SaturationValueIn", "Saturation", PortDirection.In, AllowedPortModes.Passive),
            new DoubleBlockPropertyDescriptor("SaturationValueIn", "Saturation", 0.0, WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "The saturation value of color in percent."),
            InterchangeableInputType.Port);
        SaturationValueIn.PropertyDescriptor.AddAttributes(new BlockPropertyValueRangeAttribute(0.0, 100.0));
        SaturationValueIn.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());

        ColorTemperatureIn = new InterchangeableInputDescriptor(
            new Int64PortDescriptor("ColorTemperatureIn", "Temperature", PortDirection.In, AllowedPortModes.Passive),
            new Int64BlockPropertyDescriptor("ColorTemperatureIn", "Temperature", 0, WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "The color temperature in Kelvin."),
            InterchangeableInputType.Port);
        // The range 2000 to 20000 K matches the default min and max of the reference ballast
        // temperature properties.
        ColorTemperatureIn.PropertyDescriptor.AddAttributes(new BlockPropertyValueRangeAttribute(2000L, 20000L));
        ColorTemperatureIn.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());

        SceneNumberIn = new InterchangeableInputDescriptor(
            new Int64PortDescriptor("SceneNumber", "Scene Number", PortDirection.In, AllowedPortModes.Passive),
            new Int64BlockPropertyDescriptor("SceneNumber", "Scene Number", 0, WorkflowPropertyAccess.DesignTimeRuntimeReadable),
            InterchangeableInputType.Port);
        // Limits the property to scene numbers 0 to 15, the sixteen scenes DALI defines.
        SceneNumberIn.PropertyDescriptor.AddAttributes(new BlockPropertyValueRangeAttribute(0L, 15L));
        SceneNumberIn.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());

        // The port carries an Int64 while the property side uses the DaliFadeTime enum, defaulting
        // to FadeTime0; no range attribute is added on either side.
        FadeTimeValueIn = new InterchangeableInputDescriptor(
            new Int64PortDescriptor("FadeTime", "Fade Time", PortDirection.In, AllowedPortModes.Passive),
            new EnumBlockPropertyDescriptor<DaliFadeTime>("FadeTime", "Fade Time", DaliFadeTime.FadeTime0, WorkflowPropertyAccess.DesignTimeRuntimeReadable),
            InterchangeableInputType.Port);
        FadeTimeValueIn.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());

        // The property default is default(DaliFadeRate), the enum's zero value.
        FadeRateValueIn = new InterchangeableInputDescriptor(
            new Int64PortDescriptor("FadeRate", "Fade Rate", PortDirection.In, AllowedPortModes.Passive),
            new EnumBlockPropertyDescriptor<DaliFadeRate>("FadeRate", "Fade Rate", default(DaliFadeRate), WorkflowPropertyAccess.DesignTimeRuntimeReadable),
            InterchangeableInputType.Port);
        FadeRateValueIn.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());

        // Every event port here is created with null as its third argument.
        On = new EventInPortDescriptor("On", "On", null);
        Off = new EventInPortDescriptor("Off", "Off", null);
        Up = new EventInPortDescriptor("Up", "Up", null);
        Down = new EventInPortDescriptor("Down", "Down", null);
        StepUp = new EventInPortDescriptor("StepUp", "Step Up", null);
        StepDown = new EventInPortDescriptor("StepDown", "Step Down", null);
        StepDownAndOff = new EventInPortDescriptor("StepDownAndOff", "Step Down And Off", null);
        OnAndStepUp = new EventInPortDescriptor("OnAndStepUp", "On And Step Up", null);
        RecallLastActiveLevel = new EventInPortDescriptor("RecallLastActiveLevel", "Recall Last Active Level", null);
        RecallMaxLevel = new EventInPortDescriptor("RecallMaxLevel", "Recall Max Level", null);
        RecallMinLevel = new EventInPortDescriptor("RecallMinLevel", "Recall Min Level", null);
        ToggleOnOff = new EventInPortDescriptor("ToggleOnOff", "Toggle On/Off", null);
        // This key and the next two say "Fade" while their field names say "Step", so the key
        // strings are what identify them.
        ToggleStepUpDownStartByDirection = new EventInPortDescriptor("ToggleFadeUpDownStartByDirection", "Toggle Fade Up/Down Start by Direction", null);
        ToggleStepUpDownStartByLimit = new EventInPortDescriptor("ToggleFadeUpDownStartByLimit", "Toggle Fade Up/Down Start by Limit", null);
        ToggleStepUpDownStop = new EventInPortDescriptor("ToggleFadeUpDownStop", "Toggle Fade Up/Down Stop", null);
        ToggleScenes = new EventInPortDescriptor("ToggleScenes", "Toggle Scenes", null);
        AllBallastsReady = new EventOutPortDescriptor("AllBallastsReady", "All Ballasts Ready", null);

        // The unqueued attribute is added to the value outputs as well as to the interchangeable
        // input ports; StateTextOut does not get it.
        SceneNumberOut.AddAttributes(new PortInputValuesUnqueuedAttribute());
        TargetArcValueOut.AddAttributes(new PortInputValuesUnqueuedAttribute());
        TargetHueValueOut.AddAttributes(new PortInputValuesUnqueuedAttribute());
        TargetSaturationValueOut.AddAttributes(new PortInputValuesUnqueuedAttribute());
        TargetColorTemperatureOut.AddAttributes(new PortInputValuesUnqueuedAttribute());

        // Each reference ballast property gets both attributes, hidden from the grid and not
        // serialized, so none of the four is editable in the grid or persisted.
        RefBallastColorType.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
        RefBallastColorType.AddAttributes(new BlockPropertyPropertyNotSerializableAttribute());
        RefBallastDimmingCurve.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
        RefBallastDimmingCurve.AddAttributes(new BlockPropertyPropertyNotSerializableAttribute());
        RefBallastTemperatureMin.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
        RefBallastTemperatureMin.AddAttributes(new BlockPropertyPropertyNotSerializableAttribute());
        RefBallastTemperatureMax.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
        RefBallastTemperatureMax.AddAttributes(new BlockPropertyPropertyNotSerializableAttribute());

        // Mixes the event-in ports, the AllBallastsReady event-out port and all value outputs; the
        // ports of the interchangeable inputs are not listed here because they travel in the third
        // array.
        var ports = new IPortDescriptor[] { On, Off, Up, Down, StepUp, StepDown, StepDownAndOff, OnAndStepUp, RecallLastActiveLevel, RecallMaxLevel, RecallMinLevel, ToggleOnOff, ToggleStepUpDownStartByDirection, ToggleStepUpDownStartByLimit, ToggleStepUpDownStop, ToggleScenes, AllBallastsReady,
        SceneNumberOut, TargetArcValueOut, TargetHueValueOut, TargetSaturationValueOut, TargetColorTemperatureOut, StateTextOut };
        // Includes the hidden and non-serialized descriptors, so they are still registered as
        // block properties.
        var properties = new BlockPropertyDescriptor[] { ReferenceBallast, RefBallastColorType, RefBallastDimmingCurve, RefBallastTemperatureMin, RefBallastTemperatureMax, ToggleSceneList, DaliSceneSetups, SendDapcOnlyOnLuminanceChanges };
        var interchangeableInputs = new InterchangeableInputDescriptor[] { ArcValueIn, HueValueIn, SaturationValueIn, ColorTemperatureIn, SceneNumberIn, FadeTimeValueIn, FadeRateValueIn };
        // Combines the three arrays into the block type registered under the key "DaliGroup" with
        // the display name "DALI Ballast Group".
        Type = new BlockType("DaliGroup", "DALI Ballast Group", false, ports, properties, interchangeableInputs);
    }
}
