/*
 * Lists and looks up workflow blocks for scripts. It keeps no state: every member checks the
 * licence and reads the runtime model provider again, so results match the model at the moment of
 * the call. Each wrapper it returns is a new WorkflowBlock or ValueWorkflowBlock, and those
 * constructors run their own licence check and lookup. A list of n blocks therefore costs one
 * check here plus n more checks and n more lookups.
 */
using System;
using System.Reflection;
using System.Linq;
using System.Collections.Generic;

using Torverex.Contracts.Exceptions;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Workflow;
using Torverex.License.Contracts.Internal;

namespace Torverex.Sympholight.Scripting
{
    internal sealed class WorkflowBlocks : IWorkflowBlocks
    {
        internal WorkflowBlocks()
        {
        }

        public int Count
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
                // Enumerates Blocks through LINQ Count on every access; the value is not stored.
                return ScriptServiceLocator.WorkflowRuntimeModelProvider.Blocks.Count();
            }
        }

        public IWorkflowBlock[] GetWorkflowBlocks()
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            IRuntimeBlock[] runtimeBlocks = ScriptServiceLocator.WorkflowRuntimeModelProvider.Blocks.ToArray();
            // The result array lines up with runtimeBlocks by index, so element i wraps the block
            // at position i.
            IWorkflowBlock[] list = new IWorkflowBlock[runtimeBlocks.Length];

            for (int index = 0; index < runtimeBlocks.Length; ++index)
                list[index] = new WorkflowBlock(runtimeBlocks[index].Id);

            return list;
        }

        public IValueWorkflowBlock[] GetValueWorkflowBlocks()
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            var blocks = ScriptServiceLocator.WorkflowRuntimeModelProvider.GetBlocksByType(WorkflowBlockType.Value);
            var list = new List<IValueWorkflowBlock>();
            
            foreach (var block in blocks)
            {
                // Each ValueWorkflowBlock constructor fetches and scans the value blocks again for
                // its id, so n value blocks mean n further scans.
                list.Add(new ValueWorkflowBlock(block.Id));
            }

            return list.ToArray();
        }

        public IWorkflowBlock GetWorkflowBlockAt(int index)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            IRuntimeBlock[] runtimeBlocks = ScriptServiceLocator.WorkflowRuntimeModelProvider.Blocks.ToArray();

            // Valid indices run from 0 to Length - 1. With 3 blocks, index 3 throws; with no
            // blocks Length - 1 is -1, so every index throws.
            if (index < 0 || index > runtimeBlocks.Length - 1)
                throw new IndexOutOfRangeException(SNK.P(4397));

            return new WorkflowBlock(runtimeBlocks[index].Id);
        }

        public IWorkflowBlock GetWorkflowBlockById(Guid id)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            IRuntimeBlock[] runtimeBlocks = ScriptServiceLocator.WorkflowRuntimeModelProvider.Blocks.ToArray();

            // The linear scan only confirms the id exists. The WorkflowBlock constructor then
            // looks it up again with FindBlock and throws ArgumentException if the block has gone
            // in between.
            foreach (IRuntimeBlock runtimeBlock in runtimeBlocks)
            {
                if (runtimeBlock.Id == id)
                    return new WorkflowBlock(id);
            }

            throw new WorkflowBlockNotFoundException(SNK.P(4482));
        }

        public IValueWorkflowBlock GetValueWorkflowBlockById(Guid id)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            // Searches only value-type blocks, so the id of a non-value block throws here even
            // though GetWorkflowBlockById would find it.
            var blocks = ScriptServiceLocator.WorkflowRuntimeModelProvider.GetBlocksByType(WorkflowBlockType.Value);

            foreach (var block in blocks)
            {
                if (block.Id == id)
                    return new ValueWorkflowBlock(id);
            }

            // Uses the same message key as GetWorkflowBlockById, so both not-found failures carry
            // the same text.
            throw new WorkflowBlockNotFoundException(SNK.P(4482));
        }
    }
}
