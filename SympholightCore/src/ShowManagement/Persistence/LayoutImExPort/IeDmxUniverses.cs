/*
 * Holds DMX universes as an ordered list plus a dictionary from UniverseNo to universe, so lookups
 * by number are direct. Through Add, Insert and the indexer, a number is held by at most one item.
 * Every mutating member keeps the list and the dictionary in step and maintains each item's Parent
 * link. CheckAndCreateIfNotExistsUniverse builds a new universe for a number that is still free
 * but does not add it. IsUniverseNoInUse and IsUniverseIdInUse answer lookups by number or by
 * Guid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.LayoutImExPort
{
    [Serializable]
    [XmlType("DmxUniverses")]
    public class IeDmxUniverses : IIeItem,
                                  IList<IeDmxUniverse>
                                  ,
                                  IIeSubList,
                                  IDisposable
    {
        /// <summary>
        /// Ordered items, used for enumeration, indexing and XML output.
        /// </summary>
        private readonly IList<IeDmxUniverse> _universes;
        /// <summary>
        /// Maps each UniverseNo to the item that holds it; every change to _universes updates it as
        /// well.
        /// </summary>
        private readonly IDictionary<int, IeDmxUniverse> _universeNumbers;

        public IeDmxUniverses()
        {
            Parent = null;
            Name = "DmxUniverses";
            _universes = new List<IeDmxUniverse>();
            _universeNumbers = new Dictionary<int, IeDmxUniverse>();
        }

        /// <summary>
        /// Disposes the items reached through both the map and the list, skipping nulls. It then
        /// clears the list and detaches this collection from its parent.
        /// </summary>
        public void Dispose()
        {
            foreach (KeyValuePair<int, IeDmxUniverse> keyValue in _universeNumbers)
            {
                keyValue.Value?.Dispose();
            }

            foreach (IeDmxUniverse universe in _universes)
            {
                universe?.Dispose();
            }

            _universes.Clear();
            Parent = null;
        }

        [XmlIgnore]
        public IIeItem Parent { get; set; }

        [XmlAttribute]
        public string Name { get; }

        /// <summary>
        /// The indexer setter keeps _universeNumbers in step and ignores a value whose number is
        /// already used by another item.
        /// </summary>
        public int Count => _universes.Count;

        [XmlAttribute]
        public bool IsReadOnly => _universes.IsReadOnly;

        public IeDmxUniverse this[int index]
        {
            get => _universes[index];
            set
            {
                // A value whose number already maps to an item other than the one in this slot is
                // rejected without an error. Example with [A(1), B(2)]: setting index 0 to C(2)
                // finds B, which is not at index 0, so nothing changes. Setting index 0 to C(1)
                // finds A at index 0 and goes ahead.
                if (value != null &&
                    _universeNumbers.TryGetValue(value.UniverseNo, out IeDmxUniverse inUse) &&
                    !ReferenceEquals(inUse, _universes[index]))
                {
                    return;
                }

                if (value != null)
                {
                    value.Parent = this;
                }

                // Detaches the replaced item and drops its number only if the map still points to
                // that same item, so a number now held by another entry is kept.
                IeDmxUniverse universe = _universes[index];

                if (universe != null)
                {
                    universe.Parent = null;

                    if (_universeNumbers.TryGetValue(universe.UniverseNo, out IeDmxUniverse mapped) &&
                        ReferenceEquals(mapped, universe))
                    {
                        _universeNumbers.Remove(universe.UniverseNo);
                    }
                }

                _universes[index] = value;

                if (value != null)
                {
                    // Registers the new item, overwriting any entry for the same number, as when
                    // C(1) replaces A(1).
                    _universeNumbers[value.UniverseNo] = value;
                }
            }
        }

        /// <summary>
        /// Returns a new list on each call; changing it does not change this collection.
        /// </summary>
        public IList<IIeItem> SubList
        {
            get
            {
                List<IIeItem> list = new List<IIeItem>(_universes.ToArray());

                return list;
            }
        }

        /// <summary>
        /// Restores Parent on this collection and on every universe; each entry is dereferenced
        /// without a null check.
        /// </summary>
        public void OnDeserialized(IIeItem parent)
        {
            Parent = parent;

            foreach (IIeItem universe in _universes)
            {
                universe.OnDeserialized(this);
            }
        }

        /// <summary>
        /// Returns an empty collection under the given parent; the universes are not copied.
        /// </summary>
        public IIeItem ShallowCopy(IIeItem parent)
        {
            return new IeDmxUniverses
                   {
                           Parent = parent
                   };
        }

        public IEnumerator<IeDmxUniverse> GetEnumerator()
        {
            return _universes.GetEnumerator();
        }

        /// <summary>
        /// Rejects null and any item whose UniverseNo is already registered, without an exception.
        /// Otherwise the map entry is added before the list entry.
        /// </summary>
        public void Add(IeDmxUniverse item)
        {
            if (item == null)
            {
                return;
            }

            if (_universeNumbers.ContainsKey(item.UniverseNo))
            {
                return;
            }

            item.Parent = this;
            _universeNumbers.Add(item.UniverseNo, item);
            _universes.Add(item);
        }

        /// <summary>
        /// Clears both stores, so no number stays registered.
        /// </summary>
        public void Clear()
        {
            _universeNumbers.Clear();
            _universes.Clear();
        }

        public bool Contains(IeDmxUniverse item)
        {
            return _universes.Contains(item);
        }

        public void CopyTo(IeDmxUniverse[] array, int arrayIndex)
        {
            _universes.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// The number key is removed only when the item was in the list.
        /// </summary>
        public bool Remove(IeDmxUniverse item)
        {
            if (item == null)
            {
                return false;
            }

            item.Parent = null;

            bool removed = _universes.Remove(item);
            if (removed)
            {
                _universeNumbers.Remove(item.UniverseNo);
            }

            return removed;
        }

        public int IndexOf(IeDmxUniverse item)
        {
            return _universes.IndexOf(item);
        }

        /// <summary>
        /// Applies the same checks as Add. The item is then placed at the given index in the list,
        /// while the map records only its number.
        /// </summary>
        public void Insert(int index, IeDmxUniverse item)
        {
            if (item == null)
            {
                return;
            }

            if (_universeNumbers.ContainsKey(item.UniverseNo))
            {
                return;
            }

            item.Parent = this;
            _universeNumbers.Add(item.UniverseNo, item);
            _universes.Insert(index, item);
        }

        /// <summary>
        /// An index outside 0..Count-1 is ignored instead of throwing. A non-null item is detached
        /// and its number released before the slot is removed.
        /// </summary>
        public void RemoveAt(int index)
        {
            if (index < 0 ||
                index >= _universes.Count)
            {
                return;
            }

            IeDmxUniverse universe = _universes[index];

            if (universe != null)
            {
                universe.Parent = null;

                if (_universeNumbers.ContainsKey(universe.UniverseNo))
                {
                    _universeNumbers.Remove(universe.UniverseNo);
                }
            }

            _universes.RemoveAt(index);
        }

        /// <summary>
        /// Works out a universe number and returns a new universe for it, or null. A number of 0 or
        /// below is replaced by what ParseIntFast reads from universeName; if ParseIntFast returns
        /// false, the number becomes -1 and the result is null. Example: universeNo 0 and a name
        /// that parses to 3 give number 3. The result is null if 3 is already registered; otherwise
        /// it is a universe named universeName with number 3. The returned universe has no Parent
        /// and ChannelCount 0, and it is not added to this collection.
        /// </summary>
        public IeDmxUniverse CheckAndCreateIfNotExistsUniverse(Guid busId, int universeNo, string universeName)
        {
            if (universeNo <= 0 &&
                !Torverex.Base.Utils.ParseStringUtility.ParseIntFast(universeName, out universeNo))
            {
                universeNo = -1;
            }


            if (universeNo < 0)
            {
                return null;
            }

            if (_universeNumbers.ContainsKey(universeNo))
            {
                return null;
            }

            // An empty bus Guid is replaced with a fresh one, so a returned universe always has a
            // non-empty Id.
            if (busId == Guid.Empty)
            {
                busId = Guid.NewGuid();
            }

            return new IeDmxUniverse
                   {
                           Name = universeName, Id = busId, UniverseNo = universeNo
                   };
        }


        /// <summary>
        /// Looks up the number map, so it sees only numbers registered through this collection's
        /// members.
        /// </summary>
        public bool IsUniverseNoInUse(int universeNo)
        {
            return _universeNumbers.ContainsKey(universeNo);
        }

        /// <summary>
        /// Scans the list in order. Guid.Empty is never reported as in use, even if an item carries
        /// it.
        /// </summary>
        public bool IsUniverseIdInUse(Guid universeId)
        {
            if (universeId == Guid.Empty)
            {
                return false;
            }

            foreach (IeDmxUniverse universe in _universes)
            {
                if (universe.Id == universeId)
                {
                    return true;
                }
            }

            return false;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _universes.GetEnumerator();
        }
    }
}
