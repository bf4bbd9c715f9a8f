/*
 * An XML-serialized holder for the value block cache entries, written as a ValueBlockCache
 * element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SympholightCore.Cache.ValueBlock
{
    [Serializable]
    [XmlType("ValueBlockCache")]
    public class ValueBlockPersistentCacheInstance : PersistentCacheInstance
    {
        /// <summary>
        /// The entries appear as ValueBlock children of ValueBlocks.
        /// </summary>
        [XmlArray("ValueBlocks"), XmlArrayItem("ValueBlock")]
        public List<ValueBlockPersistentCacheElement> PersistentCacheDataCacheElements;
    }
}
