using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.LayoutImExPort
{
    /// <summary>
    /// The fixtures of one item family. Adding or inserting an item makes this list its parent and
    /// gives it the list's family; removing an item clears its parent.
    /// </summary>
    [Serializable]
    [XmlType("LayoutItems")]
    public class IeLayoutItems : IIeItem, IList<IeLayoutItem>, IIeSubList
    {
        private readonly IList<IeLayoutItem> _items = new List<IeLayoutItem>();

        public IeLayoutItems()
        {
        }

        public IeLayoutItems(IIeItem parent, LayoutItemFamily itemFamily)
        {
            Parent = parent;
            ItemFamily = itemFamily;
        }

        /// <summary>
        /// Disposes every item, then empties the list and drops the parent link.
        /// </summary>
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
        public string Name => "LayoutItems";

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

        public IeLayoutItem this[int index]
        {
            get => _items[index];
            set
            {
                if (value != null)
                {
                    value.Parent = this;
                    value.ItemFamily = ItemFamily;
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
        /// Returns a link to the fixture with the given id, or null when the list holds no such
        /// fixture.
        /// </summary>
        public IeLinkedLayoutItem CreateLinkedLayoutItemById(Guid id)
        {
            var item = _items.FirstOrDefault(i => i != null && i.Id == id);
            return item == null ? null : new IeLinkedLayoutItem(null, item);
        }

        public void OnDeserialized(IIeItem parent)
        {
            Parent = parent;
            foreach (var item in _items)
            {
                item?.OnDeserialized(this);
            }
        }

        /// <summary>
        /// Returns an empty list with the new parent. The items are not copied.
        /// </summary>
        public IIeItem ShallowCopy(IIeItem parent)
        {
            return new IeLayoutItems(parent, ItemFamily);
        }

        public IEnumerator<IeLayoutItem> GetEnumerator()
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
        public void Add(IeLayoutItem item)
        {
            if (item == null)
            {
                return;
            }
            item.Parent = this;
            item.ItemFamily = ItemFamily;
            _items.Add(item);
        }

        public void Clear()
        {
            _items.Clear();
        }

        public bool Contains(IeLayoutItem item)
        {
            return _items.Contains(item);
        }

        public void CopyTo(IeLayoutItem[] array, int arrayIndex)
        {
            _items.CopyTo(array, arrayIndex);
        }

        public bool Remove(IeLayoutItem item)
        {
            if (item == null)
            {
                return false;
            }
            item.Parent = null;
            return _items.Remove(item);
        }

        public int IndexOf(IeLayoutItem item)
        {
            return _items.IndexOf(item);
        }

        public void Insert(int index, IeLayoutItem item)
        {
            if (item == null)
            {
                return;
            }
            item.Parent = this;
            item.ItemFamily = ItemFamily;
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
    }
}
