/*
 * A device in the system model, built from its device type. The constructor creates one bus
 * interface for each interface descriptor of the type, and on each interface one function for each
 * function descriptor. The other members are lookups over those interfaces. Each lookup scans in
 * creation order, comparing types with == and names as strings.
 */
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Torverex.Devices.Configuration;

/// <summary>
/// Системное устройство.
/// </summary>
public sealed class SystemDevice : AttributedElement, ISystemDevice
{
    private readonly List<IBusInterface> busInterfaces;
    private readonly ReadOnlyCollection<IBusInterface> readOnlyBusInterfaces;

    /// <summary>
    /// Keeps the given id, while the other constructor generates a new one. Both create the list
    /// before CreateBusInterfaces, which fills it.
    /// </summary>
    internal SystemDevice(ISystemModel model0, ISystemDeviceType descriptor, Guid id) : base(model0, descriptor, id, null)
    {
        busInterfaces = new List<IBusInterface>();
        readOnlyBusInterfaces = busInterfaces.AsReadOnly();

        CreateBusInterfaces();
    }

    internal SystemDevice(ISystemModel model0, ISystemDeviceType descriptor) : base(model0, descriptor, Guid.NewGuid(), null)
    {
        busInterfaces = new List<IBusInterface>();
        readOnlyBusInterfaces = busInterfaces.AsReadOnly();

        CreateBusInterfaces();
    }

    #region ISystemDevice Members

    /// <summary>
    /// The type handed to the base constructor, cast back to the device-type interface.
    /// </summary>
    public ISystemDeviceType Type => (ISystemDeviceType)base.Type;

    /// <summary>
    /// Список спецификаций шин устройства.
    /// </summary>
    public ReadOnlyCollection<IBusInterface> BusInterfaces => readOnlyBusInterfaces;

    /// <summary>
    /// Найти единственный интерфейс определённого типа.
    /// </summary>
    public IBusInterface FindSoleInterface(IBusInterfaceType interfaceType)
    {
        // Returns the interface only when exactly one matches. Example: with interfaces of types
        // A, B, A, a search for A sets the result at the first, resets it to null at the third and
        // stops. A search for B returns the second, and a type not present gives null.
        IBusInterface result = null;
        for (int i = 0; i < busInterfaces.Count; i++)
        {
            IBusInterface iface = busInterfaces[i];
            if (iface.Descriptor.Type == interfaceType)
            {
                if (result == null)
                {
                    result = iface;
                }
                else
                {
                    result = null;
                    break;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Получить интерфейсы устройства по типу.
    /// </summary>
    /// <param name="interfaceType">Тип интерфейса</param>
    /// <returns>Интерфейсы</returns>
    public ReadOnlyCollection<IBusInterface> GetInterfaces(IBusInterfaceType interfaceType)
    {
        // Builds a new list on every call, in creation order; no match gives an empty collection,
        // never null.
        List<IBusInterface> result = new List<IBusInterface>();
        for (int i = 0; i < busInterfaces.Count; i++)
        {
            IBusInterface iface = busInterfaces[i];
            if (iface.Descriptor.Type == interfaceType)
            {
                result.Add(iface);
            }
        }

        return result.AsReadOnly();
    }

    /// <summary>
    /// Collects functions from every interface whose function class equals the argument. The
    /// returned list is new, so the caller can change it without affecting the device.
    /// </summary>
    public List<IDeviceFunction> FindElements(IDeviceFunctionClass type)
    {
        List<IDeviceFunction> results = new List<IDeviceFunction>();

        for (int i = 0; i < busInterfaces.Count; i++)
        {
            IBusInterface busIface = busInterfaces[i];
            for (int j = 0; j < busIface.Functions.Count; j++)
            {
                IDeviceFunction func = busIface.Functions[j];
                if (func.Descriptor.Type.FunctionClass == type)
                {
                    results.Add(func);
                }
            }
        }

        return results;
    }
    #endregion

    /// <summary>
    /// Returns the first interface whose descriptor name equals the argument, case-sensitive, or
    /// null when none matches.
    /// </summary>
    public IBusInterface FindBusInterface(string name)
    {
        for (int i = 0; i < busInterfaces.Count; i++)
        {
            IBusInterface iface = busInterfaces[i];
            if (iface.Descriptor.Name == name)
            {
                return iface;
            }
        }

        return null;
    }

    /// <summary>
    /// Reads Type, so it relies on the base constructor having stored the device type before this
    /// runs.
    /// </summary>
    private void CreateBusInterfaces()
    {
        foreach (IBusInterfaceDescriptor loopBusIfaceDesc in Type.BusInterfaces)
        {
            IBusInterface busIface = new BusInterface(this, loopBusIfaceDesc);
            busInterfaces.Add(busIface);

            foreach (IDeviceFunctionDescriptor loopFuncDesc in loopBusIfaceDesc.Elements)
            {
                busIface.CreateFunction(loopFuncDesc);
            }
        }
    }
}
