/*
 * Keeps a controller repository in step with the devices of an observed system model. The
 * constructor resolves the controller repository and the universe mapping from the container and
 * fills a table from device type to controller type name; a device whose type is not in that table
 * gets no controller. LoadFromModel rebuilds the repository from the whole model, while the
 * device, attribute and connection callbacks each patch only the controllers they affect. Each
 * change path stages values on a controller's default property namespace, mostly through
 * UpdateFields, which takes each output's universe id from the universe mapping, and then calls
 * CommitPendingChanges.
 */
using System;
using System.Collections.Generic;
using Autofac;
using Torverex.Base;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Enums;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Description;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;


namespace Torverex.Devices.Repository
{
    /// <summary>
    /// Updates a repository of controllers in reaction to a observed topology.
    /// </summary>
    public partial class ControllerRepositorySystemModelObserver : ShowTopologyObserver
    {
        /// <summary>
        /// Resolved from the container; UpdateFields asks it for the universe id of each output
        /// bus, and Clear resets it.
        /// </summary>
        private readonly RepositoryUniverseMapping universeMapping;
        private readonly ControllerRepository controllerRepository;
        /// <summary>
        /// Maps a device type to the controller type name passed to the repository's Create; filled
        /// once by InitNodeMapping, and a miss yields null, which makes CreateController skip the
        /// device.
        /// </summary>
        private readonly Dictionary<ISystemDeviceType, string> controllerTypeNames = new Dictionary<ISystemDeviceType, string>();

        public ControllerRepositorySystemModelObserver (ISystemModel model) : base (model)
        {
            // A null result throws at once, so the callbacks below use both fields without further
            // checks.
            controllerRepository = IoC.Get<ControllerRepository>();
            if (controllerRepository is null)
            {
                throw new ArgumentNullException ("repositoryaccessor");
            }

            universeMapping = IoC.Get<RepositoryUniverseMapping>();
            if (universeMapping is null)
            {
                throw new ArgumentNullException ("symplrepositoryuniversemapping");
            }

            // Runs after both collaborators are resolved; a second call would throw, because
            // Dictionary.Add rejects a key that is already present.
            InitNodeMapping();
        }

        /// <summary>
        /// Full resync: takes every stored controller as a deletion candidate, then creates or
        /// refreshes one controller per mapped device and drops each existing one from the
        /// candidates. What is left, controllers whose device is gone or whose type is no longer
        /// mapped, is deleted, and everything is committed in one go.
        /// </summary>
        protected override void LoadFromModel (UpdateCallerType callerType)
        {
            List<Controller> toDelete = new List<Controller> (controllerRepository.GetAll());

            foreach (ISystemDevice device in Model.Devices)
            {
                // True means a new controller was made; it cannot be in the snapshot taken above,
                // so there is nothing to remove.
                if (CreateController (device, out Controller controller))
                {
                    continue;
                }

                // Null when the device type is unmapped or the repository returned nothing;
                // otherwise this is an existing controller that CreateController has just
                // refreshed, so it must survive the deletion pass.
                if (controller is not null)
                {
                    toDelete.Remove (controller);
                }
            }

            foreach (Controller controller in toDelete)
            {
                controllerRepository.Delete (controller.ObjectIdentifier);
            }

            controllerRepository.CommitPendingChanges();
        }

        /// <summary>
        /// Resets the universe mapping before emptying the repository, then commits so the emptied
        /// state is stored.
        /// </summary>
        protected override void Clear()
        {
            universeMapping.Reset();
            controllerRepository.Clear();
            controllerRepository.CommitPendingChanges();
        }

        /// <summary>
        /// Commits only when at least one controller was newly created, so a batch of devices with
        /// unmapped types writes nothing.
        /// </summary>
        protected override void OnDevicesCreated (ISystemDevice[] devices)
        {
            bool created = false;
            foreach (ISystemDevice device in devices)
            {
                created |= CreateController (device, out _);
            }

            if (created)
            {
                controllerRepository.CommitPendingChanges();
            }
        }

        /// <summary>
        /// Controllers are keyed by the string form of the device GUID, so deletion needs no type
        /// lookup; Delete reports whether anything was removed, and only then is a commit made.
        /// </summary>
        protected override void OnDevicesDeleted (ISystemDevice[] devices)
        {
            bool changed = false;
            foreach (ISystemDevice device in devices)
            {
                string identifier = RepositoryIdHelper.GetIdentifierStringFromGuid (device.ID);
                changed |= controllerRepository.Delete (identifier);
            }

            if (changed)
            {
                controllerRepository.CommitPendingChanges();
            }
        }

