using System;

namespace Torverex.Contracts.Internal.ShowManagement.Persistence
{
    /// <summary>
    /// Turns a stored model of one type and version into the editable model it belongs to.
    /// </summary>
    public interface IPersistentModelReader
    {
        Type GetEditableModelType();

        Type GetPersistentModelType();

        int GetPersistentModelVersion();

        /// <summary>
        /// Load the show model from a XML persistence model.
        /// </summary>
        bool LoadFromPersistentModel(IPersistentModel persistentModel);

        /// <summary>
        /// Applies a stored model onto the existing editable model rather than loading it afresh.
        /// </summary>
        bool UpdateFromPersistentModel(IPersistentModel persistentModel);
    }
}
