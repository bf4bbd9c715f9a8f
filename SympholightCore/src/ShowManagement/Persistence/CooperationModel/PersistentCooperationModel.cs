/*
 * Describes cooperating devices for XML persistence. The model holds a list of devices, each
 * identified by two GUIDs and a name. Each device carries a list of affinities that have a
 * priority and an identifier, and these are stored polymorphically.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.CooperationModel
{
    /// <summary>
    /// The XmlInclude attributes register both subclasses, so the serializer can write and read
    /// affinity entries by their concrete type; any new subclass needs its own XmlInclude here.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(PersistentDeviceAffinity))]
    [XmlInclude(typeof(PersistentFeatureAffinity))]
    public abstract class PersistentCooperationAffinity
    {
        [XmlAttribute]
        public uint Priority;

        [XmlAttribute]
        public string Identifier;
    }

    [Serializable]
    public sealed class PersistentCooperationDevice
    {
        [XmlAttribute] 
        public Guid HardwareId;

        [XmlAttribute] 
        public Guid Guid;

        [XmlAttribute] 
        public string Name;

        /// <summary>
        /// The list is typed by the abstract base, so XmlSerializer marks each Affinity element
        /// with its concrete type.
        /// </summary>
        [XmlArray]
        [XmlArrayItem("Affinity")]
        public List<PersistentCooperationAffinity> Affinities;
    }

    [Serializable]
    public sealed class PersistentCooperationModel : PersistentModel
    {
        public override string ModelDescription
        {
            get { return "Sympholight Cooperation"; }
        }

        [XmlArray]
        [XmlArrayItem("Device")]
        public List<PersistentCooperationDevice> Devices;
    }

    /// <summary>
    /// Adds no members; only its type distinguishes it from a feature affinity.
    /// </summary>
    [Serializable]
    public sealed class PersistentDeviceAffinity : PersistentCooperationAffinity
    {
    }

    [Serializable]
    public sealed class PersistentFeatureAffinity : PersistentCooperationAffinity
    {
    }
}
