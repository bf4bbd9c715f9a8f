using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.LayoutImExPort
{
    /// <summary>
    /// The layout groups of one item family. Adding or inserting a group makes this list its parent
    /// and gives it the list's family; removing a group clears its parent.
    /// </summary>
    [Serializable]
    [XmlType("LayoutGroups")]
    public class IeLayoutGroups : IIeItem, IList<IeLayoutGroup>, IIeSubList
    {
        private readonly IList<IeLayoutGroup> _groups = new List<IeLayoutGroup>();

        public IeLayoutGroups()
        {
        }

        public IeLayoutGroups(IIeItem parent, LayoutItemFamily itemFamily)
        {
            Parent = parent;
            ItemFamily = itemFamily;
        }

        public void Dispose()
        {
            foreach (var group in _groups)
            {
                group?.Dispose();
            }

            _groups.Clear();
            Parent = null;
        }

        [XmlIgnore]
        public string Name => "LayoutGroups";

        [XmlIgnore]
        public IIeItem Parent { get; set; }

        [XmlIgnore]
        public LayoutItemFamily ItemFamily { get; set; }

        [XmlIgnore]
        public int Count => _groups.Count;

        [XmlIgnore]
        public bool IsReadOnly => _groups.IsReadOnly;

        [XmlIgnore]
        public IList<IIeItem> SubList => new List<IIeItem>(_groups);

        public IeLayoutGroup this[int index]
        {
            get => _groups[index];
            set
            {
                Attach(value);

                var old = _groups[index];
                if (old != null && !ReferenceEquals(old, value))
                {
                    old.Parent = null;
                }

                _groups[index] = value;
            }
        }

        /// <summary>
        /// Returns the first group with the given name, or null.
        /// </summary>
        public IeLayoutGroup GetLayoutGroupByName(string name)
        {
            return _groups.FirstOrDefault(g => g != null && g.Name == name);
        }

        public void OnDeserialized(IIeItem parent)
        {
            Parent = parent;
            foreach (var group in _groups)
            {
                group?.OnDeserialized(this);
            }
        }

        /// <summary>
        /// Returns an empty list with the new parent. The groups are not copied.
        /// </summary>
        public IIeItem ShallowCopy(IIeItem parent)
        {
            return new IeLayoutGroups(parent, ItemFamily);
        }

        public IEnumerator<IeLayoutGroup> GetEnumerator()
        {
            return _groups.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _groups.GetEnumerator();
        }

        /// <summary>
        /// A null group is ignored and not added.
        /// </summary>
        public void Add(IeLayoutGroup group)
        {
            if (group == null)
            {
                return;
            }
            Attach(group);
            _groups.Add(group);
        }

        public void Clear()
        {
            _groups.Clear();
        }

        public bool Contains(IeLayoutGroup group)
        {
            return _groups.Contains(group);
        }

        public void CopyTo(IeLayoutGroup[] array, int arrayIndex)
        {
            _groups.CopyTo(array, arrayIndex);
        }

        public bool Remove(IeLayoutGroup group)
        {
            if (group == null)
            {
                return false;
            }
            group.Parent = null;
            return _groups.Remove(group);
        }

        public int IndexOf(IeLayoutGroup group)
        {
            return _groups.IndexOf(group);
        }

        public void Insert(int index, IeLayoutGroup group)
        {
            if (group == null)
            {
                return;
            }
            Attach(group);
            _groups.Insert(index, group);
        }

        public void RemoveAt(int index)
        {
            var group = _groups[index];
            if (group != null)
            {
                group.Parent = null;
            }
            _groups.RemoveAt(index);
        }

        private void Attach(IeLayoutGroup group)
        {
            if (group == null)
            {
                return;
            }
            group.Parent = this;
            group.ItemFamily = ItemFamily;
            if (group.LinkedLayoutItems != null)
            {
                group.LinkedLayoutItems.ItemFamily = ItemFamily;
            }
        }
    }
}
