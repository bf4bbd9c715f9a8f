using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Contracts.Internal.ShowManagement.Persistence;

namespace SympholightCore.ShowManagement.Persistence.WorkflowModel
{
    /// <summary>
    /// Upgrades a version 1 workflow model to version 2 in place. Nothing in the program tells
    /// what this step changed, so it is the version step alone.
    /// </summary>
    public sealed class PersistentWorkflowModelUpdater1To2 : IPersistentModelUpdater
    {
        public Type GetPersistentModelType()
        {
            return typeof(PersistentWorkflowModel);
        }

        public ReadOnlyCollection<int> GetSupportedPreviousVersions()
        {
            return new List<int> { 1 }.AsReadOnly();
        }

        public IPersistentModel UpdateModel(IPersistentModel previousModel, IList<IPersistentModel> allModels)
        {
            // Anything that is not a version 1 workflow model is handed back unchanged.
            var persistentModel = previousModel as PersistentWorkflowModel;
            if (persistentModel == null || previousModel.Version != 1)
                return previousModel;

            persistentModel.Version = 2;
            return persistentModel;
        }
    }
}
