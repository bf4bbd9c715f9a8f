using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Autofac;
using Autofac.Core;

namespace Torverex.Base
{
    /// <summary>
    /// Static service locator over one Autofac container. The container is built from the Autofac
    /// modules of the application's own assemblies (Torverex*, Sympholight* and License), found
    /// among the loaded assemblies and the assemblies in the application directory.
    /// </summary>
    public static class IoC
    {
        #region Fields

        private static readonly object _syncRoot = new object();
        private static readonly string[] _assemblyNamePrefixes = { "Torverex", "Sympholight" };
        private static readonly string[] _assemblyNames = { "License" };
        private static IContainer _container;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the main lifetime scope, the container itself. The container is built on first use
        /// when <see cref="BootstrapApplication"/> has not been called yet.
        /// </summary>
        public static ILifetimeScope MainLifetimeScope
        {
            get
            {
                lock (_syncRoot)
                {
                    return _container ?? BootstrapApplication();
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds the container from the modules of the application's assemblies. A container built
        /// earlier is disposed first.
        /// </summary>
        /// <returns>The main lifetime scope.</returns>
        public static ILifetimeScope BootstrapApplication()
        {
            lock (_syncRoot)
            {
                _container?.Dispose();
                _container = null;

                ContainerBuilder builder = new ContainerBuilder();
                foreach (Assembly assembly in GetApplicationAssemblies())
                {
                    foreach (Type moduleType in GetModuleTypes(assembly))
                    {
                        builder.RegisterModule((IModule)Activator.CreateInstance(moduleType, true));
                    }
                }

                _container = builder.Build();
                return _container;
            }
        }

        /// <summary>
        /// Resolves a service from the main lifetime scope.
        /// </summary>
        /// <typeparam name="T">The service type.</typeparam>
        /// <returns>The service instance.</returns>
        public static T Get<T>()
        {
            return MainLifetimeScope.Resolve<T>();
        }

        /// <summary>
        /// Resolves a keyed service from the main lifetime scope.
        /// </summary>
        /// <typeparam name="TKey">The type of the key.</typeparam>
        /// <typeparam name="T">The service type.</typeparam>
        /// <param name="key">The key the service was registered with.</param>
        /// <returns>The service instance.</returns>
        public static T Get<TKey, T>(TKey key)
        {
            return MainLifetimeScope.ResolveKeyed<T>(key);
        }

        /// <summary>
        /// Begins a lifetime scope nested in the main lifetime scope; the caller disposes it.
        /// </summary>
        /// <param name="tag">The tag of the nested scope.</param>
        /// <returns>The nested lifetime scope.</returns>
        public static ILifetimeScope GetNestedLifetimeScope(object tag)
        {
            return MainLifetimeScope.BeginLifetimeScope(tag);
        }

        /// <summary>
        /// Tells whether a type is one of the application's own types, that is, it is defined in one
        /// of the application's assemblies. Null is not.
        /// </summary>
        /// <param name="type">The type to check.</param>
        /// <returns>True if the type is defined in an application assembly.</returns>
        public static bool IsTorverexType(Type type)
        {
            return type != null && IsApplicationAssemblyName(type.Assembly.GetName().Name);
        }

        /// <summary>
        /// Disposes the container and all instances it owns.
        /// </summary>
        public static void Dispose()
        {
            lock (_syncRoot)
            {
                _container?.Dispose();
                _container = null;
            }
        }

        private static bool IsApplicationAssemblyName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            return _assemblyNamePrefixes.Any(prefix => name.StartsWith(prefix, StringComparison.Ordinal)) ||
                   _assemblyNames.Contains(name, StringComparer.Ordinal);
        }

        private static IEnumerable<Assembly> GetApplicationAssemblies()
        {
            Dictionary<string, Assembly> assemblies = new Dictionary<string, Assembly>(StringComparer.Ordinal);
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                string name = assembly.GetName().Name;
                if (!assembly.IsDynamic && IsApplicationAssemblyName(name) && !assemblies.ContainsKey(name))
                {
                    assemblies.Add(name, assembly);
                }
            }

            string directory = AppContext.BaseDirectory;
            if (Directory.Exists(directory))
            {
                foreach (string file in Directory.GetFiles(directory, "*.dll"))
                {
                    string name = Path.GetFileNameWithoutExtension(file);
                    if (!IsApplicationAssemblyName(name) || assemblies.ContainsKey(name))
                    {
                        continue;
                    }

                    try
                    {
                        Assembly assembly = AssemblyLoadContext.Default.LoadFromAssemblyName(AssemblyName.GetAssemblyName(file));
                        assemblies[assembly.GetName().Name] = assembly;
                    }
                    catch (BadImageFormatException)
                    {
                        // Not a managed assembly.
                    }
                    catch (FileLoadException)
                    {
                    }
                    catch (FileNotFoundException)
                    {
                    }
                }
            }

            return assemblies.OrderBy(pair => pair.Key, StringComparer.Ordinal).Select(pair => pair.Value).ToList();
        }

        private static IEnumerable<Type> GetModuleTypes(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }

            // Modules marked as internal configuration are left to whoever registers them.
            return types.Where(t => typeof(IModule).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract &&
                                    !t.IsGenericTypeDefinition &&
                                    t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null &&
                                    !t.IsDefined(typeof(AutofacInternalConfigurationModuleAttribute), false))
                        .OrderBy(t => t.FullName, StringComparer.Ordinal);
        }

        #endregion
    }
}
