/*
 * One Streaming ACN universe mapping, stored as XML attributes: the universe number, a universe
 * Guid, the destination IP as text (absent for none), and a credit flag.
 */
using System;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.EDmx
{
    [Serializable]
    public sealed class PersistentStreamingAcnUniverseConfiguration
    {
        [XmlAttribute]
        public int StreamingAcnUniverse;
        [XmlAttribute]
        public Guid UniverseId;
        [XmlAttribute]
        public string Destination;
        [XmlAttribute]
        public bool UseCredit;
    }
}
