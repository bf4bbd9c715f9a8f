namespace Torverex.Contracts.Workflow
{
    /// <summary>
    /// Defines the type of the respecive workflow block.
    /// </summary>
    public enum WorkflowBlockType
    {
        /// <summary>
        /// This is the only block type currently defined.
        /// </summary>
        Value,

        // Other names under which callers use the same values.
        ValueBlock = Value,
        ValueWorkflowBlock = Value
    }
}
