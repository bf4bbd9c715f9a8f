using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autofac;
using Autofac.Core;
using SympholightCore.AppConfiguration;
using Torverex.Base;
using Xunit;

namespace Torverex.Tests.Core
{
    /// <summary>
    /// The core's start resolves CoreLifetimeManager from the container the parts' Autofac modules
    /// fill (the way IoC.BootstrapApplication loads them): every service its constructor takes
    /// must be registered by a module of the core's assemblies.
    /// </summary>
    public class CoreRegistrationTests
    {
        /// <summary>
        /// Registered by the frontend's module (036 SympholightConsoleModule).
        /// </summary>
        private static readonly string[] FrontendServices = { "ISynchronizationTarget", "IPlatformInformation" };

        private static IEnumerable<Assembly> CoreAssemblies()
        {
            var found = new Dictionary<string, Assembly>(StringComparer.Ordinal);
            var pending = new Stack<Assembly>();
            pending.Push(typeof(CoreLifetimeManager).Assembly);
            while (pending.Count > 0)
            {
                var assembly = pending.Pop();
                if (found.ContainsKey(assembly.GetName().Name))
                {
                    continue;
                }
                found.Add(assembly.GetName().Name, assembly);
                foreach (var reference in assembly.GetReferencedAssemblies())
                {
                    if (reference.Name.StartsWith("Torverex", StringComparison.Ordinal) || reference.Name.StartsWith("Sympholight", StringComparison.Ordinal) || reference.Name == "License")
                    {
                        pending.Push(Assembly.Load(reference));
                    }
                }
            }
            return found.Values;
        }

        private static IEnumerable<Type> ModuleTypes(Assembly assembly)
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
            return types.Where(t => typeof(IModule).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition &&
                                    t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null &&
                                    !t.IsDefined(typeof(AutofacInternalConfigurationModuleAttribute), false));
        }

        [Fact]
        public void Every_Service_The_Core_Takes_Is_Registered_By_The_Modules()
        {
            var builder = new ContainerBuilder();
            foreach (var moduleType in CoreAssemblies().SelectMany(ModuleTypes).OrderBy(t => t.FullName, StringComparer.Ordinal))
            {
                builder.RegisterModule((IModule)Activator.CreateInstance(moduleType, true));
            }

            using (var container = builder.Build())
            {
                var missing = new List<string>();
                foreach (var type in new[] { typeof(CoreLifetimeManager), typeof(ModelLifetimeManager) })
                {
                    foreach (var parameter in type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SelectMany(c => c.GetParameters()))
                    {
                        var service = parameter.ParameterType;
                        if (service.IsPrimitive || service == typeof(string) || service == typeof(string[]) || parameter.HasDefaultValue)
                        {
                            continue;
                        }
                        if (!container.IsRegistered(service) && !FrontendServices.Contains(service.Name))
                        {
                            missing.Add(type.Name + " <- " + service.FullName);
                        }
                    }
                }

                Assert.True(missing.Count == 0, string.Join("; ", missing));
            }
        }
    }
}
