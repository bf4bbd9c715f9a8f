/*
 * A function of a device, tied to the bus interface that created it. It takes the model from that
 * interface's device and its type from the descriptor. The base element gets an empty id and no
 * attributes.
 */
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using System;

namespace Torverex.Devices.Configuration;

/// <summary>
/// Функция устройства.
/// </summary>
public sealed class DeviceFunction : AttributedElement, IDeviceFunction
{
    private readonly IDeviceFunctionDescriptor descriptor;
    private readonly IBusInterface busInterface;

    /// <summary>
    /// The bus interface must already have its device set, since the model is read through it.
    /// </summary>
    public DeviceFunction(IBusInterface busInterfaceSpec, IDeviceFunctionDescriptor funcDescriptor) : base(busInterfaceSpec.Device.Model, funcDescriptor.Type, Guid.Empty, null)
    {
        busInterface = busInterfaceSpec;
        descriptor = funcDescriptor;
    }

    #region IDeviceFunction Members

    public IDeviceFunctionDescriptor Descriptor => descriptor;

    public IBusInterface BusInterface => busInterface;

    #endregion
}
