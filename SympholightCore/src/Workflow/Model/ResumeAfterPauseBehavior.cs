namespace SympholightCore.Workflow.Model
{
    using System;

    /// <summary>
    /// Indicates the behavior when resuming from a scheduling pause
    /// </summary>
    [Flags]
    public enum ResumeAfterPauseBehavior
    {
        /// <summary>
        /// Blocks are scheduled again
        /// </summary>
        ScheduleBlock = 1,

        /// <summary>
        /// Ports push their values
        /// </summary>
        PushPortValue = 2
    }
}
