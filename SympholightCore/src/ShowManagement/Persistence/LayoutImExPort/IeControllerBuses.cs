/*
 * Keeps a controller's buses for import/export and ties each bus's Parent to this list while the
 * bus is a member. Add, Insert and the indexer setter attach buses; Remove, RemoveAt and a
 * replaced index entry detach them. After deserialization, OnDeserialized sets this list's Parent
 * and passes the list down to every bus. SubList exposes the buses as generic items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.LayoutImExPort
{
    [Serializable]
    [XmlType("Buses")]
    public class IeControllerBuses : IIeItem, IList<IeControllerBus>, IIeSubList
    {
        private readonly IList<IeControllerBus> _buses;
        /// <summary>
        /// The only constructor requires the owner, and Name is fixed to CtrlBuses.
        /// </summary>
        public IeControllerBuses(IIeItem parent)
        {
            Parent = parent;
            Name = "CtrlBuses";
            _buses = new List<IeControllerBus>();
        }

        public void Dispose()
        {
            foreach (var item in _buses)
            {
                item?.Dispose();
            }
            _buses.Clear();
            Parent = null;
        }

        [XmlIgnore]
        public IIeItem Parent { get; set; }

        [XmlIgnore]
        public string Name { get; }

        [XmlIgnore]
        public int Count
        {
            get { return _buses.Count; }
        }

        [XmlIgnore]
        public bool IsReadOnly
        {
            get { return _buses.IsReadOnly; }
        }

        [XmlIgnore]
        public IeControllerBus this[int index]
        {
            get { return _buses[index]; }
            set
            {
                if (value != null)
                {
                    value.Parent = this;
                }
                var old = _buses[index];
                if (old != null)
                {
                    old.Parent = null;
                }
                _buses[index] = value;
            }
        }

        /// <summary>
        /// Builds a new list on every read, so changes to the returned list do not reach the buses
        /// held here.
        /// </summary>
        public IList<IIeItem> SubList
        {
            get
            {
                var l = new List<IIeItem>(_buses.ToArray());
                return l;
            }
        }

        /// <summary>
        /// Needed after reading XML because Parent is not serialized. Each bus is re-parented to
        /// this list, not to the controller.
        /// </summary>
        public void OnDeserialized(IIeItem parent)
        {
            Parent = parent;
            foreach (var item in _buses)
            {
                item.OnDeserialized(this);
            }
        }

        public IIeItem ShallowCopy(IIeItem parent)
        {
            return new IeControllerBuses(parent);
        }

        public IEnumerator<IeControllerBus> GetEnumerator()
        {
            return _buses.GetEnumerator();
        }

        public void Add(IeControllerBus item)
        {
            if (item == null)
            {
                return;
            }
            item.Parent = this;

            _buses.Add(item);
        }

        public void Clear()
        {
            _buses.Clear();
        }

        public bool Contains(IeControllerBus item)
        {
            return _buses.Contains(item);
        }

        public void CopyTo(IeControllerBus[] array, int arrayIndex)
        {
            
        }

        /// <summary>
        /// Parent is cleared before the lookup, so a bus that is not in this list still loses its
        /// Parent.
        /// </summary>
        public bool Remove(IeControllerBus item)
        {
            if (item != null)
            {
                item.Parent = null;
            }
            return _buses.Remove(item);
        }

        public int IndexOf(IeControllerBus item)
        {
            return _buses.IndexOf(item);
        }

        /// <summary>
        /// Null buses and indexes outside 0 to Count are ignored without an exception. Index Count
        /// appends.
        /// </summary>
        public void Insert(int index, IeControllerBus item)
        {
            if (item == null)
            {
                return;
            }
            if ((index < 0) || (index > Count))
            {
                return;
            }
            item.Parent = this;
            _buses.Insert(index, item);
        }

        /// <summary>
        /// An out-of-range index throws from the underlying list before any Parent changes.
        /// </summary>
        public void RemoveAt(int index)
        {
            var old = _buses[index];
            if (old != null)
            {
                old.Parent = null;
            }
            _buses.RemoveAt(index);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _buses.GetEnumerator();
        }
    }
}
