using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SympholightCore.Cache.DeviceAccessBlock
{
    /// <summary>
    /// The key is an XML attribute; the two lists become child elements.
    /// </summary>
    [Serializable]
    public class DeviceAccessBlockPersistentCacheElement
    {
        // Key: Guid of the reader value block, which is used as global identifier for one instance over
        // workflow runs.
        [XmlAttribute]
        public Guid Key;

        /// <summary>
        /// Paired by index with Values; entries whose counts differ are skipped on load.
        /// </summary>
        public List<string> ValueNames;

        // Cached values for all valueNames
        public List<string> Values;
    }
}
