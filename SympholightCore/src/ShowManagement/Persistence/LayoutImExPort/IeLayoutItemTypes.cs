using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.LayoutImExPort
{
    /// <summary>
    /// The item families of a layout, at most one item type per family. An item type is created the
    /// first time its family is asked for.
    /// </summary>
    [Serializable]
    [XmlType("LayoutItemTypes")]
    public class IeLayoutItemTypes : IIeItem, IEnumerable<IeLayoutItemType>, IIeSubList
    {
        private readonly List<IeLayoutItemType> _itemTypes = new List<IeLayoutItemType>();

        public void Dispose()
        {
            foreach (var itemType in _itemTypes)
            {
                itemType?.Dispose();
            }

            _itemTypes.Clear();
            Parent = null;
        }

        [XmlIgnore]
        public string Name => "LayoutItemTypes";

        [XmlIgnore]
        public IIeItem Parent { get; set; }

        [XmlIgnore]
        public int Count => _itemTypes.Count;

        [XmlIgnore]
        public IList<IIeItem> SubList => new List<IIeItem>(_itemTypes);

        /// <summary>
        /// Returns the item type of the family, creating an empty one when the family has none yet.
        /// </summary>
        public IeLayoutItemType GetLayoutItemType(LayoutItemFamily itemFamily)
        {
            var itemType = _itemTypes.FirstOrDefault(t => t != null && t.ItemFamily == itemFamily);
            if (itemType == null)
            {
                itemType = new IeLayoutItemType(this, itemFamily);
                _itemTypes.Add(itemType);
            }
            return itemType;
        }

        /// <summary>
        /// Adds the fixture to the item type of its family.
        /// </summary>
        public void AddLayoutItem(IeLayoutItem layoutItem)
        {
            if (layoutItem == null)
            {
                return;
            }
            GetLayoutItemType(layoutItem.ItemFamily).LayoutItems.Add(layoutItem);
        }

        /// <summary>
        /// Adds the group to the item type of its family.
        /// </summary>
        public void AddLayoutGroup(IeLayoutGroup layoutGroup)
        {
            if (layoutGroup == null)
            {
                return;
            }
            GetLayoutItemType(layoutGroup.ItemFamily).LayoutGroups.Add(layoutGroup);
        }

        /// <summary>
        /// Used by the serializer. An item type of a family that is already present takes the place
        /// of the one there, so a family never appears twice.
        /// </summary>
        public void Add(IeLayoutItemType itemType)
        {
            if (itemType == null)
            {
                return;
            }
            _itemTypes.RemoveAll(t => t != null && t.ItemFamily == itemType.ItemFamily);
            itemType.Parent = this;
            _itemTypes.Add(itemType);
        }

        public void OnDeserialized(IIeItem parent)
        {
            Parent = parent;
            foreach (var itemType in _itemTypes)
            {
                itemType?.OnDeserialized(this);
            }
        }

        /// <summary>
        /// Returns an empty list with the new parent. The item types are not copied.
        /// </summary>
        public IIeItem ShallowCopy(IIeItem parent)
        {
            return new IeLayoutItemTypes
                   {
                       Parent = parent
                   };
        }

        public IEnumerator<IeLayoutItemType> GetEnumerator()
        {
            return _itemTypes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _itemTypes.GetEnumerator();
        }
    }
}
