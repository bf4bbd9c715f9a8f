/*
 * Declares a workflow content updater; the ref parameters let it replace the block, connection and
 * signal flag lists entirely.
 */
using System.Collections.Generic;
using SympholightCore.ShowManagement.Persistence.WorkflowModel;

namespace SympholightCore.ShowManagement.Persistence.Workflow
{
    public interface IPersistentWorkflowContentUpdater
    {
        void UpdateContent(ref List<PersistentWorkflowBlock> blocks, ref List<PersistentWorkflowConnection> connections, ref List<PersistentWorkflowSignalFlag> signalFlags);
    }
}
