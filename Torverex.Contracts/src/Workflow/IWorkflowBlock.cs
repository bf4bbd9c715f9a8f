using System;

namespace Torverex.Contracts.Workflow
{
    /// <summary>
    /// Represents a workflow block.
    /// <para/>
    /// All Contracts should be prefixed with "I" for 'interface'.
    /// </summary>
    public interface IWorkflowBlock
    {
        /// <summary>
        /// Identifier of the workflow block.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Display name of the block.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Defines the type of the workflow block.
        /// </summary>
        string Type { get; }
    }
}
