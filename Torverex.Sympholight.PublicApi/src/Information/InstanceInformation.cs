using System;
using Torverex.Fundamentals.Information;

namespace Torverex.Sympholight.PublicApi.Information;

/// <summary>
/// Information about this runtime instance.
/// </summary>
public class InstanceInformation
{
    /// <summary>
    /// The provider is read lazily through the properties, never copied at construction.
    /// </summary>
    private readonly IInstanceInformationProvider _instanceInformationProvider;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="instanceInformationProvider"><see cref="IInstanceInformationProvider"/> that provides runtime information.</param>
    /// <exception cref="ArgumentNullException"><paramref name="instanceInformationProvider"/> cannot be <c>null</c>.</exception>
    public InstanceInformation(IInstanceInformationProvider instanceInformationProvider)
    {
        // A null provider is rejected here so that serialising the properties cannot fail with a
        // null reference.
        _instanceInformationProvider = instanceInformationProvider ?? throw new ArgumentNullException(nameof(instanceInformationProvider));
    }

    /// <summary>
    /// Gets the instance identifier.
    /// </summary>
    public string InstanceId => _instanceInformationProvider.InstanceId.ToString();

    /// <summary>
    /// Gets the instance type.
    /// </summary>
    public string InstanceType => _instanceInformationProvider.InstanceType;

    /// <summary>
    /// Gets the instance name.
    /// </summary>
    public string InstanceName => _instanceInformationProvider.InstanceName;

    /// <summary>
    /// Gets the instance version.
    /// </summary>
    public string InstanceVersion => _instanceInformationProvider.InstanceVersion.ToString(3);
}
