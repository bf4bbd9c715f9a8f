/*
 * Declares what a stored workflow template exposes: identifiers, name and category, three version
 * numbers, a block type, and the lists of blocks, connections and signal flags it holds.
 */
using System;
using System.Collections.Generic;
using SympholightCore.ShowManagement.Persistence.WorkflowModel;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Persistence
{
    public interface IPersistentWorkflowTemplate
    {
        bool HasUnsavedUpdaterChanges { get; set; }
        IBlockType Type { get; }

        Guid TabId { get; set; }
        Guid TemplateId { get; set; }
        Guid TemplateBlockId { get; set; }
        string Name { get; set; }
        string Category { get; set; }
        int PersistentWorkflowTemplateVersion { get; set; }
        int TargetWorkflowModelVersion { get; set; }
        int Version { get; set; }

        List<PersistentWorkflowBlock> Blocks { get; set; }
        List<PersistentWorkflowConnection> Connections { get; set; }
        List<PersistentWorkflowSignalFlag> SignalFlags { get; set; }

        /// <summary>
        /// The copy is typed as this interface, so callers only reach these members, whatever class
        /// implements it.
        /// </summary>
        IPersistentWorkflowTemplate GetDeepCopy();
    }
}
