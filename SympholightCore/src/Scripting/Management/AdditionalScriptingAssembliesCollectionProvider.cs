/*
 * Loads a list of assembly names from an embedded text resource and derives from it a list of DLL
 * file names for script compilation. The constructor reads every line of the resource into the
 * name list. For each line that contains a comma, it then adds the text before the first comma
 * plus ".dll" to the file-name list. Both lists are built once and exposed read-only.
 */
using System.Collections.Generic;
using System.IO;
using Torverex.Contracts.Internal.Scripting;
using log4net;

namespace SympholightCore.Scripting.Management;

internal class AdditionalScriptingAssembliesCollectionProvider : IAdditionalScriptingAssembliesCollectionProvider
{
    private static ILog _log;

    /// <summary>
    /// The logger is created on first access and cached in the static field.
    /// </summary>
    private static ILog Log => _log ?? (_log = LogManager.GetLogger("Log", "Sympholight"));

    public AdditionalScriptingAssembliesCollectionProvider()
    {
        ReferencedAssemblyNames = GetEmbeddedAssemblyFileNames().AsReadOnly();
            
        // The name count is an upper bound on the file-name count, because lines without a comma
        // are skipped.
        var collectionOfDllNamesOnly = new List<string>(ReferencedAssemblyNames.Count);

        foreach (var line in ReferencedAssemblyNames)
        {
            var parts = line.Split(',');
            if (parts.Length > 1)
            {
                collectionOfDllNamesOnly.Add(parts[0] + ".dll");
            }
        }

        ReferencedAssemblyFileNames = collectionOfDllNamesOnly.AsReadOnly();
    }

    public IReadOnlyCollection<string> ReferencedAssemblyNames { get; }
    public IReadOnlyCollection<string> ReferencedAssemblyFileNames { get; }

    private static List<string> GetEmbeddedAssemblyFileNames()
    {
        var result = new List<string>();
        using (var file = new StringReader(Properties.Resources.ScriptingAssemblies))
        {
            string line;
            // ReadLine returns null at the end of the text, so an empty resource yields an empty
            // list.
            while ((line = file.ReadLine()) != null)
            {
                result.Add(line);
            }
        }

        Log.Info("Scripting assemblies list loaded.");

        return result;
    }
}
