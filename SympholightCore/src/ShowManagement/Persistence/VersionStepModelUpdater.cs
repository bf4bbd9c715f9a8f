using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Contracts.Internal.ShowManagement.Persistence;

namespace SympholightCore.ShowManagement.Persistence
{
    /// <summary>
    /// Updater of a model step that nothing in the program describes: it raises a model of the
    /// given type from its previous version to the next in place and changes nothing else. A model
    /// of another type or version is handed back unchanged.
    /// </summary>
    public abstract class VersionStepModelUpdater<TModel> : IPersistentModelUpdater
        where TModel : PersistentModel
    {
        private readonly int _previousVersion;

        protected VersionStepModelUpdater(int previousVersion)
        {
            _previousVersion = previousVersion;
        }

        public Type GetPersistentModelType()
        {
            return typeof(TModel);
        }

        public ReadOnlyCollection<int> GetSupportedPreviousVersions()
        {
            return new List<int> { _previousVersion }.AsReadOnly();
        }

        public IPersistentModel UpdateModel(IPersistentModel previousModel, IList<IPersistentModel> allModels)
        {
            var model = previousModel as TModel;
            if (model == null || model.Version != _previousVersion)
                return previousModel;

            model.Version = _previousVersion + 1;
            return model;
        }
    }
}
