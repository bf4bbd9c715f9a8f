using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;

namespace SympholightCore.Scripting.Management;

/// <summary>
/// Compiles C# sources with Roslyn in the form of CodeDom's CompileAssemblyFromSource, whose
/// compiler does not run on .NET (Core). Honours the CompilerParameters the callers set:
/// ReferencedAssemblies (names such as "System.dll" and paths), OutputAssembly, GenerateInMemory,
/// IncludeDebugInformation, TempFiles and the "/doc:" compiler option. Each source gets the file
/// name "&lt;TempFiles.BasePath&gt;.&lt;index&gt;.cs", as CodeDom named its temporary source files, so errors can
/// be mapped back to the source index.
/// </summary>
internal static class RoslynCompiler
{
    public static CompilerResults CompileAssemblyFromSource(CompilerParameters parameters, params string[] sources)
    {
        TempFileCollection tempFiles = parameters.TempFiles ?? new TempFileCollection(Path.GetTempPath(), false);
        var results = new CompilerResults(tempFiles);

        var syntaxTrees = sources.Select((source, index) =>
                                             CSharpSyntaxTree.ParseText(source, new CSharpParseOptions(LanguageVersion.Latest), tempFiles.BasePath + "." + index + ".cs"))
                                 .ToList();

        string outputAssembly = parameters.OutputAssembly;
        if (string.IsNullOrEmpty(outputAssembly))
        {
            outputAssembly = tempFiles.BasePath + ".dll";
        }

        var compilation = CSharpCompilation.Create(
            Path.GetFileNameWithoutExtension(outputAssembly),
            syntaxTrees,
            GetReferences(parameters.ReferencedAssemblies.Cast<string>()),
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary,
                                         optimizationLevel: parameters.IncludeDebugInformation ? OptimizationLevel.Debug : OptimizationLevel.Release,
                                         allowUnsafe: true));

        string docFileName = null;
        Match docOption = Regex.Match(parameters.CompilerOptions ?? string.Empty, "/doc:\"?([^\"]+)\"?");
        if (docOption.Success)
        {
            docFileName = docOption.Groups[1].Value;
        }

        EmitResult emitResult;
        using (var peStream = new MemoryStream())
        using (var docStream = docFileName != null ? new MemoryStream() : null)
        {
            emitResult = compilation.Emit(peStream, xmlDocumentationStream: docStream);
            if (emitResult.Success)
            {
                if (parameters.GenerateInMemory)
                {
                    results.CompiledAssembly = Assembly.Load(peStream.ToArray());
                }
                else
                {
                    File.WriteAllBytes(outputAssembly, peStream.ToArray());
                    results.PathToAssembly = outputAssembly;
                    results.CompiledAssembly = Assembly.LoadFrom(outputAssembly);
                }
                if (docStream != null)
                {
                    File.WriteAllBytes(docFileName, docStream.ToArray());
                }
            }
        }

        foreach (Diagnostic diagnostic in emitResult.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error || d.Severity == DiagnosticSeverity.Warning))
        {
            FileLinePositionSpan position = diagnostic.Location.GetLineSpan();
            results.Errors.Add(new CompilerError(position.Path,
                                                 position.StartLinePosition.Line + 1,
                                                 position.StartLinePosition.Character + 1,
                                                 diagnostic.Id,
                                                 diagnostic.GetMessage())
                               {
                                   IsWarning = diagnostic.Severity == DiagnosticSeverity.Warning
                               });
        }
        results.NativeCompilerReturnValue = emitResult.Success ? 0 : 1;
        return results;
    }

    /// <summary>
    /// The assemblies of the running framework, then the given ones; a name without a path
    /// ("System.dll") is taken from the framework, a given path replaces a framework assembly of
    /// the same file name.
    /// </summary>
    private static IEnumerable<MetadataReference> GetReferences(IEnumerable<string> referencedAssemblies)
    {
        var files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        string trustedAssemblies = AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES") as string ?? string.Empty;
        foreach (string file in trustedAssemblies.Split(Path.PathSeparator).Where(f => f.Length > 0))
        {
            files[Path.GetFileName(file)] = file;
        }
        foreach (string reference in referencedAssemblies)
        {
            if (Path.IsPathRooted(reference) && File.Exists(reference))
            {
                files[Path.GetFileName(reference)] = reference;
            }
        }
        return files.Values.Select(file => (MetadataReference)MetadataReference.CreateFromFile(file));
    }
}
