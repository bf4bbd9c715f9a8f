using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Contracts.Internal.ShowManagement.Persistence;

namespace SympholightCore.ShowManagement.Persistence.ScriptModel
{
    /// <summary>
    /// Version 1 stored no script ids: each script gets a new one.
    /// </summary>
    internal sealed class PersistentScriptModelUpdater1To2 : IPersistentModelUpdater
    {
        public Type GetPersistentModelType()
        {
            return typeof(PersistentScriptModel);
        }

        public ReadOnlyCollection<int> GetSupportedPreviousVersions()
        {
            return new ReadOnlyCollection<int>(new[] { 1 });
        }

        public IPersistentModel UpdateModel(IPersistentModel previousModel, IList<IPersistentModel> allModels)
        {
            var scriptModel = previousModel as PersistentScriptModel;
            if (scriptModel == null || scriptModel.Version != 1)
                return previousModel;

            if (scriptModel.Scripts != null)
            {
                foreach (PersistentScript script in scriptModel.Scripts)
                {
                    if (script.Id == Guid.Empty)
                    {
                        script.Id = Guid.NewGuid();
                    }
                }
            }
            scriptModel.Version = 2;
            return scriptModel;
        }
    }
}
