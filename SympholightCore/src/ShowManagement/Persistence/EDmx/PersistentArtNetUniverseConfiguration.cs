/*
 * One Art-Net universe mapping, stored as XML attributes: the Art-Net universe number, a universe
 * Guid, the destination IP as text, and a credit flag.
 */
using System;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.EDmx
{
    [Serializable]
    public sealed class PersistentArtNetUniverseConfiguration
    {
        [XmlAttribute]
        public int ArtNetUniverse;
        [XmlAttribute]
        public Guid UniverseId;
        [XmlAttribute]
        public string Destination;
        [XmlAttribute]
        public bool UseCredit;
    }
}