        /// <summary>
        /// Watches three kinds of attribute: the Sympl unique id or the Ethernet MAC of a bus
        /// interface updates the owning device's controller, and a DMX bus's channel count or Epix
        /// flag refreshes every controller in that bus's master role. Any other attribute returns
        /// before the commit; a watched one commits even when no controller matched.
        /// </summary>
        protected override void OnAttributeChanged (IAttributeAccessorBase attribute)
        {
            if (attribute.Descriptor == SymplBusInterface.AttributeUniqueId)
            {
                // The owner is cast with 'as' and dereferenced directly, so this branch relies on
                // the unique id attribute being owned by a bus interface.
                string identifier = RepositoryIdHelper.GetIdentifierStringFromGuid ((attribute.Owner as IBusInterface).Device.ID);
                if (controllerRepository.TryGet (identifier, out Controller controller))
                {
                    UpdateProtocolIdentifier (controller, attribute as AttributeAccessor<Guid>);
                }
            }
            else if (attribute.Descriptor == EthernetBusInterface.AttributeMac)
            {
                string identifier = RepositoryIdHelper.GetIdentifierStringFromGuid ((attribute.Owner as IBusInterface).Device.ID);
                if (controllerRepository.TryGet (identifier, out Controller controller))
                {
                    UpdateMac (controller, attribute as AttributeAccessor<System.Net.NetworkInformation.PhysicalAddress>);
                }
            }
            else if (attribute.Descriptor == DmxBus.AttributeChannels ||
                     attribute.Descriptor == DmxBus.AttributeIsEpix)
            {
                // Channel count and Epix flag belong to the bus, so each device holding the master
                // role on it is refreshed, because UpdateFields stages that bus's length and Epix
                // flag on the output connected to it.
                IBusRole masterRole = (attribute.Owner as IBus).GetRole (DmxBus.MasterRole);
                foreach (IBusInterface busInterface in masterRole.Devices)
                {
                    ISystemDevice device = busInterface.Device;
                    string identifier = RepositoryIdHelper.GetIdentifierStringFromGuid (device.ID);
                    if (controllerRepository.TryGet (identifier, out Controller controller))
                    {
                        UpdateFields (device, controller);
                    }
                }
            }
            else
            {
                return;
            }

            controllerRepository.CommitPendingChanges();
        }

        /// <summary>
        /// A new connection can change which bus an output uses, so the full field refresh runs;
        /// nothing is committed when the device has no controller.
        /// </summary>
        protected override void OnDeviceConnected (IBusRole role, IBusInterface busInterface)
        {
            ISystemDevice device = busInterface.Device;
            string identifier = RepositoryIdHelper.GetIdentifierStringFromGuid (device.ID);
            if (controllerRepository.TryGet (identifier, out Controller controller))
            {
                UpdateFields (device, controller);
                controllerRepository.CommitPendingChanges();
            }
        }

        /// <summary>
        /// Marks the universe of the output that lost its connection as -1. The output index is the
        /// position of the disconnected interface among the device's DMX outputs, and the property
        /// name is the universe id prefix plus that index, e.g. the third output (index 2) uses
        /// prefix + "2". Port length and Epix values are left as they were.
        /// </summary>
        protected override void OnDeviceDisconnected (IBusRole role, IBusInterface busInterface)
        {
            ISystemDevice device = busInterface.Device;
            List<IBusInterface> outputs = device.FindDmxOutputs();
            string identifier = RepositoryIdHelper.GetIdentifierStringFromGuid (device.ID);
            if (controllerRepository.TryGet (identifier, out Controller controller))
            {
                if (controller.TryGetNamespace (Controller.DefaultNamespace, out IStoredPropertyNamespace ns))
                {
                    for (int @out = 0; @out < outputs.Count; @out++)
                    {
                        // Matches by reference, and the loop stops at the first hit, so only one
                        // output is reset.
                        if (ReferenceEquals (outputs [@out], busInterface))
                        {
                            if (ns.TryGetProperty (Controller.UniverseIdProperty + @out, out IStoredProperty<long> idProp))
                            {
                                idProp.SetStageValue (-1);
                            }

                            break;
                        }
                    }
                }

                // Commits whenever the controller exists, even if no output matched.
                controllerRepository.CommitPendingChanges();
            }
        }

        /// <summary>
        /// Returns true only when the repository created a new controller; for an unmapped type it
        /// returns false with a null controller and never touches the repository.
        /// </summary>
        private bool CreateController (ISystemDevice iSystemDevice, out Controller controller)
        {
            controller = null;
            string type = GetControllerTypeName (iSystemDevice.Type);
            return type is not null
                   && CreateController (iSystemDevice, type, out controller);
        }

        /// <summary>
        /// Create hands back either an existing controller or a new one, with created telling
        /// which; either way Setup and UpdateFields run, so an existing controller is refreshed
        /// too. A null result returns false and leaves controller null.
        /// </summary>
        private bool CreateController (ISystemDevice iSystemDevice, string type, out Controller controller)
        {
            string identifier = RepositoryIdHelper.GetIdentifierStringFromGuid (iSystemDevice.ID);
            controller = controllerRepository.Create (type, identifier, out bool created);
            if (controller is null) return false;
            Setup (iSystemDevice, controller);
            UpdateFields (iSystemDevice, controller);
            return created;
        }

