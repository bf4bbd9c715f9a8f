using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.ShowManagement.Persistence;

namespace SympholightCore.ShowManagement.Persistence.ContentModel
{
    /// <summary>
    /// Upgrades a version 2 content model to version 3 in place. Nothing in the program tells
    /// what this step changed (the layout model and content types that the caller hands in are
    /// kept but not used), so it is the version step alone.
    /// </summary>
    public sealed class PersistentContentModelUpdater2To3 : IPersistentModelUpdater
    {
        private readonly Torverex.Devices.Arrangement.LayoutModel _layoutModel;
        private readonly IEnumerable<ContentObjectType> _registeredTypes;

        /// <param name="layoutModel">The show's layout model, which the step receives from its caller.</param>
        /// <param name="registeredTypes">The content object types of the engine, which the step receives from its caller.</param>
        public PersistentContentModelUpdater2To3(Torverex.Devices.Arrangement.LayoutModel layoutModel, IEnumerable<ContentObjectType> registeredTypes)
        {
            _layoutModel = layoutModel;
            _registeredTypes = registeredTypes;
        }

        public Type GetPersistentModelType()
        {
            return typeof(PersistentContentModel);
        }

        public ReadOnlyCollection<int> GetSupportedPreviousVersions()
        {
            return new List<int> { 2 }.AsReadOnly();
        }

        public IPersistentModel UpdateModel(IPersistentModel previousModel, IList<IPersistentModel> allModels)
        {
            // Anything that is not a version 2 content model is handed back unchanged.
            var persistentModel = previousModel as PersistentContentModel;
            if (persistentModel == null || previousModel.Version != 2)
                return previousModel;

            persistentModel.Version = 3;
            return persistentModel;
        }
    }
}
