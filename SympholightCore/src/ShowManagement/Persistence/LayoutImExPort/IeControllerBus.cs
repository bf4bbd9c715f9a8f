/*
 * Represents one controller bus for import/export. Only Id is serialized; Name is fixed at
 * construction, and Parent is restored through OnDeserialized or the owning bus list.
 */
using System;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.LayoutImExPort
{
    [Serializable]
    [XmlType("Bus")]
    public class IeControllerBus : IIeItem
    {
        public IeControllerBus()
            : this(null, string.Empty, Guid.Empty)
        {
        }

        public IeControllerBus(IIeItem parent, string name, Guid id)
        {
            Parent = parent;
            Name = name;
            Id = id;
        }

        public void Dispose()
        {
            Parent = null;
        }

        /// <summary>
        /// Ignored by the serializer and get-only, so a bus read from XML keeps the empty Name set
        /// by the parameterless constructor.
        /// </summary>
        [XmlIgnore]
        public string Name { get; }

        [XmlIgnore]
        public IIeItem Parent { get; set; }

        [XmlAttribute]
        public Guid Id { get; set; }

        public virtual void OnDeserialized(IIeItem parent)
        {
            Parent = parent;
        }

        public virtual IIeItem ShallowCopy(IIeItem parent)
        {
            return new IeControllerBus(parent, Name, Id);
        }
    }
}