        /// <summary>
        /// Stages per-output values on the default namespace, using the output's index as the
        /// property name suffix. The universe id is written for every output, connected or not;
        /// length and Epix only for a connected one. A property the controller lacks is skipped, so
        /// outputs beyond the controller's properties are ignored. For example, output 1 on a
        /// 512-channel bus stages its universe id, port length 512 and the bus's Epix flag under
        /// suffix 1.
        /// </summary>
        private void UpdateFields (ISystemDevice iSystemDevice, Controller controller)
        {
            if (controller.TryGetNamespace (Controller.DefaultNamespace, out IStoredPropertyNamespace ns))
            {
                List<IBusInterface> outputs = iSystemDevice.FindDmxOutputs();

                for (int @out = 0; @out < outputs.Count; @out++)
                {
                    // Null when the output is not connected to any bus.
                    IBus outputBus = outputs [@out].BusConnection
                                               ?.Bus;
                    if (ns.TryGetProperty (Controller.UniverseIdProperty + @out, out IStoredProperty<long> idProp))
                    {
                        // Runs even for a null bus, so an unconnected output gets whatever index
                        // the mapping gives for null.
                        int id = universeMapping.GetBusIndex (outputBus);
                        idProp.SetStageValue (id);
                    }

                    if (outputBus is null)
                    {
                        continue;
                    }

                    if (ns.TryGetProperty (Controller.PortLengthProperty + @out, out IStoredProperty<long> lenProp))
                    {
                        lenProp.SetStageValue (outputBus.GetAttributeValue (DmxBus.AttributeChannels));
                    }

                    if (ns.TryGetProperty (Controller.IsEpixEnabledProperty + @out, out IStoredProperty<bool> epixProp))
                    {
                        epixProp.SetStageValue (outputBus.GetAttribute (DmxBus.AttributeIsEpix).Value);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the protocol identifier and MAC from the device's Sympl and Ethernet interfaces
        /// when FindSoleInterface returns one; a device without such an interface leaves that value
        /// untouched. Static because it uses no instance state.
        /// </summary>
        private static void Setup (ISystemDevice iSystemDevice, Controller controller)
        {
            IBusInterface symplInterface = iSystemDevice.FindSoleInterface (SymplBusInterface.Type);
            if (symplInterface is not null)
            {
                IAttributeAccessor<Guid> guidAccessor = symplInterface.GetAttribute (SymplBusInterface.AttributeUniqueId);
                UpdateProtocolIdentifier (controller, guidAccessor);
            }

            IBusInterface ethInterface = iSystemDevice.FindSoleInterface (EthernetBusInterface.Type);
            if (ethInterface is not null)
            {
                IAttributeAccessor<System.Net.NetworkInformation.PhysicalAddress> macAccessor =
                    ethInterface.GetAttribute (EthernetBusInterface.AttributeMac);
                UpdateMac (controller, macAccessor);
            }
        }

        /// <summary>
        /// TryGetValue leaves retVal null on a miss, and null is the signal that this device type
        /// gets no controller.
        /// </summary>
        private string GetControllerTypeName (ISystemDeviceType systemDeviceType)
        {
            controllerTypeNames.TryGetValue (systemDeviceType, out string retVal);
            return retVal;
        }

        /// <summary>
        /// Registers every device type that gets a controller together with its type name; Add
        /// throws on a duplicate key, so each type may appear once. A device type missing here is
        /// ignored by every callback and removed by LoadFromModel.
        /// </summary>
        private void InitNodeMapping()
        {
            controllerTypeNames.Add (SymplNodeTypes.SymplDmx, "symplnode");
            controllerTypeNames.Add (SymplNodeTypes.SymplEpix, "symplepix");
            controllerTypeNames.Add (SymplNodeTypes.SymplProDmx, "symplprodmx");
            controllerTypeNames.Add (SymplNodeTypes.SymplProEpix, "symplproepix");
            controllerTypeNames.Add (SymplNodeTypes.SymplEssential, "symplessential");
            controllerTypeNames.Add (SymplNodeTypes.SymplEssential2, "sixteenportessentialsymplnode");
            controllerTypeNames.Add (SymplNodeTypes.SymplPureSalesSample, "purehalfsalessymplnode");
            controllerTypeNames.Add (SymplNodeTypes.SymplPure,
                "symplpure");
            controllerTypeNames.Add (SymplNodeTypes.SymplBridge, "fourportbridgesymplnode");
            controllerTypeNames.Add (SymplNodeTypes.SymplFastDmx, "fastsymplnode");
            controllerTypeNames.Add (SymplNodeTypes.SymplPixel, "repeller");
            controllerTypeNames.Add (LegacyENetControllerTypes.ButlerClassic, "butlerclassic");
            controllerTypeNames.Add (LegacyENetControllerTypes.ButlerPro, "butlerpro");
            controllerTypeNames.Add (LegacyENetControllerTypes.ButlerProepix, "butlerproenhancedpixel");
            controllerTypeNames.Add (LegacyENetControllerTypes.ButlerS2, "butlers2");
            controllerTypeNames.Add (LegacyENetControllerTypes.ButlerXt, "butlerxt");
            controllerTypeNames.Add (LegacyENetControllerTypes.ButlerXt2, "butlerxt2");
            controllerTypeNames.Add (LegacyENetControllerTypes.Eth2Dali, "eth2dali");
        }
    }
}
