/*
 * Loads the persistent libraries, returns a bool, and exposes the libraries as a read-only list.
 */
using System.Collections.Generic;

namespace Torverex.Contracts.Internal.RdmCommand
{
    public interface IRdmCommandTemplateLibraryManager
    {
        bool LoadPersistentLibraries();
        IReadOnlyList<IRdmCommandTemplateLibrary> Libraries { get; }
    }
}
