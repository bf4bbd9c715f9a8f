/*
 * Models a list of keyed values. KeyValuesRoot wraps a KeyValues element, and each KeyValue child
 * names a key. Each KeyValue's repeated Value children carry index, value, setCount and
 * clientIdentifier attributes.
 */
using System;
using System.Xml.Serialization;

namespace SympholightCore.Http.Soap
{
    [Serializable]
    public class KeyValuesRoot
    {
        [XmlElement(ElementName = "KeyValues")]
        public KeyValuesElement KeyValues { get; set; }
    }

    [Serializable]
    public class KeyValuesElement
    {
        [XmlElement(ElementName = "KeyValue")]
        public KeyValueElement[] KeyValue { get; set; }
    }

    [Serializable]
    public class KeyValueElement
    {
        [XmlAttribute(AttributeName = "name")]
        public String Name { get; set; }

        [XmlElement(ElementName = "Value")]
        public KeyValueEntry[] Value { get; set; }
    }

    [Serializable]
    public class KeyValueEntry
    {
        /// <summary>
        /// Only index is typed as an integer, so a non-numeric index makes deserialization fail.
        /// setCount and the other attributes stay strings, and nothing here checks them.
        /// </summary>
        [XmlAttribute(AttributeName = "index")]
        public Int32 Index { get; set; }

        [XmlAttribute(AttributeName = "value")]
        public String Value { get; set; }

        [XmlAttribute(AttributeName = "setCount")]
        public String SetCount { get; set; }

        [XmlAttribute(AttributeName = "clientIdentifier")]
        public String ClientIdentifier { get; set; }
    }
}
