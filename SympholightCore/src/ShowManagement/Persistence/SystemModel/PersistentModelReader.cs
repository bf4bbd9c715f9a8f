/*
 * Rebuilds the editable system model from a deserialized topology snapshot: devices first, then
 * bus connections, each with their nested attributes, bus interfaces, functions and role
 * connections. Most helpers log and return false at the first problem, and callers pass that false
 * straight up, so loading stops early but anything already created or changed stays in the model.
 * The bulk loads are wrapped in BeginUpdate/EndUpdate on the model; the PersistentModel overload
 * of UpdateFromPersistentModel is not. Objects whose GUID already exists in the model are reused,
 * so applying a snapshot to a populated model overlays it. The bus-type lookup built in the
 * constructor and the _patchExist flag are the state shared between calls.
 */
using System;
using System.Collections.Generic;

using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Enums;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using log4net;

namespace SympholightCore.ShowManagement.Persistence.SystemModel
{
    /// <summary>
    /// Holds an ISystemModel and writes into it; it keeps no copy of the snapshot it reads, so one
    /// instance can apply several snapshots in turn.
    /// </summary>
    public sealed class PersistentModelReader : IPersistentModelReader
    {
        /// <summary>
        /// Must match the writer's version; any snapshot with another Version is refused without
        /// touching the model.
        /// </summary>
        public const int PersistentModelVersion = 7;

        /// <summary>
        /// Caches bus types by name once, so bus lookups during loading are dictionary hits. Bus
        /// types added to the model later are not seen by this instance.
        /// </summary>
        public PersistentModelReader(ISystemModel model)
        {
            _model = model;
            for (int i = 0; i < model.BusTypes.Count; i++)
            {
                var type = model.BusTypes[i];
                // Indexer assignment, so if two bus types share a Name the later one in the list
                // wins instead of throwing.
                _busTypes[type.Name] = type;
            }
        }

        /// <summary>
        /// Set by LoadBusConnection when a bus GUID is already present in the model.
        /// UpdateFromPersistentModel(IPersistentModel) clears it before loading and reads it
        /// afterwards, so its value only means something for that call.
        /// </summary>
        private bool _patchExist;

        public Type GetEditableModelType()
        {
            return typeof (Torverex.Devices.Configuration.SystemModel);
        }

        public Type GetPersistentModelType()
        {
            return typeof (PersistentSystemModel);
        }

        public int GetPersistentModelVersion()
        {
            return PersistentModelVersion;
        }

        public bool LoadFromPersistentModel(IPersistentModel persistentModel)
        {
            // A wrong type or any version other than 7 returns false before BeginUpdate, so
            // nothing needs undoing.
            if (!(persistentModel is PersistentSystemModel) || persistentModel.Version != PersistentModelVersion)
            {
                return false;
            }

            // Every return after this point first calls EndUpdate, so the Begin/End pair stays
            // balanced even when loading fails halfway.
            _model.BeginUpdate(UpdateCallerType.Model);
            PersistentSystemModel psm = (PersistentSystemModel) persistentModel;
            _model.BussesLocked = psm.BussesLocked;

            // Devices must be loaded before bus connections: LoadBusRoleConnections finds each
            // connected device by GUID through _model.GetDevice, so buses loaded first would find
            // none. A null list is treated as empty.
            if (psm.Devices != null)
            {
                foreach (PersistentSystemModelDevice device in psm.Devices)
                {
                    if (!LoadDevice(device))
                    {
                        // The devices loaded before the failing one stay in the model; only the
                        // remaining devices and all buses are skipped.
                        _model.EndUpdate(UpdateCallerType.Model);
                        return false;
                    }
                }
            }

            if (psm.BusConnections != null)
            {
                foreach (PersistentSystemModelBusConnection busConnection in psm.BusConnections)
                {
                    if (!LoadBusConnection(busConnection))
                    {
                        _model.EndUpdate(UpdateCallerType.Model);
                        return false;
                    }
                }
            }
            _model.EndUpdate(UpdateCallerType.Model);
            return true;
        }

        /// <summary>
        /// Runs the full load and then warns if any bus GUID in the snapshot already existed. The
        /// warning does not change the result, which is whatever LoadFromPersistentModel returned.
        /// </summary>
        public bool UpdateFromPersistentModel(IPersistentModel persistentModel)
        {
            // patch bestaat al
            _patchExist = false;
            bool ok = LoadFromPersistentModel(persistentModel);
            if (_patchExist)
            {
                ShowFileManager.NotifyLog.WarnFormat("Patch is already loaded");
            }
            return ok;
        }

