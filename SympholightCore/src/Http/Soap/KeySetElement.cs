/*
 * Models a key list: KeySetRoot wraps a KeySet element, whose repeated Key children each name one
 * key through a name attribute.
 */
using System;
using System.Xml.Serialization;

namespace SympholightCore.Http.Soap
{
    [Serializable]
    public class KeySetRoot
    {
        [XmlElement(ElementName = "KeySet")]
        public KeySetElement KeySet { get; set; }
    }

    [Serializable]
    public class KeySetElement
    {
        [XmlElement(ElementName = "Key")]
        public KeySetKey[] Keys { get; set; }
    }

    [Serializable]
    public class KeySetKey
    {
        [XmlAttribute(AttributeName = "name")]
        public String Name { get; set; }
    }
}
