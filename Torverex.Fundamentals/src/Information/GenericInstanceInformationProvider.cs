using System;
using System.IO;
using System.Reflection;
using Torverex.Fundamentals.DependencyInjection;

namespace Torverex.Fundamentals.Information;

/// <summary>
/// Generic host-based instance information, using most fields from the measured environments.
/// It is recommended that hard-coded implementations be used for individual systems that require more detailed information in any field.
/// This may be used, however, when no explicit system implementation exists.
/// </summary>
[SingletonService(true, typeof(IInstanceInformationProvider))]
internal sealed class GenericInstanceInformationProvider : IInstanceInformationProvider {
    public Guid    InstanceId   { get; }
    public string? InstanceType { get; }

    public string InstanceName => Environment.MachineName;

    public Version InstanceVersion { get; }
    public string UserDirectory    { get; }

    public GenericInstanceInformationProvider() {
        // New on each start, so the identity does not persist across restarts.
        InstanceId   = Guid.NewGuid();
        InstanceType = Assembly.GetEntryAssembly()?.GetName().Name ?? string.Empty;

        // Falls back from entry assembly to this assembly, then to 1.0.
        InstanceVersion = Assembly.GetEntryAssembly()?.GetName().Version ??
                          Assembly.GetExecutingAssembly().GetName().Version ??
                          new Version(1, 0);

        UserDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "torverex");
    }

    /// <summary>
    /// The name comes from the machine name and is never raised, so subscriptions are discarded.
    /// </summary>
    public event EventHandler InstanceNameChanged {
        add {}
        remove {}
    }
}
