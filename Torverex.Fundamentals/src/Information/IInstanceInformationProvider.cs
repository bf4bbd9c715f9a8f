using System;

namespace Torverex.Fundamentals.Information;

/// <summary>
/// Information about the running instance (one service process).
/// </summary>
public interface IInstanceInformationProvider {
    /// <summary>
    /// Gets the id of the instance.
    /// </summary>
    Guid InstanceId { get; }

    /// <summary>
    /// Gets the type of the instance, for example the service name.
    /// </summary>
    string InstanceType { get; }

    /// <summary>
    /// Gets the name of the instance.
    /// </summary>
    string InstanceName { get; }

    /// <summary>
    /// Gets the version of the instance.
    /// </summary>
    Version InstanceVersion { get; }

    /// <summary>
    /// Gets the path of the user data directory.
    /// </summary>
    string UserDirectory { get; }

    /// <summary>
    /// Occurs when the instance name was changed.
    /// </summary>
    event EventHandler InstanceNameChanged;
}
