/*
 * Turns the live system model into the serializable PersistentSystemModel tree, the reverse of
 * what PersistentModelReader reads. SaveToPersistentModel snapshots everything; the public static
 * SaveDevices and SaveBusses can also serialize a chosen subset. Each level builds a new list from
 * the model's collections, names elements by the same descriptor names the reader looks up, and
 * keeps only XML-legal characters in attribute values. Bus interfaces and functions with nothing
 * worth saving are left out, and the reader then leaves them as the model defines them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;

namespace SympholightCore.ShowManagement.Persistence.SystemModel
{
    public sealed class PersistentModelWriter : IPersistentModelWriter
    {
        /// <summary>
        /// Written into every snapshot; the reader refuses any other value, so the two constants
        /// must change together.
        /// </summary>
        public const int PersistentModelVersion = 7;

        public PersistentModelWriter(ISystemModel model)
        {
            _model = model;
        }

        public Type GetEditableModelType()
        {
            return typeof(Torverex.Devices.Configuration.SystemModel);
        }

        public Type GetPersistentModelType()
        {
            return typeof(PersistentSystemModel);
        }

        public int GetPersistentModelVersion()
        {
            return PersistentModelVersion;
        }

        /// <summary>
        /// Devices and buses are saved as two separate lists; buses point to devices only by GUID
        /// in their role connections.
        /// </summary>
        public IPersistentModel SaveToPersistentModel()
        {
            return new PersistentSystemModel
                   {
                       Version = PersistentModelVersion,
                       BussesLocked = _model.BussesLocked,
                       Devices = SaveDevices(),
                       BusConnections = SaveBusses()
                   };
        }

        /// <summary>
        /// Type is saved as name plus manufacturer because the reader finds the device type by that
        /// pair.
        /// </summary>
        public static List<PersistentSystemModelDevice> SaveDevices(IList<ISystemDevice> devicesToSave)
        {
            List<PersistentSystemModelDevice> result = new List<PersistentSystemModelDevice>();
            for (int i = 0; i < devicesToSave.Count; i++)
            {
                ISystemDevice device = devicesToSave[i];
                result.Add(new PersistentSystemModelDevice
                           {
                               ID = device.ID,
                               Type = device.Type.Name,
                               Manufacturer = device.Type.Manufacturer,
                               Attributes = SaveAttributes(device),
                               BusInterfaces = SaveBusInterfaces(device)
                           });
            }
            return result;
        }
       
        /// <summary>
        /// A null bus keeps a null entry in its place, so the output has the same count and order
        /// as the input.
        /// </summary>
        public static List<PersistentSystemModelBusConnection> SaveBusses(IList<IBus> bussesToSave)
        {
            List<PersistentSystemModelBusConnection> result = new List<PersistentSystemModelBusConnection>();
            for (int i = 0; i < bussesToSave.Count; i++)
            {
                IBus bus = bussesToSave[i];

                if (bus == null)
                {
                    result.Add(null);
                    continue;
                }
                result.Add(new PersistentSystemModelBusConnection
                           {
                               ID = bus.ID,
                               Type = bus.Type.Name,
                               Attributes = SaveAttributes(bus),
                               BusRoles = SaveBusRoles(bus)
                           });
            }
            return result;
        }

        #region Private Implementation

        private List<PersistentSystemModelDevice> SaveDevices()
        {
            ISystemModel model = _model;
            return SaveDevices(model.Devices);
        }

        /// <summary>
        /// Returns an empty list rather than null for a null device, so the Devices entries always
        /// carry an interfaces list.
        /// </summary>
        private static List<PersistentSystemModelBusInterface> SaveBusInterfaces(ISystemDevice device)
        {
            List<PersistentSystemModelBusInterface> result = new List<PersistentSystemModelBusInterface>();
            if (device != null)
            {
                for (int i = 0; i < device.BusInterfaces.Count; i++)
                {
                    IBusInterface busInterface = device.BusInterfaces[i];

                    // An interface is skipped only when it has no attributes at all and none of
                    // its functions has an attribute with text. For example, zero attributes and
                    // functions whose attributes are all null gives no entry.
                    if ((busInterface.Attributes.Count <= 0) &&
                        (!busInterface.Functions.Any(f => f.Attributes.Any(a => a.TextValue != null))))
                    {
                        continue;
                    }

                    result.Add(new PersistentSystemModelBusInterface
                               {
                                   Name = busInterface.Descriptor.Name,
                                   Attributes = SaveAttributes(busInterface),
                                   Functions = SaveBusInterfaceFunctions(busInterface)
                               });
                }
            }

            return result;
        }

        /// <summary>
        /// The function filter repeats the check used in SaveBusInterfaces, so each saved interface
        /// lists only the functions that have some text.
        /// </summary>
        private static List<PersistentSystemModelBusInterfaceFunction> SaveBusInterfaceFunctions(IBusInterface busInterface)
        {
            List<PersistentSystemModelBusInterfaceFunction> result = new List<PersistentSystemModelBusInterfaceFunction>();
            if (busInterface != null)
            {
                for (int i = 0; i < busInterface.Functions.Count; i++)
                {
                    IDeviceFunction busInterfaceFunction = busInterface.Functions[i];
                    // Write only if attributes are present
                    if (busInterfaceFunction.Attributes.Any(attribute => attribute.TextValue != null))
                    {
                        result.Add(new PersistentSystemModelBusInterfaceFunction
                                   {
                                       Name = busInterfaceFunction.Descriptor.Name,
                                       Attributes = SaveAttributes(busInterfaceFunction)
                                   });
                    }
                }
            }
            return result;
        }

        private List<PersistentSystemModelBusConnection> SaveBusses()
        {
            return SaveBusses(_model.Busses);
        }

        /// <summary>
        /// Saves every role, even one with no connections; the reader matches roles by this
        /// Description.Name.
        /// </summary>
        private static List<PersistentSystemModelBusRole> SaveBusRoles(IBus bus)
        {
            List<PersistentSystemModelBusRole> result = new List<PersistentSystemModelBusRole>();
            for (int i = 0; i < bus.Roles.Count; i++)
            {
                IBusRole busRole = bus.Roles[i];
                result.Add(new PersistentSystemModelBusRole
                           {
                               Name = busRole.Description.Name,
                               Connections = SaveBusRoleConnections(busRole)
                           });
            }
            return result;
        }

        /// <summary>
        /// Each entry pairs the owning device's GUID with the interface name; the reader uses both
        /// to find the interface again and set its BusConnection.
        /// </summary>
        private static List<PersistentSystemModelBusRoleConnection> SaveBusRoleConnections(IBusRole busRole)
        {
            List<PersistentSystemModelBusRoleConnection> result = new List<PersistentSystemModelBusRoleConnection>();
            foreach (IBusInterface busRoleConnection in busRole.Devices)
            {
                result.Add(new PersistentSystemModelBusRoleConnection
                           {
                               Device = busRoleConnection.Device.ID,
                               Port = busRoleConnection.Descriptor.Name
                           });
            }
            return result;
        }

        /// <summary>
        /// Saves every attribute, including those whose text is null. Attributes are keyed by
        /// Descriptor.Identifier, which the reader passes to FindAttribute.
        /// </summary>
        private static List<PersistentSystemModelAttribute> SaveAttributes(IAttributedElement element)
        {
            List<PersistentSystemModelAttribute> result = new List<PersistentSystemModelAttribute>();
            if (element != null)
            {
                for (int i = 0; i < element.Attributes.Count; i++)
                {
                    IAttributeAccessorBase attribute = element.Attributes[i];
                    result.Add(new PersistentSystemModelAttribute
                               {
                                   Name = attribute.Descriptor.Identifier,
                                   Value = EscapeStringFast(attribute.TextValue)
                               });
                }
            }
            return result;
        }
        private static string EscapeStringFast(string str)
        {
            if (str == null)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < str.Length; i++)
            {
                var current = str[i];
                if (XmlConvert.IsXmlChar(current))
                {
                    sb.Append(current);
                }
            }

            return sb.ToString();
        }

        private readonly ISystemModel _model;

        #endregion
    }
}