        /// <summary>
        /// Loads a given subset of devices inside a single update bracket. Because of the
        /// &amp;&amp; short-circuit, once one LoadDevice returns false the later devices are not
        /// attempted, and the method returns false.
        /// </summary>
        public bool LoadDevicesFromPersistentModel(List<PersistentSystemModelDevice> persistentDevices)
        {
            bool returnvalue = true;
            _model.BeginUpdate(UpdateCallerType.Model);
            for (int i = 0; i < persistentDevices.Count; i++)
            {
                returnvalue = returnvalue && LoadDevice(persistentDevices[i]);
            }
            _model.EndUpdate(UpdateCallerType.Model);
            return returnvalue;
        }

        /// <summary>
        /// Bus counterpart of LoadDevicesFromPersistentModel with the same short-circuit. The
        /// devices the role connections refer to must already be in the model, or those connections
        /// fail.
        /// </summary>
        public bool LoadBussesFromPersistenModel(List<PersistentSystemModelBusConnection> persistentBusses)
        {
            bool returnvalue = true;
            _model.BeginUpdate(UpdateCallerType.Model);
            for (int i = 0; i < persistentBusses.Count; i++)
            {
                returnvalue = returnvalue && LoadBusConnection(persistentBusses[i]);
            }
            _model.EndUpdate(UpdateCallerType.Model);
            return returnvalue;   
        }

