using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;

namespace A
{
    /// <summary>
    /// A device-manager plug-in (adapter) of DevicesManager: pairs configured system devices with
    /// connected live devices for the devices it is responsible for. Each pairing call returns
    /// true when the adapter handled the device and reports affected entries through the caller's
    /// remove and reconfigure lists.
    /// </summary>
    internal interface PZD
    {
        /// <summary>
        /// Hands the manager's own collections to the adapter when it is registered.
        /// </summary>
        void K(
            List<WZD> managedInterfaces,
            Dictionary<ILiveDevice, WZD> liveDevice2managedInterface,
            Dictionary<ISystemDevice, WZD> systemDevice2managedInterface,
            List<IZD> addInterfaceList,
            Dictionary<ILiveDevice, IZD> liveDevice2addInterfaceDictionary,
            Dictionary<ISystemDevice, IZD> systemDevice2addInterfaceDictionary);

        /// <summary>
        /// A system device was added.
        /// </summary>
        bool D(ISystemDevice systemDevice, List<IZD> interfacesToRemove, List<IZD> interfacesToReconfigure, List<IZD> indexedInterfacesToRemove, List<IZD> indexedInterfacesToReconfigure);

        /// <summary>
        /// A live device was found; on true <paramref name="out"/> is the system device created
        /// for it (or null).
        /// </summary>
        bool M(ILiveDevice liveDevice, ISystemDeviceType systemDeviceType, List<IZD> interfacesToRemove, List<IZD> interfacesToReconfigure, List<IZD> indexedInterfacesToRemove, List<IZD> indexedInterfacesToReconfigure, out ISystemDevice @out);

        /// <summary>
        /// A live device is assigned to a system device.
        /// </summary>
        bool S(ILiveDevice liveDevice, ISystemDevice systemDevice, List<IZD> interfacesToRemove, List<IZD> interfacesToReconfigure, List<IZD> indexedInterfacesToRemove, List<IZD> indexedInterfacesToReconfigure);

        /// <summary>
        /// A system device was removed.
        /// </summary>
        bool O(ISystemDevice systemDevice, List<IZD> interfacesToRemove, List<IZD> interfacesToReconfigure, List<IZD> indexedInterfacesToRemove, List<IZD> indexedInterfacesToReconfigure);

        /// <summary>
        /// A live device was lost.
        /// </summary>
        bool J(ILiveDevice liveDevice, List<IZD> interfacesToRemove, List<IZD> interfacesToReconfigure, List<IZD> indexedInterfacesToRemove, List<IZD> indexedInterfacesToReconfigure);

        /// <summary>
        /// True when the attribute is the key attribute this adapter pairs by.
        /// </summary>
        bool F(IAttributeAccessorBase attribute);

        /// <summary>
        /// The key attribute changed.
        /// </summary>
        bool N(IAttributeAccessorBase attribute, List<IZD> interfacesToRemove, List<IZD> interfacesToReconfigure, List<IZD> indexedInterfacesToRemove, List<IZD> indexedInterfacesToReconfigure, List<IZD> absentInterfacesToRemove, List<IZD> absentInterfacesToReconfigure);

        /// <summary>
        /// True when the managed device may be paired with the system device.
        /// </summary>
        bool V(IZD addInterface, ISystemDevice @out);

        /// <summary>
        /// Gives the empty key value for the system device.
        /// </summary>
        bool E(ISystemDevice systemDevice, out object keyValueObject);

        /// <summary>
        /// The key attribute of the system device, or null.
        /// </summary>
        IAttributeAccessorBase U(ISystemDevice systemDevice);

        /// <summary>
        /// Whether the system device is part of the running change; null when the adapter has no
        /// opinion.
        /// </summary>
        bool? T(ISystemDevice systemDevice);
    }
}
