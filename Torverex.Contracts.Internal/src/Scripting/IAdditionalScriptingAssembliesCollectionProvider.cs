/*
 * Supplies two read-only collections of extra assembly references for scripting, one by assembly
 * name and one by file name.
 */
using System.Collections.Generic;

namespace Torverex.Contracts.Internal.Scripting
{
    public interface IAdditionalScriptingAssembliesCollectionProvider
    {
        IReadOnlyCollection<string> ReferencedAssemblyNames { get; }
        IReadOnlyCollection<string> ReferencedAssemblyFileNames { get; }
    }
}
