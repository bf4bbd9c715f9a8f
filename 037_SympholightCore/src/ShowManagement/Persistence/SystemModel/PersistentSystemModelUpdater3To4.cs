using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Contracts.Internal.ShowManagement.Persistence;

namespace SympholightCore.ShowManagement.Persistence.SystemModel
{
    /// <summary>
    /// Upgrades a version 3 topology model to version 4 in place. Nothing in the program tells
    /// what this step changed, so it is the version step alone.
    /// </summary>
    public sealed class PersistentSystemModelUpdater3To4 : IPersistentModelUpdater
    {
        public Type GetPersistentModelType()
        {
            return typeof(PersistentSystemModel);
        }

        public ReadOnlyCollection<int> GetSupportedPreviousVersions()
        {
            return new List<int> { 3 }.AsReadOnly();
        }

        public IPersistentModel UpdateModel(IPersistentModel previousModel, IList<IPersistentModel> allModels)
        {
            // Anything that is not a version 3 topology model is handed back unchanged.
            var systemModel = previousModel as PersistentSystemModel;
            if (systemModel == null || previousModel.Version != 3)
                return previousModel;

            systemModel.Version = 4;
            return systemModel;
        }
    }
}
