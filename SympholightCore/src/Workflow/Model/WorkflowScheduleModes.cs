namespace SympholightCore.Workflow.Model
{
    /// <summary>
    /// Represents a block's scheduling mode, used by the workflow scheduler.
    /// </summary>
    public enum WorkflowScheduleModes
    {
        /// <summary>
        /// Automatic is 0, so it is the default value of a new field.
        /// </summary>
        All = 1,

        Initiator = 2,

        Dedicated = 3,

        Automatic = 0,
    }
}
