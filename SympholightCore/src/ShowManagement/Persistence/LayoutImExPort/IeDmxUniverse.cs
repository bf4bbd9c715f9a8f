/*
 * Holds one universe entry with its name, number, Guid and channel count written as XML
 * attributes. Its Parent back-reference is set by OnDeserialized and cleared by Dispose.
 */
using System;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.LayoutImExPort
{
    [Serializable]
    [XmlType("DmxUniverse")]
    public class IeDmxUniverse : IIeItem, IDisposable
    {
        /// <summary>
        /// Defaults are no parent, an empty name, Guid.Empty, UniverseNo -1 and ChannelCount 0.
        /// </summary>
        public IeDmxUniverse() : this(null, string.Empty, Guid.Empty, -1, 0) { }

        public IeDmxUniverse(IIeItem parent, string name, Guid id, int universeNo, int channelCount)
        {
            Parent = parent;
            Name = name;
            Id = id;
            UniverseNo = universeNo;
            ChannelCount = channelCount;
        }

        public void Dispose()
        {
            Parent = null;
        }

        [XmlIgnore]
        public IIeItem Parent { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public int UniverseNo { get; set; }

        [XmlAttribute]
        public Guid Id { get; set; }

        [XmlAttribute]
        public int ChannelCount { get; set; }

        public void OnDeserialized(IIeItem parent)
        {
            Parent = parent;
        }

        /// <summary>
        /// Copies all four attributes into a new universe under the given parent.
        /// </summary>
        public IIeItem ShallowCopy(IIeItem parent)
        {
            return new IeDmxUniverse(parent, Name, Id, UniverseNo, ChannelCount);
        }
    }
}
