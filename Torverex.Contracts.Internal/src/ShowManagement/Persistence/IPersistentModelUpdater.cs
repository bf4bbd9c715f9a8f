/*
 * Upgrades a persistent model from one of the versions in GetSupportedPreviousVersions. It also
 * receives a list of models alongside the one being updated.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Torverex.Contracts.Internal.ShowManagement.Persistence
{
    public interface IPersistentModelUpdater
    {
        Type GetPersistentModelType();

        ReadOnlyCollection<int> GetSupportedPreviousVersions();

        // returns the updated version of the model
        IPersistentModel UpdateModel(IPersistentModel previousModel, IList<IPersistentModel> allModels);
    }
}
