using System;
using System.Xml.Serialization;

namespace SympholightCore.Cache.ValueBlock
{
    /// <summary>
    /// The three fields are XML attributes, so Value must hold the whole value as one string.
    /// </summary>
    [Serializable]
    public class ValueBlockPersistentCacheElement
    {
        // Key: Guid of the value block, which is used as global identifier for one instance over
        // workflow runs.
        [XmlAttribute]
        public Guid Key;

        // Value as string
        [XmlAttribute]
        public string Value;

        // To determine which type it is
        [XmlAttribute]
        public string ValueType;
    }
}
