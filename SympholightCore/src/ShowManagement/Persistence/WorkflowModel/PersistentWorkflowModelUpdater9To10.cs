/*
 * Upgrades a version 9 workflow model to version 10. It stamps the new version and then hands the
 * model's blocks, connections and signal flags to a separate content updater, which does the
 * actual conversion.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SympholightCore.ShowManagement.Persistence.WorkflowModel;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using SympholightCore.ShowManagement.Persistence.Workflow;

namespace SympholightCore.ShowManagement.Persistence.WorkflowModel
{
    /// <summary>
    /// Converts only version 9 models; all other inputs are returned unchanged.
    /// </summary>
    public sealed class PersistentWorkflowModelUpdater9To10 : IPersistentModelUpdater
    {
        public Type GetPersistentModelType()
        {
            return typeof(PersistentWorkflowModel);
        }

        public ReadOnlyCollection<int> GetSupportedPreviousVersions()
        {
            return new List<int> { 9 }.AsReadOnly();
        }

        public IPersistentModel UpdateModel(IPersistentModel previousModel, IList<IPersistentModel> allModels)
        {
            if (previousModel is PersistentWorkflowModel workflowModel && previousModel.Version == 9)
            {
                workflowModel.Version = 10;
                // A new content updater is created on each call. The fields are passed by ref, so
                // the content updater can replace the lists themselves and not only their
                // contents.
                IPersistentWorkflowContentUpdater persistentWorkflowContentUpdater = new PersistentWorkflowContentUpdater9To10();
                persistentWorkflowContentUpdater.UpdateContent(ref workflowModel.Blocks, ref workflowModel.Connections, ref workflowModel.SignalFlags);
                return workflowModel;
            }
            else return previousModel;
        }
    }
}
