/*
 * Mirrors the show topology model into ExternalDaliManager, turning model events for buses,
 * devices, interface connections and attribute changes into adds, removals, connections and
 * updates of DALI lines and devices. On a load or neutral reload, LoadFromModel rebuilds in a
 * fixed order: lines, then devices, then each addressed device attached to its line, then line
 * engine threads started, then master interfaces connected through ResynchronizeDali. Group
 * membership updates are switched off during load and model changes and switched back on only in
 * NotifyResynchronizeCompleted. A counter of devices waiting for mass initialization is reset,
 * raised once per device whose InstanceNo is 255, and checked for zero.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Interfaces.Dali;
using Torverex.Devices.Interfaces.Dali.Topology;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;

namespace SympholightCore.DaliSL 
{
	internal sealed class DaliShowTopologyObserver : ShowTopologyObserver, IModelObserver
    {
        #region Dependency Injection

        /// <summary>
        /// Every handler below forwards its work to this manager, which holds the external line and
        /// device state.
        /// </summary>
        private readonly ExternalDaliManager _externalDaliManager;
        #endregion

        public DaliShowTopologyObserver(ISystemModel model, ExternalDaliManager externalDaliManager) : base(model)
        {
            _externalDaliManager = externalDaliManager;  
        }

        /// <summary>
        /// Only the two load caller types do anything here; every other caller type returns without
        /// effect.
        /// </summary>
        protected override void LoadFromModel(Torverex.Devices.Contracts.Internal.Configuration.Enums.UpdateCallerType callerType)
        {
            if(callerType == Torverex.Devices.Contracts.Internal.Configuration.Enums.UpdateCallerType.LoadShowTopology
                || callerType == Torverex.Devices.Contracts.Internal.Configuration.Enums.UpdateCallerType.ReloadShowTopologyInNeutralState)
            {
                // Group membership updates stay off from here until NotifyResynchronizeCompleted
                // turns them back on.
                _externalDaliManager.DoUpdateMemberInGroups = false;

                //create Busses first
                foreach(IBus bus in Model.Busses)
                {
                    // Lines are created before any device so that later GetDaliLine lookups by bus
                    // ID can find them. OnBusCreated passes true instead of false.
                    if(bus.Type == DaliLineBus.Type)
                        _externalDaliManager.AddDaliLine(bus, false);
                }

                //get DALI devices
                List<ISystemDevice> daliDevices = new List<ISystemDevice>();
                foreach(var device in Model.Devices)
                {
                    // This list decides which devices the manager receives; non-DALI devices of
                    // the model are ignored.
                    if(DaliTypes.TypeCollection.Contains(device.Type))
                        daliDevices.Add(device);
                }

                //create Devices second
                _externalDaliManager.AddDaliDevices(daliDevices.ToArray());

                // The reset comes before the connect loop increments the counter, so the counter
                // reflects only the devices of this load.
                _externalDaliManager.ResetWaitingForMassInitializingDeviceCounter();

                //connect busses with devices
                foreach(ISystemDevice device in daliDevices)
                {
                    // A device passed to AddDaliDevices but lacking this type, a bus connection or
                    // a valid address is attached to no line.
                    if(DaliTypes.IsDaliDeviceType(device.Type))
                    {
                        var main = device?.FindSoleInterface(DaliLineInputBusInterface.Type);
                        var mainBusConnectionRole = main?.BusConnection;
                        if(mainBusConnectionRole?.Bus != null)
                        {
                            DaliDeviceAddress deviceAddress = main.GetAttributeValue<DaliDeviceAddress>(DaliLineInputBusInterface.AttributeDeviceAddress);
                            if (deviceAddress.IsValid)
                            {
                                ExternalDaliLine daliLine = _externalDaliManager.GetDaliLine(mainBusConnectionRole.Bus.ID);
                                daliLine.AddDevice(device);

                                //wait until devices are completely added
                                if (deviceAddress.InstanceNo == 255)
                                {
                                    // OnDevicesCreated gives new devices an address with 255 in
                                    // its numeric fields. A device still at InstanceNo 255 is
                                    // counted as waiting for mass initialization.
                                    _externalDaliManager.IncWaitingForMassInitializingDeviceCounter();
                                }
                            }
                        }
                    }
                }

                //start the Line threads after creating the working memory and adding the devices
                foreach(var externalLine in _externalDaliManager.ExternalLines)
                {
                    // Engines that are already executing are left alone, so a reload does not
                    // start a second thread for the same line.
                    if(externalLine.Value.LineEngine.ThreadState != DaliThreadState.Executing) externalLine.Value.LineEngine.StartEngineThread();
                }

                // The zero check comes after the engines are started, once every waiting device
                // has been counted.
                _externalDaliManager.CheckWaitingForMassInitializingDeviceCounterForZero();

                // Master interfaces are connected last, after lines and devices exist.
                ResynchronizeDali();

                return;
            }
        }
        protected override void Clear()
        {
            _externalDaliManager.Clear();
        }

        /// <summary>
        /// Both preparation hooks only disable group updates. They are re-enabled in
        /// NotifyResynchronizeCompleted.
        /// </summary>
        public void BeforePrepareModelChange()
        {
            _externalDaliManager.DoUpdateMemberInGroups = false;
        }
        public void PrepareModelChange()
        {
            _externalDaliManager.DoUpdateMemberInGroups = false;
        }
        /// <summary>
        /// Always reports success; the only work is reconnecting master interfaces.
        /// </summary>
        public bool Resynchronize()
        {
            ResynchronizeDali();
            return true;
        }
        /// <summary>
        /// Group-list events are registered and updates enabled before
        /// CreateBallastsMemberOfGroups, and the waiting counter is checked again at the end.
        /// </summary>
        public void NotifyResynchronizeCompleted()
        {
            _externalDaliManager.RegisterLayoutModelGroupListChangedEvents();
            _externalDaliManager.DoUpdateMemberInGroups = true;
            _externalDaliManager.CreateBallastsMemberOfGroups();
            _externalDaliManager.CheckWaitingForMassInitializingDeviceCounterForZero();
        }
        public bool PrepareSaveToStream()
        {
            return true; //nothing needed
        }
        public void NotifySaveToStreamCompleted()
        {
            //nothing needed
        }

        /// <summary>
        /// Slave-role interfaces are ballast or input devices joining a line. Master-role
        /// interfaces are handed to the manager to connect. The two checks are independent.
        /// </summary>
        protected override void OnDeviceConnected(IBusRole role, IBusInterface busInterface)
        {
            if(busInterface.Type == DaliLineBus.SlaveRole.InterfaceType)
            {
                OnBallastConnected(role, busInterface);
            }
            if(busInterface.Type == DaliLineBus.MasterRole.InterfaceType)
            {
                _externalDaliManager.ConnectInterface(busInterface);
            }
        }
        /// <summary>
        /// A master disconnect needs the bus ID, so it is skipped when the role or its bus is null.
        /// The slave path passes the role on without that check.
        /// </summary>
        protected override void OnDeviceDisconnected(IBusRole role, IBusInterface busInterface)
        {
            if(busInterface.Type == DaliLineBus.MasterRole.InterfaceType)
            {
                if(role?.Bus != null)
                    _externalDaliManager.DisconnectInterface(busInterface, role.Bus.ID);
            }
            if(busInterface.Type == DaliLineBus.SlaveRole.InterfaceType)
            {
                OnBallastDisconnected(role, busInterface);
            }
        }

        protected override void OnBusCreated(IBus bus)
        {
            // Only DALI line buses are mirrored; the true flag marks the user-initiated add
            // described below.
            if(bus.Type == Torverex.Devices.Interfaces.Dali.Topology.DaliLineBus.Type)
            {
                //user initiated adding of a DALI line to the topology (and not preparing a copy of a system)
                _externalDaliManager.AddDaliLine(bus, true);
            }
        }
        protected override void OnBusDeleted(IBus bus)
        {
            if(bus.Type == Torverex.Devices.Interfaces.Dali.Topology.DaliLineBus.Type)
            {
                _externalDaliManager.RemoveDaliLine(bus.ID);
            }
        }

        /// <summary>
        /// Uses the address value read during the change to remove the matching device from the
        /// line named by its LineEngineId. OnAttributeChanged then forwards the value read there to
        /// the manager.
        /// </summary>
        protected override void OnAttributeChanging(Torverex.Devices.Contracts.Internal.Configuration.Accessors.IAttributeAccessorBase attribute)
        {
            if(attribute.Descriptor is DaliDeviceAddressAttributeDescriptor address)
            {
                RemoveMatchedDevice((DaliDeviceAddress)attribute.GetValue());
            }
        }

        protected override void OnAttributeChanged(Torverex.Devices.Contracts.Internal.Configuration.Accessors.IAttributeAccessorBase attribute)
        {
            if(attribute.Descriptor is DaliDeviceAddressAttributeDescriptor address)
            {
                // When the owner is not a bus interface, device is null and no address update is
                // made.
                ISystemDevice device = (attribute.Owner as IBusInterface)?.Device;
                if(device != null)
                {
                    _externalDaliManager.UpdateDeviceAddress(device.ID, (DaliDeviceAddress)attribute.GetValue());
                    _externalDaliManager.UpdateDeviceConfig(device, attribute);
                }
            }
            // Any attribute change on a SystemDevice of a DALI type is forwarded as a
            // configuration update, not only address changes.
            if(attribute.Owner is SystemDevice == true && DaliTypes.TypeCollection.Contains((attribute.Owner as SystemDevice).Type))
            {
                _externalDaliManager.UpdateDeviceConfig(attribute.Owner as SystemDevice, attribute);
            }
            var bus = attribute.Owner as IBus;
            // Renaming a DALI line bus updates the display name the manager keeps for that line.
            if(bus != null && Torverex.Devices.Interfaces.Dali.Topology.DaliLineBus.Type == bus.Type)
            {
                _externalDaliManager.UpdateLineDisplayName(bus.ID, bus.Name);
            }
        }
        protected override void OnDevicesCreated(ISystemDevice[] devices)
        {
            if(devices.Length > 0)
            {
                // The set of types accepted for a newly created batch.
                var dalidevicetypes = new System.Collections.ObjectModel.Collection<ISystemDeviceType>()
                {
                    Torverex.Devices.Interfaces.Dali.DaliBallastType.DaliBallast,
                    Torverex.Devices.Interfaces.Dali.DaliOsmInputTypes.DaliLightSensor,
                    Torverex.Devices.Interfaces.Dali.DaliOsmInputTypes.DaliPir,
                    Torverex.Devices.Interfaces.Dali.DaliOsmInputTypes.DaliButton,
                    Torverex.Devices.Interfaces.Dali.DaliStdInputTypes.DaliStdInputDevice,
                    Torverex.Devices.Interfaces.Dali.DaliStdInputTypes.DaliStdInputGeneric,
                    Torverex.Devices.Interfaces.Dali.DaliStdInputTypes.DaliStdInputAbsolute,
                    Torverex.Devices.Interfaces.Dali.DaliStdInputTypes.DaliStdInputPushButton,
                    Torverex.Devices.Interfaces.Dali.DaliStdInputTypes.DaliStdInputOccupancySensor,
                    Torverex.Devices.Interfaces.Dali.DaliStdInputTypes.DaliStdInputLightSensor
                };

                // Only the first device's type decides for the whole batch. If the first device is
                // not a DALI type, the batch is skipped, even when later devices are.
                if(dalidevicetypes.Contains(devices[0].Type))
                {
                    foreach(var dev in devices)
                    {
                        // Protocol stays None when none of the three checks match. For example, a
                        // ballast gets DaliStandard and a standard input device gets DaliInput.
                        DaliProtocolType protocol = DaliProtocolType.None;
                        if(Torverex.Devices.Interfaces.Dali.DaliBallastType.IsDaliBallastDevice(dev))
                        {
                            protocol = DaliProtocolType.DaliStandard;
                        }
                        else if(Torverex.Devices.Interfaces.Dali.DaliStdInputTypes.IsDaliStdInputDevice(dev))
                        {
                            protocol = DaliProtocolType.DaliInput;
                        }
                        else if(Torverex.Devices.Interfaces.Dali.DaliOsmInputTypes.IsDaliOsmInputDevice(dev))
                        {
                            protocol = DaliProtocolType.SyrovioInput;
                        }

                        // Each new device starts with Guid.Empty as its line ID and 255 in both
                        // numeric fields. LoadFromModel counts InstanceNo 255 as waiting for mass
                        // initialization.
                        dev.FindSoleInterface(DaliLineInputBusInterface.Type).SetAttributeValue(DaliLineInputBusInterface.AttributeDeviceAddress, new DaliDeviceAddress(Guid.Empty, protocol, 255, 255));
                    }

                    // The addresses are set before the devices are added, so the manager receives
                    // devices that already carry their initial address.
                    _externalDaliManager.AddDaliDevices(devices);
                }
            }
        }
        /// <summary>
        /// Non-DALI devices are filtered out, and the manager is not called when none remain.
        /// </summary>
        protected override void OnDevicesDeleted(ISystemDevice[] devices)
        {
            if(devices.Length > 0)
            {
                List<ISystemDevice> daliDevices = new List<ISystemDevice>();
                foreach(var device in devices)
                {
                    if(DaliTypes.IsDaliDevice(device))
                    {
                        daliDevices.Add(device);
                    }
                }
                if(daliDevices.Count > 0)
                {
                    var devs = daliDevices.ToArray();
                    _externalDaliManager.RemoveDaliDevices(devs);
                }
            }
        }

        #region Local Methods

        /// <summary>
        /// Connects every master-role interface that has a bus connection on each SymplDali node
        /// device; an interface without a connection is skipped.
        /// </summary>
        private void ResynchronizeDali()
        {
            for(int i = 0; i < Model.Devices.Count; i++)
            {
                ISystemDevice device = Model.Devices[i];
                if(device.Type == SymplNodeTypes.SymplDali)
                {
                    var iFaceRoles = device.GetInterfaces(DaliLineBus.MasterRole.InterfaceType);
                    foreach(IBusInterface iFaceRole in iFaceRoles)
                    {
                        if(iFaceRole.BusConnection != null)
                        {
                            _externalDaliManager.ConnectInterface(iFaceRole);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Nothing happens when the bus ID names no known line.
        /// </summary>
        private void OnBallastConnected(IBusRole role, IBusInterface busInterface)
        {
            ExternalDaliLine daliLine = _externalDaliManager.GetDaliLine(role.Bus.ID);

            if(daliLine != null)
            {
                DaliDeviceAddress devAddress = busInterface.GetAttributeValue<DaliDeviceAddress>(DaliLineInputBusInterface.AttributeDeviceAddress);
                // The bus ID is stored as LineEngineId and written back to the attribute.
                // RemoveMatchedDevice later reads it from there to find this line.
                devAddress.LineEngineId = role.Bus.ID;
                busInterface.SetAttributeValue(DaliLineInputBusInterface.AttributeDeviceAddress, devAddress);

                daliLine.AddDevice(busInterface.Device);
            }
        }
        /// <summary>
        /// Only clears the line reference in the stored address; this method does not remove the
        /// device from the line.
        /// </summary>
        private void OnBallastDisconnected(IBusRole role, IBusInterface busInterface)
        {
            ExternalDaliLine daliLine = _externalDaliManager.GetDaliLine(role.Bus.ID);
            if(daliLine != null)
            {
                DaliDeviceAddress devAddress = busInterface.GetAttributeValue<DaliDeviceAddress>(DaliLineInputBusInterface.AttributeDeviceAddress);
                // Guid.Empty here is the same line ID that OnDevicesCreated assigns to devices not
                // yet on any line.
                devAddress.LineEngineId = Guid.Empty;
                busInterface.SetAttributeValue(DaliLineInputBusInterface.AttributeDeviceAddress, devAddress);
            }
        }

        /// <summary>
        /// Finds the line through the address's LineEngineId; when no line is found, for example
        /// after a disconnect cleared the ID, nothing is removed.
        /// </summary>
        private void RemoveMatchedDevice(DaliDeviceAddress deviceAddress)
        {
            ExternalDaliLine daliLine = _externalDaliManager.GetDaliLine(deviceAddress.LineEngineId);
            if(daliLine != null)
                daliLine.RemoveDevice(deviceAddress);
        }
        #endregion
    }
}
