/*
 * Holds a device's properties in a dictionary keyed by id, together with a second dictionary of
 * the ones that currently have instant-update jobs, and offers lookups and update scheduling over
 * them. Add inserts a property, hands it the current PropertyObserver and syncs the instant-update
 * dictionary; later observer changes are pushed to every stored property. The scheduling methods
 * walk Properties in enumeration order to find work. HasAnyPriorityUpdateProperty answers whether
 * any such work exists, GetNextUpdatePropertyByPriority returns the next candidate and advances a
 * caller-held id cursor, and GetNextInstantUpdateProperty picks the first instant-update
 * candidate. Dispose empties the collection and disposes each property.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
namespace Torverex.Dali.Engine
{
    internal class DaliBaseProperties : IEnumerable, IDisposable
    {
        #region IEnumerable implementation
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();

        }
        #endregion


        #region IDisposable implementation

        /// <summary>
        /// Values are copied to a list and the dictionary is cleared before disposing, so any
        /// change a property's Dispose makes to the dictionary cannot disturb the loop; null values
        /// are skipped.
        /// </summary>
        public void Dispose()
        {
            var clone = this._properties.Values.ToList();
            this._properties.Clear();
            for (int i = 0; i < clone.Count; i++)
            {
                clone[i]?.Dispose();
            }

        }
        #endregion


        #region methods

        internal DaliBaseProperties(IDaliRequiredDeviceProperties parent)
        {
            this._properties = new Dictionary<string, DaliBaseProperty>();
            this._instantUpdateProperties = new Dictionary<string, DaliBaseProperty>();
            // A read-only view over _properties rather than a copy, so it reflects every later Add
            // and RemoveProperty.
            this.Properties = new ReadOnlyDictionary<string, DaliBaseProperty>(this._properties);
            this.IsReadOnly = false;
            this.Parent = parent;
            this._testCheckProperties = true;
        }


        /// <summary>
        /// Returns a snapshot array, so callers can iterate over it while properties are added or
        /// removed.
        /// </summary>
        public DaliBaseProperty[] GetPropertyList()
        {
            return this._properties.Values.ToArray();
        }

        /// <summary>
        /// Returns null for an unknown id; a null id makes TryGetValue throw ArgumentNullException.
        /// </summary>
        public DaliBaseProperty GetPropById(String id)
        {
            if (this._properties.TryGetValue(id, out var value))
            {
                return value;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The typed getters cast the result of GetPropById: an unknown id gives null, while a
        /// property of another type throws InvalidCastException.
        /// </summary>
        public DaliIntProperty GetIntPropById(String id)
        {
            return (DaliIntProperty)this.GetPropById(id);
        }
        public DaliUIntProperty GetUIntPropById(String id)
        {
            return (DaliUIntProperty)this.GetPropById(id);
        }
        public DaliByteProperty GetBytePropById(String id)
        {
            return (DaliByteProperty)this.GetPropById(id);
        }
        /// <summary>
        /// Depends on RefreshInstantUpdatePropertyDictionary having been called after each change
        /// to a property's instant-update jobs.
        /// </summary>
        public bool HasAnyInstantPropertyUpdate()
        {
            return this._instantUpdateProperties.Count > 0;
        }

        public Dictionary<string, DaliBaseProperty>.Enumerator GetEnumerator()
        {
            return this._properties.GetEnumerator();
        }

        /// <summary>
        /// Lists each property as its id, the runtime type name and the value, wrapped in braces.
        /// For example, a property "lvl" holding int 5 gives the line ["lvl"] = (Int32)5, and a
        /// null value gives ["lvl"] = (),.
        /// </summary>
        public string GetPropertiesDictionaryInitString()
        {
            string result = String.Empty;
            result += "{\n";

            foreach (var prop in this.Properties)
            {
                result += "[\"" + prop.Value.Id + "\"] = (" + prop.Value.Value?.GetType().Name + ")" + (prop.Value.Value?.ToString()) + ",\n";
            }
            result += "}";
            return result;
        }


        #endregion

        #region internal methods
        /// <summary>
        /// Adds the property when it has instant-update jobs and removes it when it has none, so
        /// the dictionary mirrors HasInstantUpdateJobs; a repeated call with no change does
        /// nothing.
        /// </summary>
        internal void RefreshInstantUpdatePropertyDictionary(DaliBaseProperty property)
        {
            if (property == null)
            {
                return;
            }
            var isInInstantDict = this._instantUpdateProperties.ContainsKey(property.Id);
            if (!property.HasInstantUpdateJobs)
            {
                if (isInInstantDict)
                {
                    this._instantUpdateProperties.Remove(property.Id);
                }
            }
            else
            {
                if (!isInInstantDict)
                {
                    this._instantUpdateProperties[property.Id] = property;
                }
            }

        }
        /// <summary>
        /// A null property throws ArgumentNullException. A duplicate id turns the ArgumentException
        /// from Dictionary.Add into one naming the id, and the observer and instant-update steps
        /// are then skipped for that property.
        /// </summary>
        internal void Add(DaliBaseProperty property)
        {
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }

            try
            {
                this._properties.Add(property.Id, property);
                // Done after a successful insert, so a property added after the observer was set
                // still receives it.
                property.PropertyObserver = this.PropertyObserver;
                this.RefreshInstantUpdatePropertyDictionary(property);
            }
            catch (ArgumentException)
            {
                //duplicate key
                throw new ArgumentException("property id:'" + property.Id + "' is already used");
            }
        }

        /// <summary>
        /// Unknown ids are ignored; an exception raised during removal is written to the console
        /// instead of propagating.
        /// </summary>
        internal void RemoveProperty(string propertyId)
        {
            if (this._properties.ContainsKey(propertyId))
            {
                try
                {
                    this._properties.Remove(propertyId);
                    this._instantUpdateProperties.Remove(propertyId);
                }
                catch (Exception exc)
                {
                    Console.WriteLine(exc);
                }
            }
        }

        /// <summary>
        /// Only properties implementing IDaliBankProperty are refreshed, each from the bank index,
        /// cell index, cell count and byte order it declares.
        /// </summary>
        internal void UpdateMemoryBankProperties(DaliMemoryBanks banks)
        {
            if (banks == null)
            {
                throw new ArgumentNullException("banks");
            }
            foreach (var property in this.Properties)
            {
                IDaliBankProperty bankProperty = property.Value as IDaliBankProperty;
                if (bankProperty != null)
                {
                    property.Value.UpdateByMemoryBanks(banks, bankProperty.BankIndex, bankProperty.CellIndex, bankProperty.CellCount, bankProperty.ByteOrder);
                }
            }
        }

        /// <summary>
        /// Returns true as soon as any property needs its initial read, whatever its priority. It
        /// also returns true for a property that matches the priority filter and is ready to send a
        /// getter or setter sequence. With includeHigherPriorities the filter accepts priority
        /// values at or above priority; otherwise it accepts only equal ones.
        /// </summary>
        internal bool HasAnyPriorityUpdateProperty(DaliBaseProperty.UpdatePriority priority, bool includeHigherPriorities)
        {
            if (!this._testCheckProperties)
            {
                return false;
            }
            foreach (var property in this.Properties)
            {
                if (property.Value != null)
                {
                    if (property.Value.NeedsInitialRead())
                    {
                        return true;
                    }
                    if (includeHigherPriorities ? (property.Value.Priority >= priority) : (property.Value.Priority == priority))
                    {
                        if (property.Value.IsReadyForSendGetterCmdSeq() || property.Value.IsReadyForSendSetterCmdSeq())
                        {
                            return true;
                        }

                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Scans all properties rather than the instant-update dictionary and returns the first one
        /// in enumeration order whose InstantUpdate is not DISABLED, or null. With
        /// onlyOfflineProperties, properties not marked DoReadInOfflineMode are passed over.
        /// </summary>
        internal DaliBaseProperty GetNextInstantUpdateProperty(bool onlyOfflineProperties)
        {
            DaliBaseProperty instantUpdateProperty = null;
            foreach (var property in this.Properties)
            {
                if ((onlyOfflineProperties) && (!property.Value.DoReadInOfflineMode))
                {
                    continue;
                }
                if (property.Value.InstantUpdate != DaliBaseProperty.InstantUpdateOption.DISABLED)
                {
                    instantUpdateProperty = property.Value;
                    break;
                }
            }
            return instantUpdateProperty;
        }

        /// <summary>
        /// startPropertyId is a cursor: an empty string starts at the first property, and any other
        /// value starts at the property with that id, including it. A candidate must pass the
        /// offline filter and be ready to send a setter or getter sequence. It is then taken if it
        /// needs an initial read or matches the priority filter, as in
        /// HasAnyPriorityUpdateProperty. On return the cursor holds the id after the found
        /// property, or is empty when the scan reached the end. Example with ids A, B, C and cursor
        /// "B": if B fails and C matches, C is returned and the cursor becomes empty.
        /// </summary>
        internal DaliBaseProperty GetNextUpdatePropertyByPriority(ref string startPropertyId, DaliBaseProperty.UpdatePriority priority, bool includeHigherPriority, bool onlyOfflineProperties)
        {
            if (startPropertyId == null)
            {
                throw new ArgumentNullException("startPropertyId");
            }

            DaliBaseProperty nextProperty;
            using (var propEnum = this.Properties.GetEnumerator())
            {
                if (startPropertyId.Length == 0)
                {
                    propEnum.MoveNext();
                }
                else
                {
                    // If the id is not found the enumerator ends here, the following scan sees no
                    // property, and the call returns null with the cursor reset to empty.
                    while (propEnum.MoveNext())
                    {
                        if (propEnum.Current.Value.Id == startPropertyId)
                        {
                            break;
                        }
                    }
                }

                do
                {
                    // A continue inside this do-while jumps to the MoveNext condition, so a
                    // rejected property moves the scan on to the next one.
                    nextProperty = propEnum.Current.Value;
                    if (nextProperty != null)
                    {
                        if ((onlyOfflineProperties) && (!nextProperty.DoReadInOfflineMode))
                        {
                            nextProperty = null;
                            continue;
                        }

                        if ((!nextProperty.IsReadyForSendSetterCmdSeq()) && (!nextProperty.IsReadyForSendGetterCmdSeq()))
                        {
                            nextProperty = null;
                            continue;
                        }

                        if (nextProperty.NeedsInitialRead())
                        {
                            break;
                        }
                        if (includeHigherPriority ? (nextProperty.Priority >= priority) : (nextProperty.Priority == priority))
                        {
                            break;
                        }

                        nextProperty = null;
                    }
                }
                while (propEnum.MoveNext());
                // After a break the enumerator still sits on the found property; this step moves
                // past it so the next call starts after it.
                if (propEnum.MoveNext())
                {
                    if (propEnum.Current.Value != null)
                    {
                        startPropertyId = propEnum.Current.Value.Id;
                        return nextProperty;
                    }
                }
                startPropertyId = String.Empty;
            }
            return nextProperty;
        }
        #endregion

        #region member variables

        readonly Dictionary<String, DaliBaseProperty> _properties;
        readonly Dictionary<String, DaliBaseProperty> _instantUpdateProperties;
        readonly bool _testCheckProperties;
        #endregion

        #region properties

        public IDaliRequiredDeviceProperties Parent { get; }

        IDaliPropertyObserver _propertyObserver;
        /// <summary>
        /// Setting the same instance again is a no-op; a new instance is assigned to every stored
        /// property, and Add gives it to properties added later.
        /// </summary>
        public IDaliPropertyObserver PropertyObserver
        {
            get { return this._propertyObserver; }
            set
            {
                if (ReferenceEquals(this._propertyObserver, value))
                {
                    return;
                }
                else
                {
                    this._propertyObserver = value;
                    foreach (var prop in this._properties)
                    {
                        prop.Value.PropertyObserver = this._propertyObserver;
                    }
                }
            }
        }
        public ReadOnlyDictionary<String, DaliBaseProperty> Properties { get; protected set; }

        public bool IsReadOnly { get; protected set; }
        #endregion

    }
}