        /// <summary>
        /// Which overload runs depends on the argument's compile-time type. This one goes through
        /// UpdateDevice/UpdateBusConnection, which do not suggest device names, do not set
        /// _patchExist, and run without a BeginUpdate/EndUpdate bracket.
        /// </summary>
        public bool UpdateFromPersistentModel(PersistentModel persistentModel)
        {

            if (!(persistentModel is PersistentSystemModel) || persistentModel.Version != PersistentModelVersion)
            {
                return false;
            }

            PersistentSystemModel psm = (PersistentSystemModel)persistentModel;
            // Applied before any device or bus is checked, so a snapshot that later fails still
            // changes the lock state.
            _model.BussesLocked = psm.BussesLocked;

            if (psm.Devices != null)
            {
                foreach (PersistentSystemModelDevice device in psm.Devices)
                {
                    if (! UpdateDevice(device))
                    {
                        return false;
                    }
                }
            }

            if (psm.BusConnections != null)
            {
                foreach (PersistentSystemModelBusConnection busConnection in psm.BusConnections)
                {
                    if (! UpdateBusConnection(busConnection))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        #region Private Implementation

        /// <summary>
        /// Finds the device type, reuses the device with the same GUID or creates it, then applies
        /// attributes and bus interfaces, and finally settles the device name. Returns false when
        /// key fields are missing, the type is unknown, or a nested load fails.
        /// </summary>
        private bool LoadDevice(PersistentSystemModelDevice device)
        {
            // A device without Type, Manufacturer or a non-empty GUID cannot be matched to a type
            // or to an existing instance.
            if
                ((device != null) &&
                 (device.Type != null) &&
                 (device.Manufacturer != null) &&
                 !(device.ID.Equals(Guid.Empty)))
            {
                ISystemDeviceType type = _model.FindDeviceType(device.Manufacturer, device.Type);
                if (type == null)
                {
                    // Types listed in _obsoleteDeviceTypes count as success, so an old snapshot
                    // still loads; the device is simply dropped. For example Type "UdpServer" with
                    // no matching type returns true and creates nothing.
                    foreach (string obsoleteType in _obsoleteDeviceTypes)
                    {
                        if (obsoleteType == device.Type)
                        {
                            return true;
                        }
                    }
                    ShowFileManager.Log.ErrorFormat("Unsupported device type (Manufacturer: {0}, Name: {1})", device.Manufacturer, device.Type);
                    return false;
                }
                else
                {
                    // Reuse by GUID makes a repeated load idempotent for devices, unlike buses,
                    // where an existing GUID also sets _patchExist.
                    ISystemDevice d = _model.GetDevice(device.ID) ?? _model.Create(type, device.ID);

                    if (!LoadAttributes(device.Attributes, d))
                    {
                        return false;
                    }
                    if (!LoadBusInterfaces(device.BusInterfaces, d))
                    {
                        return false;
                    }

                    // Both calls below use ?., so when the type has no name component an empty
                    // name stays null and an existing name is not registered.
                    IUniqueNameComponent uniqueNameComponent = _model.FindUniqueNameComponent(type);
                    if (string.IsNullOrEmpty(d.Name))
                    {
                        // Only runs for devices that still have no name after the attributes are
                        // applied. The component is asked for a name based on the display name
                        // plus " #1".
                        d.Name = uniqueNameComponent?.SuggestName(d.Type.DisplayName + " #1", false);
                    }
                    else
                    {
                        // Names read from a snapshot are registered as they are, so later
                        // suggestions from the component avoid them even if two saved devices
                        // share a name.
                        uniqueNameComponent?.RegisterNameWithoutCheck(d.Name);
                    }
                    return true;
                }
            }
            else
            {
                ShowFileManager.Log.Error("Not enough information to create device");
                return false;
            }
        }

        /// <summary>
        /// Applies saved settings to interfaces the device type already defines; it never creates
        /// interfaces. A null list means nothing was saved, but an unknown or unnamed entry fails
        /// the whole device.
        /// </summary>
        private static bool LoadBusInterfaces(List<PersistentSystemModelBusInterface> busInterfaces, ISystemDevice target)
        {
            if (target == null)
            {
                return false;
            }

            if (busInterfaces == null)
            {
                return true;
            }

            for (int i = 0; i < busInterfaces.Count; i++)
            {
                PersistentSystemModelBusInterface busInterface = busInterfaces[i];
                // Entries are matched by name through FindBusInterface, the same Descriptor.Name
                // the writer stores.
                if (busInterface.Name != null)
                {
                    IBusInterface dbi = target.FindBusInterface(busInterface.Name);
                    if
                        (dbi != null)
                    {
                        if (!LoadAttributes(busInterface.Attributes, dbi))
                        {
                            return false;
                        }

                        if (!LoadBusInterfaceFunctions(busInterface.Functions, dbi))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        ShowFileManager.Log.ErrorFormat("BusConnection interface does not exist: {0}", busInterface.Name);
                        return false;
                    }
                }
                else
                {
                    ShowFileManager.Log.Error("Missing bus interface name");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same pattern one level down: each saved function is found on the interface by name and
        /// only its attributes are applied.
        /// </summary>
        private static bool LoadBusInterfaceFunctions(List<PersistentSystemModelBusInterfaceFunction> busInterfaceFunctions,
                                                      IBusInterface target)
        {
            if (target == null)
            {
                return false;
            }

            if (busInterfaceFunctions == null)
            {
                return true;
            }

            for (int i = 0; i < busInterfaceFunctions.Count; i++)
            {
                PersistentSystemModelBusInterfaceFunction busInterfaceFunction = busInterfaceFunctions[i];
                if (busInterfaceFunction.Name != null)
                {
                    IDeviceFunction deviceFunction = target.FindFunction(busInterfaceFunction.Name);
                    if
                        (deviceFunction != null)
                    {
                        if (!LoadAttributes(busInterfaceFunction.Attributes, deviceFunction))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        ShowFileManager.Log.ErrorFormat("Device function with ID '{0}' does not exist", busInterfaceFunction.Name);
                        return false;
                    }
                }
                else
                {
                    ShowFileManager.Log.Error("Missing function name");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Mirrors LoadDevice for buses: type lookup, reuse or creation by GUID, attributes, then
        /// roles. The name is registered without a uniqueness check, and no name is ever suggested
        /// here.
        /// </summary>
        private bool LoadBusConnection(PersistentSystemModelBusConnection busConnection)
        {
            // Type must be non-null before FindBusType, because Dictionary.TryGetValue throws on a
            // null key.
            if
                ((busConnection != null) &&
                 (busConnection.Type != null) &&
                 !(busConnection.ID.Equals(Guid.Empty)))
            {
                IBusType type = FindBusType(busConnection.Type);
                if (type == null)
                {
                    ShowFileManager.Log.ErrorFormat("Unsupported bus (Manufacturer: {0})", busConnection.Type);
                    return false;
                }
                else
                {
                    // An existing GUID means this snapshot, or an overlapping one, was applied
                    // before. The bus is still updated in place and the flag only triggers the
                    // warning in UpdateFromPersistentModel.
                    IBus b = _model.GetBus(busConnection.ID);
                    if (b == null)
                    {
                        b = _model.Create(type, busConnection.ID);
                    }
                    else
                    {
                        // Patch was loaded before (double patch)
                        _patchExist = true;
                    }

                    if (!LoadAttributes(busConnection.Attributes, b))
                    {
                        return false;
                    }
                    if (!LoadBusRoles(busConnection.BusRoles, b))
                    {
                        return false;
                    }

                    // Unlike LoadDevice this calls RegisterNameWithoutCheck even when the name is
                    // null or empty.
                    IUniqueNameComponent uniqueNameComponent = _model.FindUniqueNameComponent(b.Type);
                    if (uniqueNameComponent != null)
                    {
                        uniqueNameComponent.RegisterNameWithoutCheck(b.Name);
                    }

                    return true;
                }
            }
            else
            {
                ShowFileManager.Log.Error("Insufficient information to create bus");
                return false;
            }
        }

        /// <summary>
        /// Matches each saved role to a role the bus type already defines, and fails on an unnamed
        /// or unknown role.
        /// </summary>
        private bool LoadBusRoles(List<PersistentSystemModelBusRole> busRoles, IBus target)
        {
            if
                (target == null)
            {
                return false;
            }

            if (busRoles == null)
            {
                return true;
            }

            for (int i = 0; i < busRoles.Count; i++)
            {
                PersistentSystemModelBusRole busRole = busRoles[i];
                if (busRole.Name != null)
                {
                    IBusRole br = target.FindRole(busRole.Name);
                    if
                        (br != null)
                    {
                        // The nested call logs each bad connection itself; this extra log names
                        // the bus by name and GUID.
                        if (!LoadBusRoleConnections(busRole.Connections, br, target))
                        {
                            ShowFileManager.Log.Error($"Unable to load bus role connections for bus '{target.Name}' with GUID '{target.ID}'");
                            return false;
                        }
                    }
                    else
                    {
                        ShowFileManager.Log.Error("Unknown bus role: " + busRole.Name);
                        return false;
                    }
                }
                else
                {
                    ShowFileManager.Log.Error("Missing role name");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Links device interfaces to a bus role by setting their BusConnection. Devices are found
        /// by GUID in the model, so they must be loaded first.
        /// </summary>
        private bool LoadBusRoleConnections(List<PersistentSystemModelBusRoleConnection> connections, IBusRole target,
                                            IBus parent)
        {
            if (target == null)
            {
                return false;
            }

            if (connections == null)
            {
                return true;
            }

            // Unlike the other helpers this one keeps going after a bad entry and returns false at
            // the end, so every valid connection in the list is still made. For example, with
            // three connections and the second device missing, the first and third are linked and
            // the result is false.
            bool result = true;
            for (int i = 0; i < connections.Count; i++)
            {
                PersistentSystemModelBusRoleConnection connection = connections[i];
                if (
                    (connection.Port != null) &&
                    !connection.Device.Equals(Guid.Empty))
                {
                    ISystemDevice device = _model.GetDevice(connection.Device);
                    if (device != null)
                    {
                        IBusInterface busInterface = device.FindBusInterface(connection.Port);
                        if (busInterface != null)
                        {
                            // Assigning here replaces any previous connection of that interface,
                            // so the last role listing an interface wins.
                            busInterface.BusConnection = target;
                        }
                        else
                        {
                            ShowFileManager.Log.Error( $"Missing device '{connection.Port}' on bus '{parent.Name}' ('{parent.ID}').");
                            result = false;
                        }
                    }
                    else
                    {
                        ShowFileManager.Log.Error($"Missing device GUID '{connection.Device}' on bus '{parent.Name}' ('{parent.ID}').");
                        result = false;
                    }
                }
                else
                {
                    ShowFileManager.Log.Error("Device ID and bus interface name must be given");
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Shared by devices, interfaces, functions and buses through IAttributedElement. Each
        /// attribute is found by identifier and set from its saved text with TryParse.
        /// </summary>
        private static bool LoadAttributes(List<PersistentSystemModelAttribute> attributes,
                                           IAttributedElement target)
        {
            if
                (target == null)
            {
                return false;
            }

            // A null list leaves all attributes at their current values.
            if (attributes == null)
            {
                return true;
            }

            for (int i = 0; i < attributes.Count; i++)
            {
                PersistentSystemModelAttribute attribute = attributes[i];
                if (attribute.Name != null)
                {
                    IAttributeAccessorBase accessor = target.FindAttribute(attribute.Name);
                    if (accessor != null)
                    {
                        // A value the accessor cannot parse fails the owning element; attributes
                        // parsed before it keep their new values.
                        if (!accessor.TryParse(attribute.Value))
                        {
                            ShowFileManager.Log.ErrorFormat("Invalid attribute value: {0}", attribute.Name);
                            return false;
                        }
                    }
                    else
                    {
                        // Names in _obsoleteAttributes are skipped without error so older files
                        // still load; any other unknown name fails.
                        bool found = false;
                        foreach (string obsoleteAttribute in _obsoleteAttributes)
                        {
                            if (obsoleteAttribute == attribute.Name)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            ShowFileManager.Log.ErrorFormat("Unknown attribute: {0}", attribute.Name);
                            return false;
                        }
                    }
                }
                else
                {
                    ShowFileManager.Log.Error("Attribute name missing");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns null for unknown names; callers treat null as an unsupported bus.
        /// </summary>
        private IBusType FindBusType(string name)
        {
            IBusType type;
            if (_busTypes.TryGetValue(name, out type))
            {
                return type;
            }

            return null;
        }

        /// <summary>
        /// Same flow as LoadDevice up to the bus interfaces, but it leaves the device name
        /// untouched: no suggestion and no registration.
        /// </summary>
        private bool UpdateDevice(PersistentSystemModelDevice device)
        {
            if
                ((device != null) &&
                 (device.Type != null) &&
                 (device.Manufacturer != null) &&
                 !(device.ID.Equals(Guid.Empty)))
            {
                ISystemDeviceType type = _model.FindDeviceType(device.Manufacturer, device.Type);
                if (type == null)
                {
                    foreach (string obsoleteType in _obsoleteDeviceTypes)
                    {
                        if (obsoleteType == device.Type)
                        {
                            return true;
                        }
                    }
                    ShowFileManager.Log.ErrorFormat("Unsupported device type (Manufacturer: {0}, Name: {1})", device.Manufacturer, device.Type);
                    return false;
                }
                else
                {
                    var d = _model.GetDevice(device.ID) ?? _model.Create(type, device.ID);

                    if (!LoadAttributes(device.Attributes, d))
                    {
                        return false;
                    }
                    if (!LoadBusInterfaces(device.BusInterfaces, d))
                    {
                        return false;
                    }

                    return true;
                }
            }
            else
            {
                ShowFileManager.Log.Error("Not enough information to create device");
                return false;
            }
        }

        /// <summary>
        /// Applies a bus like LoadBusConnection does, but does not mark a double patch. The bus
        /// name is registered with the name component without a uniqueness check.
        /// </summary>
        private bool UpdateBusConnection(PersistentSystemModelBusConnection busConnection)
        {
            if
                ((busConnection != null) &&
                 (busConnection.Type != null) &&
                 !(busConnection.ID.Equals(Guid.Empty)))
            {
                IBusType type = FindBusType(busConnection.Type);
                if (type == null)
                {
                    ShowFileManager.Log.ErrorFormat("Unsupported bus (Manufacturer: {0})", busConnection.Type);
                    return false;
                }
                else
                {
                    var b = _model.GetBus(busConnection.ID) ?? _model.Create(type, busConnection.ID);

                    if (!LoadAttributes(busConnection.Attributes, b))
                    {
                        return false;
                    }
                    if (!LoadBusRoles(busConnection.BusRoles, b))
                    {
                        return false;
                    }

                    IUniqueNameComponent uniqueNameComponent = _model.FindUniqueNameComponent(b.Type);
                    if (uniqueNameComponent != null)
                    {
                        uniqueNameComponent.RegisterNameWithoutCheck(b.Name);
                    }

                    return true;
                }
            }
            else
            {
                ShowFileManager.Log.Error("Insufficient information to create bus");
                return false;
            }
        }

        /// <summary>
        /// The model every load writes into; it is never replaced after construction.
        /// </summary>
        private readonly ISystemModel _model;
        /// <summary>
        /// Filled once in the constructor and only read afterwards.
        /// </summary>
        private readonly Dictionary<string, IBusType> _busTypes = new Dictionary<string, IBusType>();
        /// <summary>
        /// Device types dropped from the model; compared by exact, case-sensitive match on
        /// device.Type only, not on Manufacturer.
        /// </summary>
        private static readonly string[] _obsoleteDeviceTypes = new[]
        {
            "UdpServer",
            "UdpClient"
        };
        /// <summary>
        /// Attribute names accepted and ignored when the element no longer defines them; compared
        /// by exact, case-sensitive match.
        /// </summary>
        private static readonly string[] _obsoleteAttributes = new[]
        {
            "HasContentModelRelation",
            "Linked To",
            "DMX Receive Length",
            "Initialize relays on show load"
        };

        #endregion
    }
}
