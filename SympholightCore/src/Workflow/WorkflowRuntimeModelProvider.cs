/*
 * Exposes the internal runtime workflow model's blocks through the public
 * IWorkflowRuntimeModelProvider contract. Every query reads the model's current block collection
 * at call time. Only blocks that also implement the public IRuntimeBlock interface are returned by
 * lookup and by type. Type filtering maps each public block type to an internal one, and
 * ValueBlock is the only type currently mapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using IWorkflowRuntimeModelProvider = Torverex.Contracts.Providers.IWorkflowRuntimeModelProvider;
using IRuntimeBlock = Torverex.Contracts.Workflow.IRuntimeBlock;
using WorkflowBlockType = Torverex.Contracts.Workflow.WorkflowBlockType;
using ValueBlock = SympholightCore.Workflow.Blocks.Misc.Model.ValueBlock;
namespace SympholightCore.Workflow
{
    public class WorkflowRuntimeModelProvider : IWorkflowRuntimeModelProvider
    {
        private readonly IRuntimeWorkflowModelInternal _runtimeWorkflowModel;

        public WorkflowRuntimeModelProvider(IRuntimeWorkflowModelInternal runtimeWorkflowModel)
        {
            if (runtimeWorkflowModel == null)
                throw new ArgumentNullException(nameof(runtimeWorkflowModel));
            
            _runtimeWorkflowModel = runtimeWorkflowModel;
        }

        public IEnumerable<IRuntimeBlock> Blocks
        {
            get
            {
                // Cast is lazy: it casts each block when the sequence is enumerated, and an
                // element that is not an IRuntimeBlock throws at that point, not here.
                return _runtimeWorkflowModel.Blocks.Cast<IRuntimeBlock>();
            }
        }

        /// <summary>
        /// Returns the first block whose Id matches, or null when none matches or the match does
        /// not implement IRuntimeBlock. An empty Guid is rejected with ArgumentException.
        /// </summary>
        public IRuntimeBlock FindBlock(Guid blockId)
        {
            if (blockId == Guid.Empty)
                throw new ArgumentException("The block id must not be empty.", nameof(blockId));

            foreach (IRuntimeBlockInternal runtimeBlock in _runtimeWorkflowModel.Blocks)
            {
                if (runtimeBlock.Id == blockId)
                    return runtimeBlock as IRuntimeBlock;
            }

            return null;
        }

        /// <summary>
        /// Returns a new list each call. Any type that Convert cannot map gives an empty list
        /// rather than an error.
        /// </summary>
        public IEnumerable<IRuntimeBlock> GetBlocksByType(WorkflowBlockType type)
        {
            var result = new List<IRuntimeBlock>();

            var blockType = Convert(type);
            if (blockType == null)
                return result;

            foreach (IRuntimeBlockInternal runtimeBlock in _runtimeWorkflowModel.Blocks)
            {
                if (runtimeBlock.Type == blockType)
                {
                    IRuntimeBlock block = runtimeBlock as IRuntimeBlock;
                    if (block != null)
                        result.Add(block);
                }
            }

            return result;
        }

        /// <summary>
        /// Maps the public enum to the internal block type, with null for every value other than
        /// ValueBlock.
        /// </summary>
        private static IBlockType Convert(WorkflowBlockType type)
        {
            switch (type)
            {
                case WorkflowBlockType.ValueBlock:
                    return ValueBlock.Type;
                default:
                    return null;
            }
        }
    }
}
