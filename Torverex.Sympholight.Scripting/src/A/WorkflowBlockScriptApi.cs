using System;
using Torverex.Contracts.Exceptions;
using Torverex.Contracts.Workflow;
using A;
using License;
using System.Reflection;

namespace A
{
    /// <summary>
    /// Script API of the IWorkflowBlock type.
    /// </summary>
    internal sealed class WorkflowBlockScriptApi : IWorkflowBlock
    {
        /// <summary>
        /// Runtime block to control.
        /// </summary>
        private readonly IRuntimeBlock _block;

        /// <summary>
        /// Internal constructor.
        /// </summary>
        internal WorkflowBlockScriptApi()
        {

        }

        /// <summary>
        /// Public constructor.
        /// </summary>
        /// <param name="id">Id to search in the workflow service to change value.</param>
        public WorkflowBlockScriptApi(Guid id)
        {
            // The licence is checked only here. The properties below read the block without
            // checking again.
            JTE.H.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var workflowBlock = JTE.H.FindBlock(id);
            if (workflowBlock == null)
            {
                // An unknown id raises ArgumentException here, not WorkflowBlockNotFoundException
                // as in the value block API.
                throw new ArgumentException($"Block with id {id} not found.");
            }

            _block = workflowBlock;
        }

        /// <summary>
        /// Gets the block id.
        /// </summary>
        public Guid Id => _block.Id;

        /// <summary>
        /// Gets the block name.
        /// </summary>
        public string DisplayName => _block.DisplayName;

        /// <summary>
        /// Gets the workflow block type.
        /// </summary>
        public string Type => _block.Type;
    }
}
