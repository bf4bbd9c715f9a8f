/*
 * Loads an assembly that is stored as a manifest resource inside the executing assembly, and
 * answers resource lookups from it. The static constructor registers both app-domain handlers and
 * then loads that assembly by name. The load goes through OnAssemblyResolve, and the loaded
 * assembly is kept for OnResourceResolve. Initialize has an empty body, so calling it only makes
 * the runtime run the static constructor.
 */
namespace A {
    using System;
    using System.Linq;
    using System.Reflection;
    
    internal class AssemblyResolver {
        
        private static readonly Assembly resourceAssembly;

        static AssemblyResolver() {
            AppDomain.CurrentDomain.ResourceResolve += new ResolveEventHandler(OnResourceResolve);
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnAssemblyResolve);
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            string assemblyName = GetResourceName(currentAssembly);
            // The handlers above must already be registered. This name is matched and supplied by
            // OnAssemblyResolve.
            resourceAssembly = Assembly.Load(assemblyName);
        }
        
        internal static void Initialize() {
        }

        private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args) {
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            string assemblyName = GetResourceName(currentAssembly);
            // StartsWith is used because args.Name is a full display name, which can carry version
            // and culture text after the simple name.
            if (args.Name.StartsWith(assemblyName)) {
                global::System.IO.Stream resourceStream = currentAssembly.GetManifestResourceStream(assemblyName);
                // The resource stream named like the assembly is passed through AME.H, and the
                // bytes it returns are loaded from memory.
                byte[] assemblyData = AME.H(97L, resourceStream);
                return Assembly.Load(assemblyData);
            }
            // Returning null lets any other handler, or the runtime's normal failure, deal with
            // names this resolver doesn't own.
            return null;
        }
        
        /// <summary>
        /// Keeps the simple name up to the first comma and appends '&amp;'. For example, "MyLib,
        /// Version=…, Culture=neutral" becomes "MyLib&amp;".
        /// </summary>
        private static string GetResourceName(Assembly assembly) {
            string assemblyName = assembly.FullName;
            int indexOfWhiteSpace = assemblyName.IndexOf(',');
            if (indexOfWhiteSpace >= 0) {
                assemblyName = assemblyName.Substring(0, indexOfWhiteSpace);
            }
            return (assemblyName + '&');
        }

        private static Assembly OnResourceResolve(object sender, ResolveEventArgs args) {
            if (resourceAssembly != null) {
                // Claims a resource only when the loaded assembly has a manifest resource with
                // exactly the requested name. Otherwise null lets the lookup fail normally.
                return resourceAssembly.GetManifestResourceNames().Contains(args.Name) ? resourceAssembly : null;
            }
            return resourceAssembly;
        }
    }
}
