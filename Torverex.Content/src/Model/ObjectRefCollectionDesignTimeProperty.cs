/*
 * Design-time list of references to other content objects. Every edit builds a replacement
 * CollectionPropertyValue from the current one and assigns it to Value, so each change goes
 * through the base setter. A null Value is treated as empty, and the add, insert and replace
 * methods then start a fresh collection. The list is persisted as ID strings, with null slots
 * stored as Guid.Empty. Loading has two phases, as with single references: LoadPersistentValue
 * parses IDs into p_ValueGuids, and ResolveValueString turns them into objects once the owner can
 * find them.
 */
using System;
using System.Collections.Generic;

namespace Torverex.Content.Model
{
    public sealed class ObjectRefCollectionDesignTimeProperty : DesignTimeProperty<CollectionPropertyValue<DesignTimeContentObject>>
    {
        /// <summary>
        /// IDs parsed by LoadPersistentValue and waiting for ResolveValueString, kept in saved
        /// order; emptied once resolution succeeds.
        /// </summary>
        private readonly List<Guid> p_ValueGuids = new List<Guid>();

        internal ObjectRefCollectionDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<DesignTimeContentObject>, IList<RuntimeContentObject>> description)
            : base(owner, description, description.InitialValue)
        {
        }

        public void AddCollectionValue(DesignTimeContentObject value)
        {
            var currentValue = this.Value;
            this.Value = currentValue != null ? currentValue.Add(value) : new CollectionPropertyValue<DesignTimeContentObject>(value);
        }

        public int RemoveCollectionValue(DesignTimeContentObject value)
        {
            var currentValue = this.Value;
            if (currentValue != null)
            {
                var newValue = currentValue.Remove(value);
                this.Value = newValue;
                // The drop in count is the number removed, so 5 elements before and 3 after
                // returns 2; a null Value returns 0.
                return currentValue.Elements.Count - newValue.Elements.Count;
            }

            return 0;
        }

        public void RemoveCollectionValueAt(int index)
        {
            var currentValue = this.Value;
            if (currentValue != null)
            {
                var newValue = currentValue.RemoveAt(index);
                this.Value = newValue;
            }
        }

        public void AddCollectionValues(IEnumerable<DesignTimeContentObject> values)
        {
            var currentValue = this.Value;
            this.Value = currentValue != null ? currentValue.Add(values) : new CollectionPropertyValue<DesignTimeContentObject>(values);
        }

        public void InsertCollectionValue(int index, DesignTimeContentObject value)
        {
            var currentValue = this.Value;
            // With no current collection the index is ignored and the result holds just value.
            this.Value = currentValue != null ? currentValue.Insert(index, value) : new CollectionPropertyValue<DesignTimeContentObject>(value);
        }

        public void ReplaceCollectionValue(int index, DesignTimeContentObject value)
        {
            var currentValue = this.Value;
            if (currentValue != null)
            {
                var newValue = currentValue.ReplaceAt(index, value);
                this.Value = newValue;
            }
            else
            {
                // Here too the index is ignored when there is no collection yet.
                this.Value = new CollectionPropertyValue<DesignTimeContentObject>(value);
            }
        }

        public void ReplaceCollectionRange(int index, IList<DesignTimeContentObject> values)
        {
            var currentValue = this.Value;
            if (currentValue != null)
            {
                var newValue = currentValue.ReplaceRange(index, values);
                this.Value = newValue;
            }
            else
            {
                this.Value = new CollectionPropertyValue<DesignTimeContentObject>(values);
            }
        }

        public void ReplaceCollection(IEnumerable<DesignTimeContentObject> values)
        {
            this.Value = new CollectionPropertyValue<DesignTimeContentObject>(values);
        }

        public override bool SavePersistentValue(IPersistentContentObjectProperty target)
        {
            var currentValue = this.Value;
            if (currentValue != null)
            {
                var content = currentValue.Elements;
                target.Values = new List<string>(content.Count);
                for (int loop = 0; loop < content.Count; loop++)
                {
                    // Null slots are kept as Guid.Empty text so element positions survive a save
                    // and load.
                    target.Values.Add(content[loop] != null ? content[loop].ID.ToString() : Guid.Empty.ToString());
                }
            }
            return true;
        }

        public override bool LoadPersistentValue(IPersistentContentObjectProperty source, out bool needsValueResolve)
        {
            if (source.Values != null)
            {
                needsValueResolve = true;
                p_ValueGuids.Clear();
                for (int loop = 0; loop < source.Values.Count; loop++)
                {
                    Guid valueGuid;
                    if (!Guid.TryParse(source.Values[loop], out valueGuid))
                    {
                        // A bad entry stops loading, leaving p_ValueGuids with only the entries
                        // before it.
                        return false;
                    }
                    p_ValueGuids.Add(valueGuid);
                }
            }
            else
            {
                needsValueResolve = false;
                // No stored list means no references, so no resolve step is needed.
                this.Value = null;
            }
            return true;
        }

        public override bool ResolveValueString()
        {
            if (p_ValueGuids.Count > 0)
            {
                var ownerContentObject = this.OwnerObject.Owner;

                var values = new DesignTimeContentObject[p_ValueGuids.Count];
                for (int loop = 0; loop < p_ValueGuids.Count; loop++)
                {
                    var valueGuid = p_ValueGuids[loop];
                    if (valueGuid != Guid.Empty)
                    {
                        values[loop] = ownerContentObject.Find(valueGuid);
                        if (values[loop] == null)
                        {
                            // An unknown ID returns false before Value changes, and p_ValueGuids
                            // is left intact.
                            return false;
                        }
                    }
                    else
                    {
                        // Empty IDs become null slots, so a stored [A, empty, B] resolves to
                        // [objA, null, objB].
                        values[loop] = null;
                    }
                }

                p_ValueGuids.Clear();
                this.Value = new CollectionPropertyValue<DesignTimeContentObject>(values);
            }
            return true;
        }
    }
}
