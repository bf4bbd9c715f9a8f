/*
 * Compiles C# source strings into an assembly through RoslynCompiler. The compile step references
 * System.dll, the assemblies that define several content and API types, and the file names from
 * whatever IAdditionalScriptingAssembliesCollectionProvider is registered in IoC. It also
 * references a previously generated scripting assembly when one is given. The temp-file base path
 * is returned through an out parameter, so callers can map compiler temp file names back to source
 * indices with GetIndexFromTempFile. Any exception during setup or compilation is logged and
 * reported as a null result.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Reflection;
using Torverex.Base;
using Torverex.Contracts.Internal.Scripting;
using Torverex.Content.Model;
using Torverex.Contracts.Content;
using Torverex.Sympholight.Scripting.Api;
using Torverex.Scripting.Compatibility;
using log4net;

namespace SympholightCore.Scripting.Management;

internal static class ScriptCompiler
{
    private static readonly ILog Log = LogManager.GetLogger("Log", "Scripting");

    /// <summary>
    /// This path is computed on the first compile and points to a DLL in the executing assembly's
    /// directory.
    /// </summary>
    private static string _newtonsoftFileLocation;

    /// <summary>
    /// This overload fixes the output to a file on disk without debug information, then delegates
    /// to the overload below.
    /// </summary>
    public static CompilerResults Compile(Assembly generatedScriptingAssembly, string[] sources, string outputAssembly, out string tempFilesBasePath)
    {
        var parameters = new CompilerParameters
        {
            GenerateInMemory = false,
            IncludeDebugInformation = false,
            OutputAssembly = outputAssembly,
        };

        return Compile(generatedScriptingAssembly, sources, out tempFilesBasePath, parameters);
    }

    public static CompilerResults Compile(Assembly generatedScriptingAssembly, string[] sources, out string tempFilesBasePath, CompilerParameters parameters)
    {
        // The second argument is false, so the temp files are not kept, and they are placed in the
        // system temp directory.
        var tempFiles = new TempFileCollection(Path.GetTempPath(), false);

        try
        {
            if (string.IsNullOrEmpty(_newtonsoftFileLocation))
            {
                // The directory is found by cutting the assembly location at its last directory
                // separator.
                _newtonsoftFileLocation = Path.Combine(
                    Assembly.GetExecutingAssembly().Location
                        .Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf(Path.DirectorySeparatorChar))!, "Newtonsoft.Json.dll");
            }
            using (CodeDomProvider compiler = CodeDomProvider.CreateProvider("CSharp"))
            {
                parameters.ReferencedAssemblies.Add("System.dll");
                // That DLL is referenced only on non-Unix platforms.
                if (Environment.OSVersion.Platform != PlatformID.Unix)
                {
                    parameters.ReferencedAssemblies.Add(_newtonsoftFileLocation);
                }
                parameters.ReferencedAssemblies.Add(Assembly.GetAssembly(typeof(HdrIntensity)).Location);
                parameters.ReferencedAssemblies.Add(Assembly.GetAssembly(typeof(torverex)).Location);
                parameters.ReferencedAssemblies.Add(Assembly.GetAssembly(typeof(ISequence)).Location);
                parameters.ReferencedAssemblies.Add(Assembly.GetAssembly(typeof(RuntimeContent)).Location);
                // Which provider is resolved, and so which assembly list is used, depends on the
                // IoC registration.
                parameters.ReferencedAssemblies.AddRange(IoC.Get<IAdditionalScriptingAssembliesCollectionProvider>().ReferencedAssemblyFileNames.ToArray());
                parameters.TempFiles = tempFiles;
                tempFilesBasePath = tempFiles.BasePath;
                if (generatedScriptingAssembly != null)
                {
                    parameters.ReferencedAssemblies.Add(generatedScriptingAssembly.Location);
                }
                var results = RoslynCompiler.CompileAssemblyFromSource(parameters, sources);
                return results;
            }
        }
        catch (Exception ex)
        {
            Log.Error("An internal error occurred while trying to compile a script. Please recompile your scripts. "
                      + "If this does not succeed, please report the problem to zenrezo.", ex);
            // The out parameter must be assigned on every path, so the catch falls back to the
            // temp directory.
            tempFilesBasePath = Path.GetTempPath();
            return null;
        }
        finally
        {
            // This runs after both success and failure, removing the temp files because they were
            // created with keepFiles set to false.
            tempFiles.Delete();
        }
    }

    /// <summary>
    /// Maps a compiler temp file name back to a source index. For example, with base "C:\T\ab" and
    /// file "C:\T\ab.12.cs", the text after the base and one separator is "12.cs". Dropping the
    /// last three characters leaves "12", which gives 12.
    /// </summary>
    public static int GetIndexFromTempFile(string tempFilesBasePath, string currentTempFile)
    {
        // An empty base, or a file name no longer than the base plus its separator, returns -1.
        if (tempFilesBasePath.Length == 0 || currentTempFile.Length <= tempFilesBasePath.Length + 1)
        {
            return -1;
        }

        if (!currentTempFile.StartsWith(tempFilesBasePath, StringComparison.OrdinalIgnoreCase))
        {
            return -1;
        }

        var sourceFile = currentTempFile.Substring(tempFilesBasePath.Length + 1);
        try
        {
            // A remainder shorter than three characters makes Remove throw. A non-numeric
            // remainder makes the conversion throw. Both cases end in the catch and return -1.
            string sequenceId = sourceFile.Remove(sourceFile.Length - 3, 3);
            int result = Convert.ToInt32(sequenceId);
            return result;
        }
        catch (Exception)
        {
            // conversion error occurred, ignore and use fallback.
            return -1;
        }
    }
}
