/*
 * An XML-serialized holder for the device access block cache elements, written as a
 * DeviceAccessBlockCache element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SympholightCore.Cache.DeviceAccessBlock
{
    [Serializable]
    [XmlType("DeviceAccessBlockCache")]
    public class DeviceAccessBlockPersistentCacheInstance : PersistentCacheInstance
    {
        /// <summary>
        /// Each element becomes a DeviceAccessBlock child of DeviceAccessBlocks.
        /// </summary>
        [XmlArray("DeviceAccessBlocks"), XmlArrayItem("DeviceAccessBlock")]
        public List<DeviceAccessBlockPersistentCacheElement> PersistentCacheDataCacheElements;
    }
}
