/*
 * Abstract base for one serialized cache instance. It carries its own version attribute, plus
 * catch-all arrays that XmlSerializer fills with attributes and elements that no mapped member
 * matches.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using SympholightCore.Cache.DeviceAccessBlock;
using SympholightCore.Cache.ValueBlock;

namespace SympholightCore.Cache
{
    [Serializable]
    [XmlInclude(typeof(ValueBlockPersistentCacheInstance))]
    [XmlInclude(typeof(DeviceAccessBlockPersistentCacheInstance))]
    public abstract class PersistentCacheInstance
    {
        protected PersistentCacheInstance()
        {
        }

        [XmlAnyAttribute]
        public XmlAttribute[] UnknownAttributes;

        [XmlAnyElement]
        public XmlElement[] UnknownElements;

        [XmlAttribute]
        public int Version;
    }
}
