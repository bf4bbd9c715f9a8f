/*
 * Declares loading or updating an editable model from a persistent model, reporting the handled
 * types and format version.
 */
using System;

namespace Torverex.Base.Persistence
{
    public interface IPersistentModelReader
    {
        Type GetEditableModelType();
        Type GetPersistentModelType();
        int GetPersistentModelVersion();

        bool LoadFromPersistentModel(IPersistentModel persistentModel);
        bool UpdateFromPersistentModel(IPersistentModel persistentModel);
    }
}
