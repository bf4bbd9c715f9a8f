/*
 * Declares the runtime workflow model's blocks, pause state and lookup by id, and each runtime
 * block's id, editable display name and block type.
 */
using System;
using System.Collections.Generic;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Engine
{
    public interface IRuntimeWorkflowModelInternal
    {
        IEnumerable<IRuntimeBlockInternal> Blocks { get; }
        bool WorkflowPaused { get; }
        IRuntimeBlockInternal FindBlock(Guid id);
    }

    public interface IRuntimeBlockInternal
    {
        Guid Id { get; }
        String DisplayName { get; set; }
        IBlockType Type { get; }
    }
}
