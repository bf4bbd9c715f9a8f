using System;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.LayoutImExPort
{
    /// <summary>
    /// Membership of a fixture in a layout group. Only the fixture id is written; after loading,
    /// the link to the fixture of the same item family is restored from that id.
    /// </summary>
    [Serializable]
    [XmlType("LinkedLayoutItem")]
    public class IeLinkedLayoutItem : IIeItem
    {
        public IeLinkedLayoutItem() : this(null, Guid.Empty)
        {
        }

        public IeLinkedLayoutItem(IIeItem parent, Guid id)
        {
            Parent = parent;
            Id = id;
        }

        /// <summary>
        /// Takes its id from the linked fixture.
        /// </summary>
        public IeLinkedLayoutItem(IIeItem parent, IeLayoutItem layoutItem) : this(parent, layoutItem?.Id ?? Guid.Empty)
        {
            LayoutItem = layoutItem;
        }

        public void Dispose()
        {
            LayoutItem = null;
            Parent = null;
        }

        [XmlIgnore]
        public IIeItem Parent { get; set; }

        [XmlIgnore]
        public string Name => LayoutItem?.Name;

        /// <summary>
        /// The id of the linked fixture.
        /// </summary>
        [XmlAttribute]
        public Guid Id { get; set; }

        /// <summary>
        /// The linked fixture; set only while the program runs.
        /// </summary>
        [XmlIgnore]
        public IeLayoutItem LayoutItem { get; set; }

        public void OnDeserialized(IIeItem parent)
        {
            Parent = parent;
        }

        /// <summary>
        /// The copy keeps the id but not the link to the fixture.
        /// </summary>
        public IIeItem ShallowCopy(IIeItem parent)
        {
            return new IeLinkedLayoutItem(parent, Id);
        }
    }
}
