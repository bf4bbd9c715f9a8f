/*
 * Holds an ordered list of IeDaliLine items and forwards the IList members to an inner List.
 * Parent links on items are set only by the indexer setter and by OnDeserialized. Add, Insert,
 * Remove and RemoveAt store or drop items without touching Parent. Unlike the controller and
 * universe collections, this type does not implement IIeSubList.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.LayoutImExPort
{
    public class IeDaliLines : IIeItem, IList<IeDaliLine>, IDisposable
    {
        private readonly IList<IeDaliLine> _lines;

        public IeDaliLines()
        {
            _lines = new List<IeDaliLine>();
        }

        /// <summary>
        /// Disposes each line, skipping nulls, then clears the list and detaches this collection
        /// from its parent.
        /// </summary>
        public void Dispose()
        {
            foreach (IeDaliLine line in _lines)
            {
                line?.Dispose();
            }

            _lines.Clear();
            Parent = null;
        }

        [XmlIgnore]
        public IIeItem Parent { get; set; }

        public string Name { get; }

        public int Count
        {
            get { return _lines.Count; }
        }

        public bool IsReadOnly
        {
            get { return _lines.IsReadOnly; }
        }

        /// <summary>
        /// The setter sets the incoming line's Parent to this collection and clears the Parent of
        /// the line it replaces; null values are stored as they are.
        /// </summary>
        public IeDaliLine this[int index]
        {
            get { return _lines[index]; }
            set
            {
                if (value != null)
                {
                    value.Parent = this;
                }

                IeDaliLine line = _lines[index];

                if (line != null)
                {
                    line.Parent = null;
                }

                _lines[index] = value;
            }
        }

        /// <summary>
        /// Sets Parent on this collection and on every non-null line; null entries are skipped.
        /// </summary>
        public void OnDeserialized(IIeItem parent)
        {
            Parent = parent;

            foreach (IeDaliLine line in _lines)
            {
                line?.OnDeserialized(this);
            }
        }

        /// <summary>
        /// Returns an empty collection with the given parent; the lines are not copied.
        /// </summary>
        public IIeItem ShallowCopy(IIeItem parent)
        {
            return new IeDaliLines
                   {
                           Parent = parent
                   };
        }


        public IEnumerator<IeDaliLine> GetEnumerator()
        {
            return _lines.GetEnumerator();
        }

        /// <summary>
        /// Stores the item as given, including null, and does not set its Parent.
        /// </summary>
        public void Add(IeDaliLine item)
        {
            _lines.Add(item);
        }

        public void Clear()
        {
            _lines.Clear();
        }

        public bool Contains(IeDaliLine item)
        {
            return _lines.Contains(item);
        }

        public void CopyTo(IeDaliLine[] array, int arrayIndex)
        {
            _lines.CopyTo(array, arrayIndex);
        }

        public bool Remove(IeDaliLine item)
        {
            return _lines.Remove(item);
        }

        public int IndexOf(IeDaliLine item)
        {
            return _lines.IndexOf(item);
        }

        public void Insert(int index, IeDaliLine item)
        {
            _lines.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            _lines.RemoveAt(index);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _lines.GetEnumerator();
        }
    }
}
