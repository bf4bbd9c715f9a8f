/*
 * Small option enums for data blocks: comparison operators, day-light initial states, log levels,
 * repeat periods and switch-case output kinds.
 */
using System.ComponentModel;

namespace SympholightCore.Workflow.Blocks.Data
{
    public enum CompareOperator
    {
        Equals,
        SmallerThan,
        GreaterThan,
        SmallerThanOrEquals,
        GreaterThanOrEquals
    }

    public enum DayLightInitialStates
    {
        SetLightOff,
        SetLightOn,
        /// <summary>
        /// DoNothing is pinned to 3, so no member has value 2 and a cast from 2 yields an unnamed
        /// value.
        /// </summary>
        DoNothing = 3
    }

    public enum LogLevel
    {
        Debug,
        Message,
        Warning,
        Error
    }

    public enum Period
    {
        Once,
        Daily,
        Weekly,
        Monthly
    }
    public enum SwitchCaseOutputTypes
    {
        None,
        [Description("Bool Out")]
        BoolOut,
        [Description("Event Out")]
        EventOut,
        [Description("Event & Bool Out")]
        Both
    }
}
