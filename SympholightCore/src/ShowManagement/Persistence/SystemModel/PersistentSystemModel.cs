/*
 * Defines the XML shape of the saved topology for XmlSerializer: a root with the bus lock flag and
 * two lists, devices and bus connections. Devices hold attributes and bus interfaces with
 * functions; buses hold attributes and roles whose connections refer to devices by GUID and
 * interface name. The types hold only public fields with no logic: the writer fills them, and the
 * reader checks and applies them.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Torverex.Contracts.Internal.ShowManagement.Persistence;

namespace SympholightCore.ShowManagement.Persistence.SystemModel
{
    [Serializable]
    public sealed class PersistentSystemModel : PersistentModel
    {
        #region IPersistentModel Members

        /// <summary>
        /// Fixed description of this model kind; it does not depend on the content.
        /// </summary>
        public override String ModelDescription
        {
            get { return "Topology"; }
        }

        #endregion

        /// <summary>
        /// Written as an XML attribute on the root and copied straight onto the model's
        /// BussesLocked when read.
        /// </summary>
        [XmlAttribute]
        public Boolean BussesLocked;

        /// <summary>
        /// The XmlArrayItem names set the child element names, so renaming them changes the file
        /// format and older files would no longer match.
        /// </summary>
        [XmlArray]
        [XmlArrayItem("Device")]
        public List<PersistentSystemModelDevice> Devices;

        [XmlArray]
        [XmlArrayItem("BusConnection")]
        public List<PersistentSystemModelBusConnection> BusConnections;
    }

    #region Devices

    /// <summary>
    /// One saved device: GUID, type name and manufacturer identify it, and the lists carry only
    /// settings.
    /// </summary>
    [Serializable]
    public sealed class PersistentSystemModelDevice
    {
        /// <summary>
        /// The reader rejects Guid.Empty, so an entry without this attribute cannot be loaded.
        /// </summary>
        [XmlAttribute]
        public Guid ID;

        [XmlAttribute]
        public String Type;

        [XmlAttribute]
        public String Manufacturer;

        [XmlArray]
        [XmlArrayItem("Attribute")]
        public List<PersistentSystemModelAttribute> Attributes;

        [XmlArray]
        [XmlArrayItem("BusInterface")]
        public List<PersistentSystemModelBusInterface> BusInterfaces;
    }

    #endregion

    #region BusConnections

    #region BusConnections

    /// <summary>
    /// A bus has no manufacturer; Type alone is the key into the reader's bus-type lookup.
    /// </summary>
    [Serializable]
    public sealed class PersistentSystemModelBusConnection
    {
        [XmlAttribute]
        public Guid ID;

        [XmlAttribute]
        public String Type;

        [XmlArray]
        [XmlArrayItem("Attribute")]
        public List<PersistentSystemModelAttribute> Attributes;

        [XmlArray]
        [XmlArrayItem("Role")]
        public List<PersistentSystemModelBusRole> BusRoles;
    }

    #endregion

    #region Bus Roles

    /// <summary>
    /// Name must match a role defined by the bus type; connections list the interfaces attached to
    /// it.
    /// </summary>
    [Serializable]
    public sealed class PersistentSystemModelBusRole
    {
        [XmlAttribute]
        public String Name;

        [XmlArray]
        [XmlArrayItem("Connection")]
        public List<PersistentSystemModelBusRoleConnection> Connections;
    }

    #endregion

    #region Bus Role Connections

    /// <summary>
    /// Device is the GUID of a saved device and Port the name of one of its bus interfaces.
    /// </summary>
    [Serializable]
    public sealed class PersistentSystemModelBusRoleConnection
    {
        [XmlAttribute]
        public Guid Device;

        [XmlAttribute]
        public String Port;
    }

    #endregion

    #endregion
    #region BusInterface

    /// <summary>
    /// Interface settings saved by name; the interface itself comes from the device type.
    /// </summary>
    [Serializable]
    public sealed class PersistentSystemModelBusInterface
    {
        [XmlAttribute]
        public String Name;

        [XmlArray]
        [XmlArrayItem("Attribute")]
        public List<PersistentSystemModelAttribute> Attributes;

        [XmlArray]
        [XmlArrayItem("Function")]
        public List<PersistentSystemModelBusInterfaceFunction> Functions;
    }

    #region BusInterfaceFunction

    /// <summary>
    /// Function settings saved by name within their interface.
    /// </summary>
    [Serializable]
    public sealed class PersistentSystemModelBusInterfaceFunction
    {
        [XmlAttribute]
        public String Name;

        [XmlArray]
        [XmlArrayItem("Attribute")]
        public List<PersistentSystemModelAttribute> Attributes;
    }

    #endregion

    #endregion

    #region Attribute

    /// <summary>
    /// Name is the attribute identifier and Value its text; Value is null when the attribute had no
    /// text.
    /// </summary>
    [Serializable]
    public sealed class PersistentSystemModelAttribute
    {
        [XmlAttribute]
        public String Name;

        [XmlAttribute]
        public String Value;
    }

    #endregion
}
