using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Contracts.Internal.ShowManagement.Persistence;

namespace SympholightCore.ShowManagement.Persistence.WorkflowModel
{
    /// <summary>
    /// Upgrades a version 2 workflow model to version 3 in place. Nothing in the program tells
    /// what this step changed, so it is the version step alone.
    /// </summary>
    public sealed class PersistentWorkflowModelUpdater2To3 : IPersistentModelUpdater
    {
        public Type GetPersistentModelType()
        {
            return typeof(PersistentWorkflowModel);
        }

        public ReadOnlyCollection<int> GetSupportedPreviousVersions()
        {
            return new List<int> { 2 }.AsReadOnly();
        }

        public IPersistentModel UpdateModel(IPersistentModel previousModel, IList<IPersistentModel> allModels)
        {
            // Anything that is not a version 2 workflow model is handed back unchanged.
            var persistentModel = previousModel as PersistentWorkflowModel;
            if (persistentModel == null || previousModel.Version != 2)
                return previousModel;

            persistentModel.Version = 3;
            return persistentModel;
        }
    }
}
