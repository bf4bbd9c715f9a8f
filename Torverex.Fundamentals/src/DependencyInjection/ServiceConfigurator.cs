using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Torverex.Fundamentals.DependencyInjection;

/// <summary>
/// Collects the attributed classes of all Torverex assemblies and adds them to the service collection:
/// <see cref="SingletonServiceAttribute"/>, <see cref="HostedServiceAttribute"/> and <see cref="OptionBindingAttribute"/>, each subject to
/// <see cref="RequireOptionAttribute"/> and <see cref="RequirePlatformAttribute"/>.
/// </summary>
public static class ServiceConfigurator {
    private static readonly string FundamentalsAssemblyName = typeof(ServiceConfigurator).Assembly.GetName().Name!;

    private static readonly MethodInfo ConfigureMethod = typeof(OptionsConfigurationServiceCollectionExtensions)
        .GetMethods(BindingFlags.Public | BindingFlags.Static)
        .Single(m => m.Name == nameof(OptionsConfigurationServiceCollectionExtensions.Configure) && m.IsGenericMethodDefinition && m.GetParameters().Length == 2);

    /// <summary>
    /// Gets the assemblies built on this one: the entry assembly (the service program) and, transitively, the assemblies it references that refer
    /// to Torverex.Fundamentals (this one included). A process whose entry assembly refers to none (a test host, a tool) takes the loaded
    /// assemblies as starting points instead.
    /// </summary>
    public static IReadOnlyList<Assembly> TorverexAssemblies {
        get {
            var entryAssembly = Assembly.GetEntryAssembly();
            var found         = entryAssembly != null ? CollectFrom(new[] { entryAssembly }) : new Dictionary<string, Assembly>();

            if (found.Count == 0)
                found = CollectFrom(AppDomain.CurrentDomain.GetAssemblies());

            return found.Values.OrderBy(a => a.GetName().Name, StringComparer.Ordinal).ToArray();
        }
    }

    /// <summary>
    /// Adds the attributed classes of all Torverex assemblies; fits <c>IHostBuilder.ConfigureServices</c>.
    /// </summary>
    public static void CollectAndAddAll(HostBuilderContext context, IServiceCollection services) {
        CollectAndAddAll(context.Configuration, services, TorverexAssemblies);
    }

    /// <summary>
    /// Adds the attributed classes of the given assemblies.
    /// </summary>
    public static void CollectAndAddAll(IConfiguration configuration, IServiceCollection services, IEnumerable<Assembly> assemblies) {
        var types = assemblies.SelectMany(GetLoadableTypes)
                              .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters)
                              .ToArray();

        var fallbacks = new List<(Type Type, SingletonServiceAttribute Attribute)>();

        foreach (var type in types) {
            if (!IsApplicable(type, configuration))
                continue;

            if (type.GetCustomAttribute<OptionBindingAttribute>() is { } optionBinding)
                ConfigureMethod.MakeGenericMethod(type).Invoke(null, new object[] { services, configuration.GetSection(optionBinding.SectionName) });

            var singleton = type.GetCustomAttribute<SingletonServiceAttribute>();

            if (singleton != null) {
                if (singleton.IsFallback)
                    fallbacks.Add((type, singleton));
                else
                    AddSingleton(services, type, singleton.ServiceTypes);
            }

            if (type.GetCustomAttribute<HostedServiceAttribute>() != null) {
                if (singleton == null)
                    services.AddSingleton(type);

                services.AddSingleton(typeof(IHostedService), sp => sp.GetRequiredService(type));
            }
        }

        // a fallback serves only the service types that no other class serves
        foreach (var (type, attribute) in fallbacks) {
            var freeServiceTypes = attribute.ServiceTypes.Where(serviceType => services.All(d => d.ServiceType != serviceType)).ToArray();

            if (attribute.ServiceTypes.Length == 0 || freeServiceTypes.Length > 0)
                AddSingleton(services, type, freeServiceTypes);
        }
    }

    private static void AddSingleton(IServiceCollection services, Type type, Type[] serviceTypes) {
        if (services.All(d => d.ServiceType != type))
            services.AddSingleton(type);

        foreach (var serviceType in serviceTypes) {
            if (serviceType != type)
                services.AddSingleton(serviceType, sp => sp.GetRequiredService(type));
        }
    }

    private static bool IsApplicable(Type type, IConfiguration configuration) {
        foreach (var requirePlatform in type.GetCustomAttributes<RequirePlatformAttribute>()) {
            if (Environment.OSVersion.Platform != requirePlatform.Platform)
                return false;
        }

        foreach (var requireOption in type.GetCustomAttributes<RequireOptionAttribute>()) {
            if (requireOption.Value == null) {
                if (!configuration.GetSection(requireOption.Key).Exists())
                    return false;
            }
            else if (!string.Equals(configuration[requireOption.Key], requireOption.Value, StringComparison.OrdinalIgnoreCase)) {
                return false;
            }
        }

        return true;
    }

    private static IEnumerable<Type> GetLoadableTypes(Assembly assembly) {
        try {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException ex) {
            return ex.Types.Where(t => t != null)!;
        }
    }

    private static Dictionary<string, Assembly> CollectFrom(IEnumerable<Assembly> startAssemblies) {
        var found   = new Dictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);
        var visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var pending = new Stack<(Assembly Assembly, bool IsStart)>(startAssemblies.Select(a => (a, true)));

        while (pending.Count > 0) {
            var (assembly, isStart) = pending.Pop();
            var name                = assembly.GetName().Name!;

            if (assembly.IsDynamic || !visited.Add(name))
                continue;

            var references = assembly.GetReferencedAssemblies();

            if (name == FundamentalsAssemblyName || references.Any(r => r.Name == FundamentalsAssemblyName))
                found[name] = assembly;
            else if (!isStart)
                continue;

            foreach (var reference in references) {
                if (visited.Contains(reference.Name!) || IsFrameworkAssembly(reference.Name!))
                    continue;

                try {
                    pending.Push((Assembly.Load(reference), false));
                }
                catch (Exception) {
                    // an assembly that is not deployed offers no services
                }
            }
        }

        return found;
    }

    private static bool IsFrameworkAssembly(string name) {
        return name.StartsWith("System", StringComparison.Ordinal) || name.StartsWith("Microsoft", StringComparison.Ordinal) || name == "netstandard" || name == "mscorlib";
    }
}
