using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Contracts.Internal.ShowManagement.Persistence;

namespace SympholightCore.ShowManagement.Persistence.ContentModel
{
    /// <summary>
    /// Upgrades a version 5 content model to version 6 in place. Nothing in the program tells
    /// what this step changed, so it is the version step alone.
    /// </summary>
    public sealed class PersistentContentModelUpdater5To6 : IPersistentModelUpdater
    {
        public Type GetPersistentModelType()
        {
            return typeof(PersistentContentModel);
        }

        public ReadOnlyCollection<int> GetSupportedPreviousVersions()
        {
            return new List<int> { 5 }.AsReadOnly();
        }

        public IPersistentModel UpdateModel(IPersistentModel previousModel, IList<IPersistentModel> allModels)
        {
            // Anything that is not a version 5 content model is handed back unchanged.
            var persistentModel = previousModel as PersistentContentModel;
            if (persistentModel == null || previousModel.Version != 5)
                return previousModel;

            persistentModel.Version = 6;
            return persistentModel;
        }
    }
}
