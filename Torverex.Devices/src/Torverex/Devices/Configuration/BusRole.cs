/*
 * Represents one role on a bus and holds the set of bus interfaces connected in it. Connect and
 * Disconnect update that set, write the link back through the interface's NewBusRole, and raise
 * the model's connected or disconnected notification.
 */
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using System;
using System.Collections.Generic;

namespace Torverex.Devices.Configuration;

/// <summary>
/// Вспомогательный класс, представляющий роль шины.
/// </summary>
internal sealed class BusRole : IBusRole
{
    private readonly IBus bus;
    private readonly IBusRoleDescriptor description;

    /// <summary>
    /// A set, so the same interface is stored at most once.
    /// </summary>
    private readonly HashSet<IBusInterface> devices;

    public BusRole(IBus bus0, IBusRoleDescriptor descriptor0)
    {
        bus = bus0;
        description = descriptor0;
        devices = new HashSet<IBusInterface>();
    }

    #region IBusRole Members
    public IEnumerable<IBusInterface> Devices => devices;

    public IBus Bus => bus;

    public IBusRoleDescriptor Description => description;

    public bool IsConnected()
    {
        return devices.Count > 0;
    }

    public void Connect(IBusInterface deviceInterface)
    {
        // The interface's descriptor type must equal the role's interface type, otherwise
        // ArgumentException is thrown. An interface already linked to this role is left as is, and
        // no event fires.
        if (deviceInterface.Descriptor.Type == Description.InterfaceType)
        {
            if (deviceInterface.BusConnection != this)
            {
                devices.Add(deviceInterface);

                deviceInterface.NewBusRole = this;

                Bus.Model.FireConnected(this, deviceInterface);
            }
        }
        else
        {
            throw new ArgumentException("Тип интерефейса устройства не соотвествует типу интерфейса роли шины.");
        }
    }

    public void Disconnect(IBusInterface deviceInterface)
    {
        // Acts only on an interface currently linked to this role; otherwise nothing is removed
        // and no event fires.
        if (deviceInterface.BusConnection == this)
        {
            devices.Remove(deviceInterface);
            deviceInterface.NewBusRole = null;

            ((SystemModel)Bus.Model).FireDisconnected(this, deviceInterface);
        }
    }

    #endregion
}
