/*
 * Holds a layout's background items for import/export and keeps each child's Parent pointing at
 * this list while the child is a member. Add, Insert and the indexer setter assign Parent before
 * storing the item. Remove, RemoveAt and the entry replaced by the setter have Parent cleared, so
 * ownership follows membership. Dispose disposes every non-null child, empties the list and drops
 * this list's own Parent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.LayoutImExPort
{
    [Serializable]
    [XmlType("BackgroundItems")]
    public class IeBackgroundItems : IIeItem, IList<IeBackgroundItem>
    {
        private IList<IeBackgroundItem> _items;

        public IeBackgroundItems()
        {
            _items = new List<IeBackgroundItem>();
        }

        public void Dispose()
        {
            foreach (var item in _items)
            {
                if (item != null)
                {
                    item.Dispose();
                }
            }

            _items.Clear();
            Parent = null;
        }

        [XmlIgnore]
        public string Name { get; }

        [XmlIgnore]
        public IIeItem Parent { get; set; }

        [XmlIgnore]
        public int Count
        {
            get { return _items.Count; }
        }

        [XmlIgnore]
        public bool IsReadOnly
        {
            get { return _items.IsReadOnly; }
        }

        /// <summary>
        /// Setting an index attaches the new value and detaches the entry it replaces. A null value
        /// is stored as given.
        /// </summary>
        public IeBackgroundItem this[int index]
        {
            get { return _items[index]; }
            set
            {
                if (value != null)
                {
                    value.Parent = this;
                }

                var old = _items[index];
                if (old != null)
                {
                    old.Parent = null;
                }
                
                _items[index] = value;
            }
        }

        public void OnDeserialized(IIeItem parent)
        {
        }

        /// <summary>
        /// Returns a new, empty list that only shares the given parent. The children are not
        /// copied.
        /// </summary>
        public IIeItem ShallowCopy(IIeItem parent)
        {
            return new IeBackgroundItems
            {
                Parent = parent
            };
        }

        public IEnumerator<IeBackgroundItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        /// <summary>
        /// Null items are dropped silently instead of being stored.
        /// </summary>
        public void Add(IeBackgroundItem item)
        {
            if (item == null)
            {
                return;
            }
            item.Parent = this;
            _items.Add(item);
        }

        public void Clear()
        {
            _items.Clear();
        }

        public bool Contains(IeBackgroundItem item)
        {
            return _items.Contains(item);
        }

        public void CopyTo(IeBackgroundItem[] array, int arrayIndex)
        {
            _items.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Returns false for null without touching the list. Otherwise Parent is cleared before the
        /// removal is tried.
        /// </summary>
        public bool Remove(IeBackgroundItem item)
        {
            if (item == null)
            {
                return false;
            }
            item.Parent = null;
            return _items.Remove(item);
        }

        public int IndexOf(IeBackgroundItem item)
        {
            return _items.IndexOf(item);
        }

        public void Insert(int index, IeBackgroundItem item)
        {
            if (item == null)
            {
                return;
            }
            item.Parent = this;
            _items.Insert(index, item);
        }

        /// <summary>
        /// Reads the entry first so that a non-null item can be detached before it leaves the list.
        /// </summary>
        public void RemoveAt(int index)
        {
            var item = _items[index];
            if (item != null)
            {
                item.Parent = null;
            }
            _items.RemoveAt(index);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}
