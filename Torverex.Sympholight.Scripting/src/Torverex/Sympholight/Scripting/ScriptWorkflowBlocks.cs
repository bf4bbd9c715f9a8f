using System;
using System.Linq;
using System.Reflection;
using Torverex.Contracts;
using Torverex.Contracts.Exceptions;
using Torverex.Contracts.Workflow;
using Torverex.License.Contracts.Internal;

namespace Torverex.Sympholight.Scripting
{
    /// <summary>
    /// Script access to the workflow block list. Every call takes a fresh snapshot of the provider,
    /// so indexes are valid only within one call.
    /// </summary>
    internal sealed class ScriptWorkflowBlocks : IWorkflowBlocks
    {
        internal ScriptWorkflowBlocks()
        {
        }

        #region Implementation of IWorkflowBlocks

        public int Count
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Core, MethodBase.GetCurrentMethod());
                var container = ScriptServiceLocator.WorkflowRuntimeModelProvider;
                // Enumerates Blocks again. Blocks added or removed between Count and
                // GetWorkflowBlockAt can make a counted index invalid.
                return container.Blocks.Count();
            }
        }

        public IWorkflowBlock[] GetWorkflowBlocks()
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Core, MethodBase.GetCurrentMethod());
            // Copied to an array once, so the length and order stay fixed while the loop runs.
            IRuntimeBlock[] rtBlocks = ScriptServiceLocator.WorkflowRuntimeModelProvider.Blocks.ToArray();
            IWorkflowBlock[] wfBlocks = new IWorkflowBlock[rtBlocks.Length];
            for (int i = 0; i < rtBlocks.Length; i++)
            {
                // Each wrapper looks its block up again and runs the licence check again, so the
                // cost is one lookup per block.
                wfBlocks[i] = new ScriptWorkflowBlock(rtBlocks[i].Id);
            }

            return wfBlocks;
        }

        public IValueWorkflowBlock[] GetValueWorkflowBlocks()
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Core, MethodBase.GetCurrentMethod());
            var rtBlocks = ScriptServiceLocator.WorkflowRuntimeModelProvider
                .GetBlocksByType(WorkflowBlockType.Value)
                .ToArray();
            var vwBlocks = new System.Collections.Generic.List<IValueWorkflowBlock>();
            foreach (IRuntimeBlock rtBlock in rtBlocks)
            {
                // A block removed between the snapshot and this lookup makes the whole call throw
                // WorkflowBlockNotFoundException.
                vwBlocks.Add(new ScriptValueWorkflowBlock(rtBlock.Id));
            }

            return vwBlocks.ToArray();
        }

        public IWorkflowBlock GetWorkflowBlockAt(int index)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Core, MethodBase.GetCurrentMethod());
            IRuntimeBlock[] rtBlocks = ScriptServiceLocator.WorkflowRuntimeModelProvider.Blocks.ToArray();
            // Accepts 0 to Length-1. For example, with 3 blocks, indexes 0, 1 and 2 are allowed
            // and 3 throws. An empty list rejects every index.
            if (index < 0 || index > rtBlocks.Length - 1)
            {
                throw new IndexOutOfRangeException("Index not in range");
            }

            return new ScriptWorkflowBlock(rtBlocks[index].Id);
        }

        public IWorkflowBlock GetWorkflowBlockById(Guid id)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Core, MethodBase.GetCurrentMethod());
            IRuntimeBlock[] rtBlocks = ScriptServiceLocator.WorkflowRuntimeModelProvider.Blocks.ToArray();
            foreach (var rtBlock in rtBlocks)
            {
                if (rtBlock.Id == id)
                {
                    // The id is resolved a second time by the constructor. It can fail with
                    // ArgumentException if the block vanished in the meantime.
                    return new ScriptWorkflowBlock(id);
                }
            }

            // Reached also when the list is empty.
            throw new Torverex.Contracts.Exceptions.WorkflowBlockNotFoundException($"Workflow block with id '{id}' not found");
        }

        public IValueWorkflowBlock GetValueWorkflowBlockById(Guid id)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Core, MethodBase.GetCurrentMethod());
            IRuntimeBlock[] rtBlocks = ScriptServiceLocator.WorkflowRuntimeModelProvider
                .GetBlocksByType(WorkflowBlockType.Value)
                .ToArray();

            foreach (IRuntimeBlock rtBlock in rtBlocks)
            {
                if (rtBlock.Id == id)
                {
                    // Only value-type blocks match, so a valid id of another block type ends in
                    // the not-found exception.
                    return new ScriptValueWorkflowBlock(id);
                }
            }

            throw new WorkflowBlockNotFoundException($"Workflow block with id '{id}' not found");
        }

        #endregion 
    }
}
