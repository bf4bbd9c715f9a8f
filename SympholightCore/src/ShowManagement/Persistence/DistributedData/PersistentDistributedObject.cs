/*
 * Provides XML-serializable records for a named, versioned repository of objects. Each object
 * stores an identifier, a type and a properties string as attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.DistributedData
{
    [Serializable]
    public sealed class PersistentDistributedObject
    {
        [XmlAttribute]
        public string Identifier;

        [XmlAttribute]
        public string Type;

        /// <summary>
        /// Held in a single XML attribute, so any structured data must be encoded into one string.
        /// </summary>
        [XmlAttribute]
        public string Properties;
    }

    [Serializable]
    public sealed class PersistentDistributedRepository
    {
        [XmlAttribute]
        public string Name;

        [XmlAttribute]
        public int Version;

        [XmlArray]
        [XmlArrayItem("Object")]
        public List<PersistentDistributedObject> Objects;
    }
}
