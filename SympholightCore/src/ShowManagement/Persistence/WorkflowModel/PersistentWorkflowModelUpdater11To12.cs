/*
 * Migrates a workflow model from version 11 to 12 by raising the version and handing the block,
 * connection and signal flag lists to PersistentWorkflowContentUpdater11To12; other model types
 * and versions are returned unchanged.
 */
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using SympholightCore.ShowManagement.Persistence.Workflow;
using System.Collections.Generic;

namespace SympholightCore.ShowManagement.Persistence.WorkflowModel
{
    public sealed class PersistentWorkflowModelUpdater11To12 : IPersistentModelUpdater
    {
        public System.Type GetPersistentModelType()
        {
            return typeof(PersistentWorkflowModel);
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<int> GetSupportedPreviousVersions()
        {
            var supportedVersions = new List<int>
            {
                11
            };
            return supportedVersions.AsReadOnly();
        }

        public IPersistentModel UpdateModel(IPersistentModel previousModel, System.Collections.Generic.IList<IPersistentModel> allModels)
        {
            if (!(previousModel is PersistentWorkflowModel workflowModel) || previousModel.Version != 11)
            {
                return previousModel;
            }
            workflowModel.Version = 12;
            // 1. Replace blocks / ports / properties (use name mapping)
            IPersistentWorkflowContentUpdater updater = new PersistentWorkflowContentUpdater11To12();
            // Passing by ref works because these lists are public fields, not properties; the
            // content updater may therefore replace the list instances and the model keeps the new
            // ones.
            updater.UpdateContent(ref workflowModel.Blocks, ref workflowModel.Connections, ref workflowModel.SignalFlags);

            return workflowModel;
        }
    }
}
