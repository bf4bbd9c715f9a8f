using System;

namespace Torverex.Contracts.Workflow
{
    /// <summary>
    /// Represents all workflow blocks of the executable runtime element.
    /// </summary>
    public interface IWorkflowBlocks
    {
        /// <summary>
        /// Returns the number of applied workflow blocks.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Returns the total collection of workflow blocks.
        /// </summary>
        /// <returns>Returns a collection of all defined workflow blocks.</returns>
        IWorkflowBlock[] GetWorkflowBlocks();        

        /// <summary>
        /// Returns the total collection of all value related workflow blocks.
        /// </summary>
        /// <returns>Returns a collection of all defined value related workflow blocks.</returns>
        IValueWorkflowBlock[] GetValueWorkflowBlocks();

        /// <summary>
        /// Returns a workflow block at an identified position.
        /// </summary>
        /// <param name="index">The index of the workflow block</param>
        /// <returns>The workflow block at the index position. </returns>
        IWorkflowBlock GetWorkflowBlockAt(int index);

        /// <summary>
        /// Returns a workflow block identified by a unique identifier.
        /// </summary>
        /// <param name="id">The unique identifier of the workflow block</param>
        /// <returns>The workflow block with the given identifier. </returns>
        IWorkflowBlock GetWorkflowBlockById(Guid id);

        /// <summary>
        /// Returns a value related workflow block identified by a unique identifier.
        /// </summary>
        /// <param name="id">The unique identifier of the workflow block</param>
        /// <returns>The value related workflow block with the given identifier. </returns>
        IValueWorkflowBlock GetValueWorkflowBlockById(Guid id);
    }
}
