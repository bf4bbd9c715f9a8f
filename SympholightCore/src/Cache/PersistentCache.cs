/*
 * Defines the XML document that cache files are stored as: a version number plus a list of
 * polymorphic cache instances, read and written with XmlSerializer. The XmlInclude attributes tell
 * the serializer which derived instance types may appear in that list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using SympholightCore.Cache.ValueBlock;

namespace SympholightCore.Cache
{
    [Serializable]
    [XmlRoot("PersistentCache")]
    [XmlInclude(typeof(ValueBlockPersistentCacheInstance))]
    public sealed class PersistentCache
    {
        [XmlAttribute("Version")]
        public int Version;

        [XmlArray("CacheInstances")]
        [XmlArrayItem("CacheInstance")]
        public List<PersistentCacheInstance> CacheInstances;


        public static PersistentCache FromXml(Stream xmlStream)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(PersistentCache));
            // CheckCharacters is turned off so that characters invalid in XML do not abort reading
            // a saved file.
            using (XmlReader xmlReader = XmlReader.Create(xmlStream, new XmlReaderSettings { CheckCharacters = false }))
            {
                return (PersistentCache)serializer.Deserialize(xmlReader);
            }
        }

        /// <summary>
        /// Any attributes and elements captured on load are dropped from each instance before
        /// serializing, so they are not written back out.
        /// </summary>
        public void SaveToXml(Stream xmlStream)
        {
            // Clear Objects, because they cannot be serialized at all ...
            if (CacheInstances != null)
            {
                for (int i = 0; i < CacheInstances.Count; i++)
                {
                    CacheInstances[i].UnknownAttributes = null;
                    CacheInstances[i].UnknownElements = null;
                }
            }

            XmlSerializer serializer = new XmlSerializer(typeof(PersistentCache));
            serializer.Serialize(xmlStream, this);
        }

    }
}
