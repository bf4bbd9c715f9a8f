using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Torverex.Base.Persistence
{
    /// <summary>
    /// Upgrades one model type from any listed earlier version to the next.
    /// </summary>
    public interface IPersistentModelUpdater
    {
        Type GetPersistentModelType();
        ReadOnlyCollection<Int32> GetSupportedPreviousVersions();

        /// <summary>
        /// Updates the given model.
        /// </summary>
        /// <param name="previousModel">The model which gets updated.</param>
        /// <param name="allModels">Complete list of all models which should be updated, could be needed to update the previousModel.</param>
        /// <returns>The updated model.</returns>
        IPersistentModel UpdateModel(IPersistentModel previousModel, IList<IPersistentModel> allModels);
    }
}
