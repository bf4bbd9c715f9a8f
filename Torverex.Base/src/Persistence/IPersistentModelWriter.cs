/*
 * Saves an editable model into a persistent model, reporting its types and format version.
 */
using System;

namespace Torverex.Base.Persistence
{
    public interface IPersistentModelWriter
    {
        Type GetEditableModelType();
        Type GetPersistentModelType();
        int GetPersistentModelVersion();

        IPersistentModel SaveToPersistentModel();
    }
}
