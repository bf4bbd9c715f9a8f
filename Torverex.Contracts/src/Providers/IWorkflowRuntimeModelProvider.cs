/*
 * Runtime workflow blocks: all of them, one found by Guid, or those of one WorkflowBlockType.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Workflow;

namespace Torverex.Contracts.Providers
{
    public interface IWorkflowRuntimeModelProvider
    {
        IEnumerable<IRuntimeBlock> Blocks { get; }
        IRuntimeBlock FindBlock(Guid blockId);
        IEnumerable<IRuntimeBlock> GetBlocksByType(WorkflowBlockType type);
    }
}
