using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.RdmModel
{
    /// <summary>
    /// The RDM devices of a show with the parameter priorities set on them.
    /// </summary>
    [Serializable]
    public sealed class PersistentRdmModel : PersistentModel
    {
        [XmlArray]
        [XmlArrayItem("Device")]
        public List<PersistentRdmDevice> Devices;

        /// <summary>
        /// Fixed description for this persisted model.
        /// </summary>
        public override string ModelDescription => "RDM";
    }

    /// <summary>
    /// One stored RDM device (root device or sub-device).
    /// </summary>
    [Serializable]
    public sealed class PersistentRdmDevice
    {
        [XmlAttribute]
        public ushort ManufacturerId;
        [XmlAttribute]
        public uint DeviceId;
        [XmlAttribute]
        public ushort SubDeviceIndex;

        [XmlArray]
        [XmlArrayItem("Priority")]
        public List<PersistentRdmPrioritySetting> PrioritySettings;
    }

    /// <summary>
    /// The priority of one RDM element of a device.
    /// </summary>
    [Serializable]
    public sealed class PersistentRdmPrioritySetting
    {
        [XmlAttribute]
        public string RdmElementIdentifier;
        [XmlAttribute]
        public byte Priority;
    }
}
