using System;

namespace Torverex.Fundamentals.DependencyInjection;

/// <summary>
/// Registers the class as a singleton when <see cref="ServiceConfigurator.CollectAndAddAll"/> scans the assemblies. The one instance serves the
/// class itself and every service type given.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public sealed class SingletonServiceAttribute : Attribute {
    /// <summary>
    /// Registers the class for the given service types (none: for the class itself).
    /// </summary>
    public SingletonServiceAttribute(params Type[] serviceTypes) : this(false, serviceTypes) {
    }

    /// <summary>
    /// Registers the class for the given service types (none: for the class itself).
    /// </summary>
    /// <param name="isFallback">A fallback is registered for a service type only when no other class is registered for it.</param>
    /// <param name="serviceTypes">The service types.</param>
    public SingletonServiceAttribute(bool isFallback, params Type[] serviceTypes) {
        IsFallback   = isFallback;
        ServiceTypes = serviceTypes ?? Array.Empty<Type>();
    }

    public bool IsFallback { get; }

    public Type[] ServiceTypes { get; }
}

/// <summary>
/// Registers the class as an <see cref="Microsoft.Extensions.Hosting.IHostedService"/> when the assemblies are scanned.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public sealed class HostedServiceAttribute : Attribute {
}

/// <summary>
/// Binds the options class to the given configuration section when the assemblies are scanned.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public sealed class OptionBindingAttribute : Attribute {
    public OptionBindingAttribute(string sectionName) {
        SectionName = sectionName ?? throw new ArgumentNullException(nameof(sectionName));
    }

    public string SectionName { get; }
}

/// <summary>
/// Registers the class only if the configuration holds the given key (and, if given, the value).
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
public sealed class RequireOptionAttribute : Attribute {
    /// <param name="key">The configuration key or section, for example "Scheduler".</param>
    /// <param name="value">The value the key must have (case-insensitive), or null if the key only has to exist.</param>
    public RequireOptionAttribute(string key, string? value = null) {
        Key   = key ?? throw new ArgumentNullException(nameof(key));
        Value = value;
    }

    public string Key { get; }

    public string? Value { get; }
}

/// <summary>
/// Registers the class only on the given platform.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
public sealed class RequirePlatformAttribute : Attribute {
    public RequirePlatformAttribute(PlatformID platform) {
        Platform = platform;
    }

    public PlatformID Platform { get; }
}
