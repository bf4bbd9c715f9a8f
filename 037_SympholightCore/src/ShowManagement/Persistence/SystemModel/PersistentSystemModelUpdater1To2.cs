using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Base.Data;
using Torverex.Contracts.Internal.ShowManagement.Persistence;

namespace SympholightCore.ShowManagement.Persistence.SystemModel
{
    /// <summary>
    /// Upgrades a version 1 topology model to version 2 in place. Nothing in the program tells
    /// what this step changed (the settings container that the caller hands in is kept but not
    /// used), so it is the version step alone.
    /// </summary>
    public sealed class PersistentSystemModelUpdater1To2 : IPersistentModelUpdater
    {
        private readonly ISettingsContainer _showSettingsContainer;

        /// <param name="showSettingsContainer">The show's settings, which the step receives from its caller.</param>
        public PersistentSystemModelUpdater1To2(ISettingsContainer showSettingsContainer)
        {
            _showSettingsContainer = showSettingsContainer;
        }

        public Type GetPersistentModelType()
        {
            return typeof(PersistentSystemModel);
        }

        public ReadOnlyCollection<int> GetSupportedPreviousVersions()
        {
            return new List<int> { 1 }.AsReadOnly();
        }

        public IPersistentModel UpdateModel(IPersistentModel previousModel, IList<IPersistentModel> allModels)
        {
            // Anything that is not a version 1 topology model is handed back unchanged.
            var systemModel = previousModel as PersistentSystemModel;
            if (systemModel == null || previousModel.Version != 1)
                return previousModel;

            systemModel.Version = 2;
            return systemModel;
        }
    }
}
