/*
 * Option enums for miscellaneous blocks: fade retrigger and reversal behavior, fade trigger port
 * sets, retrigger behavior, input source, port modes and types, rounding and averaging mode.
 */
using System.ComponentModel;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    public enum FadeRetriggerBehavior
    {
        [Description("Continue fading")]
        ContinueFading,
        [Description("Pause")]
        Pause,
        [Description("Skip forward to the end")]
        SkipToEnd
    }

    public enum FadeToOppositeDirectionBehavior
    {
        [Description("Pause current fade")]
        Pause,
        [Description("Switch to opposite direction")]
        SwitchDirection,
        [Description("Ignore trigger")]
        Ignore
    }

    public enum FadeTriggerPortSet
    {
        [Description("Bool data ports (true = fade)")]
        BoolDataPorts,
        [Description("Dedicated event ports")]
        DedicatedEvents,
        /// <summary>
        /// A single event steps through four states in the order given: up, pause, down, pause.
        /// </summary>
        [Description("Single event (up, pause, down, pause)")]
        SingleEvent,
        [Description("All ports")]
        All
    }

    public enum RetriggerBehavior
    {
        [Description("Restart From Begin")]
        Restart,
        [Description("Restart Last Trigger")]
        RestartLastTrigger,
        [Description("Restart Once After End")]
        LoopOnce,
        [Description("Ignore Trigger")]
        Ignore
    }

    public enum InputType
    {
        [Description("Port")]
        Port,
        /// <summary>
        /// The member named Input is described as Port Or Property, so its name and display text
        /// differ.
        /// </summary>
        [Description("Port Or Property")]
        Input,
        [Description("Property")]
        Property
    }
    /// <summary>
    /// Unlike the flags enum AllowedPortModes, Both here is the plain value 2, while Active |
    /// Passive would be 0 | 1 = 1, so bitwise tests do not apply.
    /// </summary>
    public enum PossiblePortModes
    {
        Active,
        Passive,
        Both
    }

    public enum PortType
    {
        Data,
        Event
    }

    public enum RoundingRules
    {
        Round,
        RoundUp,
        RoundDown
    }

    public enum AverageCalculationMode
    {
        Time,
        [Description("Input Count")]
        InputCount
    }
}
