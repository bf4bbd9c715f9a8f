using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Contracts.Internal.ShowManagement.Persistence;

namespace SympholightCore.ShowManagement.Persistence.ContentModel
{
    /// <summary>
    /// Upgrades a version 6 content model to version 7 in place. Nothing in the program tells
    /// what this step changed, so it is the version step alone.
    /// </summary>
    public sealed class PersistentContentModelUpdater6To7 : IPersistentModelUpdater
    {
        public Type GetPersistentModelType()
        {
            return typeof(PersistentContentModel);
        }

        public ReadOnlyCollection<int> GetSupportedPreviousVersions()
        {
            return new List<int> { 6 }.AsReadOnly();
        }

        public IPersistentModel UpdateModel(IPersistentModel previousModel, IList<IPersistentModel> allModels)
        {
            // Anything that is not a version 6 content model is handed back unchanged.
            var persistentModel = previousModel as PersistentContentModel;
            if (persistentModel == null || previousModel.Version != 6)
                return previousModel;

            persistentModel.Version = 7;
            return persistentModel;
        }
    }
}
