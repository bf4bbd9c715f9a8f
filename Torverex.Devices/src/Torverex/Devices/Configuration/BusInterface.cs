/*
 * Models one bus interface of a device. It owns the device functions created on it and tracks
 * which bus role, if any, it is connected to. Connection changes go through the BusConnection
 * setter. The setter records the role being switched in ConnectingBusRole, asks the old role to
 * Disconnect and the new one to Connect, then clears the record. The roles write the link back
 * through NewBusRole, which accepts a value only when it matches the recorded role, so the link
 * changes only during that handshake.
 */
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Enums;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Torverex.Devices.Configuration;

/// <summary>
/// Вспомогательный класс, представляющий шину некоторого устройства
/// </summary>
internal sealed class BusInterface : AttributedElement, IBusInterface, IBusConnectionGuard
{
    private readonly ISystemDevice device;

    /// <summary>
    /// Role currently being attached or detached; it is set only while the BusConnection setter
    /// runs, and NewBusRole checks against it.
    /// </summary>
    private IBusRole connectingBusRole;
    private IBusRole busConnection;

    private readonly IBusInterfaceDescriptor descriptor;

    private readonly List<IDeviceFunction> functions;
    private readonly ReadOnlyCollection<IDeviceFunction> readOnlyFunctions;

    /// <summary>
    /// The base element gets the device's model and the descriptor's type and attributes, with an
    /// empty id.
    /// </summary>
    internal BusInterface(ISystemDevice device0, IBusInterfaceDescriptor descriptor0) : base(device0.Model, descriptor0.Type, Guid.Empty, descriptor0.Attributes)
    {
        device = device0;
        descriptor = descriptor0;

        functions = new List<IDeviceFunction>();
        // Read-only view over the functions list, so functions added later through CreateFunction
        // appear in it.
        readOnlyFunctions = functions.AsReadOnly();
    }

    #region IBusInterface Members

    public ISystemDevice Device => device;

    public IBusInterfaceDescriptor Descriptor => descriptor;

    public ReadOnlyCollection<IDeviceFunction> Functions => readOnlyFunctions;

    public IBusRole BusConnection
    {
        get => busConnection;
        set
        {
            // Assigning the role already held does nothing. Example: moving from role R1 to R2
            // first detaches from R1, leaving the link null, then attaches to R2; if R2.Connect
            // throws, the interface is left detached.
            if (busConnection != value)
            {
                ((IBusConnectionGuard)this).ConnectingBusRole = busConnection;

                // отсоединяемся от старой роли шины (если установлено подсоединение)
                busConnection?.Disconnect(this);

                ((IBusConnectionGuard)this).ConnectingBusRole = value;

                // подсоединяемся к новой роли шины (если установлено подсоединение)
                value?.Connect(this);

                ((IBusConnectionGuard)this).ConnectingBusRole = null;
            }
        }
    }

    #endregion


    #region IBusConnectionGuard Members

    IBusRole IBusConnectionGuard.ConnectingBusRole
    {
        get => connectingBusRole;
        set => connectingBusRole = value;
    }

    IBusRole IBusConnectionGuard.NewBusRole
    {
        set
        {
            // A non-null value must be the role named in ConnectingBusRole. Clearing is allowed
            // only when the current link is that recorded role, so only the role being left can
            // detach the interface.
            if (value != null)
            {
                if (value != ((IBusConnectionGuard)this).ConnectingBusRole)
                {
                    throw new UnauthorizedAccessException("Некорректный вызов метода.");
                }

                busConnection = value;
            }
            else
            {
                if (busConnection != ((IBusConnectionGuard)this).ConnectingBusRole)
                {
                    throw new UnauthorizedAccessException("Некорректный вызов метода.");
                }

                busConnection = null;
            }
        }
    }

    #endregion


    /// <summary>
    /// Each call creates and stores a new function, even for a descriptor already used; names are
    /// not checked for duplicates.
    /// </summary>
    public IDeviceFunction CreateFunction(IDeviceFunctionDescriptor funcDescriptor)
    {
        IDeviceFunction result;

        result = new DeviceFunction(this, funcDescriptor);
        functions.Add(result);

        return result;
    }

    /// <summary>
    /// Linear search by descriptor name, case-sensitive; returns the first match in creation order,
    /// or null when none matches.
    /// </summary>
    public IDeviceFunction FindFunction(string name)
    {
        for (int i = 0; i < functions.Count; i++)
        {
            IDeviceFunction func = functions[i];
            if (func.Descriptor.Name == name)
            {
                return func;
            }
        }

        return null;
    }
}
