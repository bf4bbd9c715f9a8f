using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Torverex.Content.Model;

namespace SympholightCore.ShowManagement.Persistence.ContentModel
{
    /// <summary>
    /// One design-time content object (sequence, effect, ActionPad element, …) as stored in a
    /// project: its id, the identifier of its type and its properties.
    /// </summary>
    [Serializable]
    public sealed class PersistentContentObject
    {
        [XmlAttribute]
        public Guid ID;

        [XmlAttribute]
        public string Type;

        [XmlArray]
        [XmlArrayItem("Property")]
        public List<PersistentContentObjectProperty> Properties;
    }

    /// <summary>
    /// One property of a content object. A property holds a single value, or a list of key and
    /// value pairs (Keys and Values are parallel).
    /// </summary>
    [Serializable]
    public sealed class PersistentContentObjectProperty : IPersistentContentObjectProperty
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Value { get; set; }

        [XmlArray]
        [XmlArrayItem("Key")]
        public List<string> Keys { get; set; }

        [XmlArray]
        [XmlArrayItem("Value")]
        public List<string> Values { get; set; }
    }
}
