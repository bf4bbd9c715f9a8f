using System;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.LayoutImExPort
{
    /// <summary>
    /// One item family of a layout: its wildcard group (name, id and effect frame), its fixtures
    /// and its layout groups.
    /// </summary>
    [Serializable]
    [XmlType("LayoutItemType")]
    public class IeLayoutItemType : IIeItem
    {
        private IeLayoutItems _layoutItems;
        private IeLayoutGroups _layoutGroups;

        public IeLayoutItemType() : this(null, LayoutItemFamily.None)
        {
        }

        /// <summary>
        /// Creates empty fixture and group lists already linked to this item type.
        /// </summary>
        public IeLayoutItemType(IIeItem parent, LayoutItemFamily itemFamily)
        {
            Parent = parent;
            Name = string.Empty;
            LayoutItems = new IeLayoutItems();
            LayoutGroups = new IeLayoutGroups();
            ItemFamily = itemFamily;
        }

        public void Dispose()
        {
            LayoutItems?.Dispose();
            LayoutGroups?.Dispose();
            Parent = null;
        }

        [XmlIgnore]
        public IIeItem Parent { get; set; }

        /// <summary>
        /// Setting the family passes it on to the fixture and group lists.
        /// </summary>
        [XmlAttribute]
        public LayoutItemFamily ItemFamily
        {
            get => _itemFamily;
            set
            {
                _itemFamily = value;
                if (_layoutItems != null)
                {
                    _layoutItems.ItemFamily = value;
                }
                if (_layoutGroups != null)
                {
                    _layoutGroups.ItemFamily = value;
                }
            }
        }
        private LayoutItemFamily _itemFamily;

        /// <summary>
        /// Name of the wildcard group of the family.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Id of the wildcard group of the family.
        /// </summary>
        [XmlAttribute]
        public Guid Id { get; set; }

        [XmlAttribute]
        public bool IsEffectFrameAutoSize { get; set; }

        [XmlAttribute]
        public double EffectFramePosX { get; set; }

        [XmlAttribute]
        public double EffectFramePosY { get; set; }

        [XmlAttribute]
        public double EffectFramePosZ { get; set; }

        [XmlAttribute]
        public double EffectFrameSizeX { get; set; }

        [XmlAttribute]
        public double EffectFrameSizeY { get; set; }

        [XmlAttribute]
        public double EffectFrameSizeZ { get; set; }

        [XmlAttribute]
        public double EffectFrameRotX { get; set; }

        [XmlAttribute]
        public double EffectFrameRotY { get; set; }

        [XmlAttribute]
        public double EffectFrameRotZ { get; set; }

        [XmlArray("LayoutItems")]
        public IeLayoutItems LayoutItems
        {
            get => _layoutItems;
            set
            {
                _layoutItems = value;
                if (_layoutItems != null)
                {
                    _layoutItems.Parent = this;
                    _layoutItems.ItemFamily = _itemFamily;
                }
            }
        }

        [XmlArray("LayoutGroups")]
        public IeLayoutGroups LayoutGroups
        {
            get => _layoutGroups;
            set
            {
                _layoutGroups = value;
                if (_layoutGroups != null)
                {
                    _layoutGroups.Parent = this;
                    _layoutGroups.ItemFamily = _itemFamily;
                }
            }
        }

        /// <summary>
        /// Returns the first layout group with the given name, or null.
        /// </summary>
        public IeLayoutGroup GetLayoutGroupByName(string name)
        {
            return LayoutGroups?.GetLayoutGroupByName(name);
        }

        /// <summary>
        /// The fixtures are restored before the groups, so the groups' links find their fixtures.
        /// Both lists must be non-null, or this throws.
        /// </summary>
        public void OnDeserialized(IIeItem parent)
        {
            Parent = parent;
            LayoutItems.ItemFamily = ItemFamily;
            LayoutGroups.ItemFamily = ItemFamily;
            LayoutItems.OnDeserialized(this);
            LayoutGroups.OnDeserialized(this);
        }

        /// <summary>
        /// The copy keeps the family and the wildcard group settings and gets new empty lists.
        /// </summary>
        public IIeItem ShallowCopy(IIeItem parent)
        {
            return new IeLayoutItemType(parent, ItemFamily)
                   {
                       Name = Name,
                       Id = Id,
                       IsEffectFrameAutoSize = IsEffectFrameAutoSize,
                       EffectFramePosX = EffectFramePosX,
                       EffectFramePosY = EffectFramePosY,
                       EffectFramePosZ = EffectFramePosZ,
                       EffectFrameSizeX = EffectFrameSizeX,
                       EffectFrameSizeY = EffectFrameSizeY,
                       EffectFrameSizeZ = EffectFrameSizeZ,
                       EffectFrameRotX = EffectFrameRotX,
                       EffectFrameRotY = EffectFrameRotY,
                       EffectFrameRotZ = EffectFrameRotZ
                   };
        }
    }
}
