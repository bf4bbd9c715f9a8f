using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.LayoutImExPort
{
    /// <summary>
    /// The fixtures linked to one layout group. A linked item that arrives without its fixture is
    /// linked to the fixture of the same id in the group's item type, once the group belongs to one.
    /// </summary>
    [Serializable]
    [XmlType("LinkedLayoutItems")]
    public class IeLinkedLayoutItems : IIeItem, IList<IeLinkedLayoutItem>, IIeSubList
    {
        private readonly IList<IeLinkedLayoutItem> _items = new List<IeLinkedLayoutItem>();

        public IeLinkedLayoutItems() : this(null, LayoutItemFamily.None)
        {
        }

        public IeLinkedLayoutItems(IIeItem parent, LayoutItemFamily itemFamily)
        {
            Parent = parent;
            ItemFamily = itemFamily;
        }

        public void Dispose()
        {
            foreach (var item in _items)
            {
                item?.Dispose();
            }

            _items.Clear();
            Parent = null;
        }

        [XmlIgnore]
        public string Name => "LinkedLayoutItems";

        [XmlIgnore]
        public IIeItem Parent { get; set; }

        [XmlIgnore]
        public LayoutItemFamily ItemFamily { get; set; }

        [XmlIgnore]
        public int Count => _items.Count;

        [XmlIgnore]
        public bool IsReadOnly => _items.IsReadOnly;

        [XmlIgnore]
        public IList<IIeItem> SubList => new List<IIeItem>(_items);

        public IeLinkedLayoutItem this[int index]
        {
            get => _items[index];
            set
            {
                if (value != null)
                {
                    value.Parent = this;
                    Link(value);
                }

                var old = _items[index];
                if (old != null && !ReferenceEquals(old, value))
                {
                    old.Parent = null;
                }

                _items[index] = value;
            }
        }

        /// <summary>
        /// The family is taken over from the group before the items are linked again.
        /// </summary>
        public void OnDeserialized(IIeItem parent)
        {
            Parent = parent;
            if (parent is IeLayoutGroup group)
            {
                ItemFamily = group.ItemFamily;
            }

            foreach (var item in _items)
            {
                if (item == null)
                {
                    continue;
                }
                item.OnDeserialized(this);
                Link(item);
            }
        }

        /// <summary>
        /// Returns an empty list with the new parent. The linked items are not copied.
        /// </summary>
        public IIeItem ShallowCopy(IIeItem parent)
        {
            return new IeLinkedLayoutItems(parent, ItemFamily);
        }

        public IEnumerator<IeLinkedLayoutItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        /// <summary>
        /// A null item is ignored and not added.
        /// </summary>
        public void Add(IeLinkedLayoutItem item)
        {
            if (item == null)
            {
                return;
            }
            item.Parent = this;
            Link(item);
            _items.Add(item);
        }

        public void Clear()
        {
            _items.Clear();
        }

        public bool Contains(IeLinkedLayoutItem item)
        {
            return _items.Contains(item);
        }

        public void CopyTo(IeLinkedLayoutItem[] array, int arrayIndex)
        {
            _items.CopyTo(array, arrayIndex);
        }

        public bool Remove(IeLinkedLayoutItem item)
        {
            if (item == null)
            {
                return false;
            }
            item.Parent = null;
            return _items.Remove(item);
        }

        public int IndexOf(IeLinkedLayoutItem item)
        {
            return _items.IndexOf(item);
        }

        public void Insert(int index, IeLinkedLayoutItem item)
        {
            if (item == null)
            {
                return;
            }
            item.Parent = this;
            Link(item);
            _items.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            var item = _items[index];
            if (item != null)
            {
                item.Parent = null;
            }
            _items.RemoveAt(index);
        }

        /// <summary>
        /// Links an item that has no fixture yet to the fixture of the same id in the item type
        /// that holds the group (group, group list, item type). Without such a fixture the item
        /// stays unlinked.
        /// </summary>
        private void Link(IeLinkedLayoutItem item)
        {
            if (item.LayoutItem != null)
            {
                return;
            }

            var itemType = (Parent?.Parent as IeLayoutGroups)?.Parent as IeLayoutItemType;
            item.LayoutItem = itemType?.LayoutItems?.FirstOrDefault(i => i != null && i.Id == item.Id);
        }
    }
}
