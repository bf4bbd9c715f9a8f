using System.Collections.Generic;
using JetBrains.Annotations;
using Torverex.DistributedData;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Model.Devices;
using Torverex.Model.Devices.Rdm;

namespace Torverex.Sympholight.Rdm;

/// <summary>
/// 	Represents an instance of <see cref="DistributedRepository"/> that provides access to distributed
/// 	<see cref="RdmDeviceSympholight"/> objects.
/// </summary>
[PublicAPI]
public sealed class RdmDeviceRepositorySympholight : RdmDeviceRepository<RdmDeviceSympholight>
{
    /// <summary>
    /// 	Initializes a new <see cref="RdmDeviceRepositorySympholight"/>.
    /// </summary>
    /// <param name="instanceRepositoryPool">
    /// 	Instance of <see cref="InstanceRepositoryPool"/> to which this repository should belong.
    /// </param>
    /// <param name="configuredDeviceRepository">A <see cref="ConfiguredDeviceRepository"/> that provides access to device configuration.</param>
    /// <param name="functionRepositories">An <see cref="IEnumerable{FunctionRepository}"/> that provides access to all registered function repositories.</param>
    public RdmDeviceRepositorySympholight(
        InstanceRepositoryPool instanceRepositoryPool,
        ConfiguredDeviceRepository configuredDeviceRepository,
        IEnumerable<FunctionRepository> functionRepositories)
        : base(instanceRepositoryPool, configuredDeviceRepository, functionRepositories, enableObserver: true) { }

    /// <summary>
    /// 	Clears this <see cref="RdmDeviceRepositorySympholight"/> of all items.
    /// </summary>
    public void Clear()
    {
        // The base Clear is protected, so this public wrapper exposes it to the observer.
        base.Clear();
    }

    /// <summary>
    /// 	Creates a new instance of the <see cref="DistributedObject"/> derived type associated with the
    /// 	specified <paramref name="type"/>.
    /// </summary>
    /// <param name="type">The type for which an instance should be created.</param>
    /// <param name="identifier">
    /// 	The identifier of the new object.
    /// 	Must be unique in the <see cref="DistributedRepository"/> the device being constructed will belong to.
    /// </param>
    /// <returns>The constructed <see cref="DistributedObject"/>.</returns>
    protected override RdmDeviceSympholight Construct(
        string type,
        string identifier)
    {
        // Every object created through this repository is an RdmDeviceSympholight, so the cast in
        // GetDevice only yields null when the identifier is unknown.
        return new RdmDeviceSympholight(this, type, identifier);
    }

    internal void AddRdmDevice(
        RdmIdentifier identifier,
        RdmDeviceDescriptor deviceDescriptor)
    {
        // The string form of RdmIdentifier is the object key; AddRdmDevice, RemoveDevice,
        // GetDevice and IsKnownDevice must all use the same conversion.
        var fixture = CreateObject("RdmDevice", identifier.ToString());
        fixture.Initialize(deviceDescriptor);
        // Initialize only stages values; nothing is published to other participants until Commit.
        fixture.Commit();
    }

    internal void RemoveDevice(RdmIdentifier identifier)
    {
        DeleteObject(identifier.ToString());
    }

    internal RdmDeviceSympholight GetDevice(RdmIdentifier identifier)
    {
        return GetObject(identifier.ToString()) as RdmDeviceSympholight;
    }

    internal bool IsKnownDevice(RdmIdentifier identifier)
    {
        return GetObject(identifier.ToString()) != null;
    }
}
