/*
 * Builds the same pair of read-only lists as the other provider, but reads the Mono variant of the
 * embedded assembly list. Each resource line is kept as an assembly name. Each line containing a
 * comma also gives a file name made of its first comma-separated field plus ".dll". The
 * constructor does all of this work, so the properties never change afterwards.
 */
using System.Collections.Generic;
using System.IO;
using Torverex.Contracts.Internal.Scripting;
using log4net;

namespace SympholightCore.Scripting.Management;

public class AdditionalScriptingAssembliesCollectionProviderUnix : IAdditionalScriptingAssembliesCollectionProvider
{
    private static ILog _log;

    private static ILog Log => _log ?? (_log = LogManager.GetLogger("Log", "Sympholight"));

    public AdditionalScriptingAssembliesCollectionProviderUnix()
    {
        ReferencedAssemblyNames = GetEmbeddedAssemblyFileNames().AsReadOnly();
            
        // The capacity is sized to the name count because at most one file name comes from each
        // line.
        var collectionOfDllNamesOnly = new List<string>(ReferencedAssemblyNames.Count);

        foreach (var line in ReferencedAssemblyNames)
        {
            var parts = line.Split(',');
            // Only lines with at least one comma contribute. For example, "Bar, Culture=neutral"
            // yields "Bar.dll".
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
        using (var file = new StringReader(Properties.Resources.ScriptingAssembliesMono))
        {
            string line;
            // The loop stops when ReadLine returns null. Blank lines inside the text are still
            // added as names.
            while ((line = file.ReadLine()) != null)
            {
                result.Add(line);
            }
        }

        Log.Info("Scripting assemblies list loaded.");

        return result;
    }
}
