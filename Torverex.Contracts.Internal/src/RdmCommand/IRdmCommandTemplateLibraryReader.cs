/*
 * Imports template libraries and returns them as a mutable list.
 */
using System.Collections.Generic;

namespace Torverex.Contracts.Internal.RdmCommand
{
    public interface IRdmCommandTemplateLibraryReader
    {
        IList<IRdmCommandTemplateLibrary> ImportTemplateLibraries();
    }
}
