/*
 * Keeps an ordered list of IeController items and maintains each item's Parent back-reference as
 * items are added, inserted, replaced or removed. Reads are forwarded to an inner List. Add and
 * Insert drop null items and out-of-range insert positions without an exception. SubList exposes
 * the items as IIeItem to code that walks the tree generically. After XML loading, OnDeserialized
 * rebuilds the Parent links from the top down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.LayoutImExPort
{
    public class IeControllers : IIeItem, IList<IeController>, IIeSubList, IDisposable
    {
        /// <summary>
        /// Backing store that every list member delegates to; it is created once in the constructor
        /// and never replaced.
        /// </summary>
        private readonly IList<IeController> _controllers;

        public IeControllers()
        {
            Parent = null;
            Name = "Controllers";
            _controllers = new List<IeController>();
        }

        /// <summary>
        /// Disposes each controller, skipping null slots, then empties the list and detaches this
        /// collection from its parent.
        /// </summary>
        public void Dispose()
        {
            foreach (IeController controller in _controllers)
            {
                controller?.Dispose();
            }

            _controllers.Clear();
            Parent = null;
        }

        [XmlIgnore]
        public IIeItem Parent { get; set; }

        [XmlIgnore]
        public string Name { get; }

        [XmlIgnore]
        public int Count => _controllers.Count;

        [XmlIgnore]
        public bool IsReadOnly => _controllers.IsReadOnly;

        /// <summary>
        /// The setter attaches the new value and detaches the controller it replaces; a null value
        /// is stored as it is. An index outside 0..Count-1 throws from the inner list.
        /// </summary>
        [XmlIgnore]
        public IeController this[int index]
        {
            get => _controllers[index];
            set
            {
                if (value != null)
                {
                    value.Parent = this;
                }

                IeController item = _controllers[index];

                if (item != null)
                {
                    item.Parent = null;
                }

                _controllers[index] = value;
            }
        }

        /// <summary>
        /// Builds a new list on each call, so adding to or removing from the returned list does not
        /// change this collection.
        /// </summary>
        public IList<IIeItem> SubList
        {
            get
            {
                List<IIeItem> list = new List<IIeItem>(_controllers.ToArray());

                return list;
            }
        }

        /// <summary>
        /// Sets this collection's Parent, then makes each controller point back to this collection.
        /// </summary>
        public void OnDeserialized(IIeItem parent)
        {
            Parent = parent;

            foreach (IeController controller in _controllers)
            {
                controller.OnDeserialized(this);
            }
        }

        /// <summary>
        /// Returns an empty collection under the given parent; the controllers themselves are not
        /// copied.
        /// </summary>
        public IIeItem ShallowCopy(IIeItem parent)
        {
            return new IeControllers
                   {
                           Parent = parent
                   };
        }

        public IEnumerator<IeController> GetEnumerator()
        {
            return _controllers.GetEnumerator();
        }

        /// <summary>
        /// A null item is ignored without an error, so Count does not change for it.
        /// </summary>
        public void Add(IeController item)
        {
            if (item == null)
            {
                return;
            }

            item.Parent = this;
            _controllers.Add(item);
        }

        public void Clear()
        {
            _controllers.Clear();
        }

        public bool Contains(IeController item)
        {
            return _controllers.Contains(item);
        }

        public void CopyTo(IeController[] array, int arrayIndex)
        {
            _controllers.CopyTo(array, arrayIndex);
        }

        public bool Remove(IeController item)
        {
            if (item != null)
            {
                item.Parent = null;
            }

            return _controllers.Remove(item);
        }

        public int IndexOf(IeController item)
        {
            return _controllers.IndexOf(item);
        }

        /// <summary>
        /// Valid positions run from 0 through Count. For example, with Count 3, index 3 appends and
        /// index 4 is ignored without an error.
        /// </summary>
        public void Insert(int index, IeController item)
        {
            if (item == null)
            {
                return;
            }

            if (index < 0 || index > Count)
            {
                return;
            }

            item.Parent = this;
            _controllers.Insert(index, item);
        }

        /// <summary>
        /// Detaches the controller before removing it; an invalid index throws when the slot is
        /// read.
        /// </summary>
        public void RemoveAt(int index)
        {
            IeController controller = _controllers[index];

            if (controller != null)
            {
                controller.Parent = null;
            }

            _controllers.RemoveAt(index);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _controllers.GetEnumerator();
        }
    }
}
