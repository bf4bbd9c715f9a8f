/*
 * Turns an editable model of a given type into a persistent model of a stated type and version.
 */
using System;

namespace Torverex.Contracts.Internal.ShowManagement.Persistence
{
    public interface IPersistentModelWriter
    {
        Type GetEditableModelType();

        Type GetPersistentModelType();

        int GetPersistentModelVersion();

        IPersistentModel SaveToPersistentModel();
    }
}
