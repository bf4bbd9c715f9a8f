using System;
using System.IO;
using System.Reflection;
using System.Resources;

namespace Torverex.RenderEngine {
  /// <summary>
  ///   Provides support for loading the main assembly manifest resource as an
  ///     assembly, and assembly resolve and resource resolve behaviors based on
  ///     that assembly.
  /// </summary>
  internal class EmbeddedAssemblyResolver {
    private static readonly Assembly mainAssembly;

    static EmbeddedAssemblyResolver() {
      AppDomain.CurrentDomain.ResourceResolve += EmbeddedAssemblyResolver.OnResourceResolve;
      AppDomain.CurrentDomain.AssemblyResolve += EmbeddedAssemblyResolver.OnAssemblyResolve;
      Assembly executingAssembly = Assembly.GetExecutingAssembly();
      string managedAssemblyResourceName = GetManagedAssemblyResourceName(executingAssembly);
      mainAssembly = Assembly.Load(managedAssemblyResourceName);
    }

    internal static void Initialize() {
    }

    private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args) {
      Assembly executingAssembly = Assembly.GetExecutingAssembly();
      string managedAssemblyResourceName = GetManagedAssemblyResourceName(executingAssembly);
      string anotherManagedAssemblyResourceName = GetManagedAssemblyResourceName(executingAssembly);
      if (args.Name.StartsWith(managedAssemblyResourceName)) {
        using (Stream stream = executingAssembly.GetManifestResourceStream(anotherManagedAssemblyResourceName)) {
          byte[] array = ResourceDecoder.Decode(0x61, stream);
          return Assembly.Load(array);
        }
      }
      return null;
    }

    /// <summary>
    ///   Returns the name for the main assembly manifest resource: the simple
    ///     name of the given assembly followed by '&'.
    /// </summary>
    private static string GetManagedAssemblyResourceName(Assembly ownerAssembly) {
      String fullAssemblyName = ownerAssembly.FullName;
      int charPosition = fullAssemblyName.IndexOf(',');
      if (charPosition >= 0) {
        fullAssemblyName = fullAssemblyName.Substring(0, charPosition);
      }
      return fullAssemblyName + '&';
    }

    /// <summary>
    ///   Called by the CLR once it fails to resolve a resource; returns the main
    ///     assembly if it holds a manifest resource of the requested name.
    /// </summary>
    private static Assembly OnResourceResolve(object sender, ResolveEventArgs args) {
      if (!object.ReferenceEquals(mainAssembly, null)) {
        foreach (String resourceName in mainAssembly.GetManifestResourceNames()) {
          if (resourceName == args.Name) {
            return mainAssembly;
          }
        }
        return null;
      }
      else {
        return mainAssembly;
      }
    }
  }
}
