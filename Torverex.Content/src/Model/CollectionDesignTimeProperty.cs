/*
 * Provides design-time properties whose value is a collection. The base class edits the collection
 * by replacing Value with the collection returned from each Add, Remove, Insert or Replace call,
 * and it creates a new collection when Value is null. The derived class converts each element to
 * and from a string through two abstract methods. It uses them to save to and load from a
 * persistent property's Values list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Content.Model;
using Torverex.Base.Data.Serialization;

namespace Torverex.Content.Model
{
    public abstract class CollectionDesignTimeProperty<TValueType> : CollectionDesignTimePropertyBase<TValueType>
    {
        /// <summary>
        /// Returns false when an element cannot be turned into a string, which aborts the whole
        /// save.
        /// </summary>
        protected abstract bool GetPersistentCollectionValue(TValueType value, out string result);

        protected abstract bool ReadPersistentCollectionValue(string value, out TValueType result);

        protected CollectionDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<TValueType>, CollectionPropertyValue<TValueType>> description)
            : base(owner, description)
        {
        }

        /// <summary>
        /// A null Value writes nothing and leaves target.Values as it was, yet still reports
        /// success. If an element fails, it returns false with target.Values already replaced and
        /// only partly filled.
        /// </summary>
        public override bool SavePersistentValue(IPersistentContentObjectProperty target)
        {
            var value = this.Value;

            if (value != null)
            {
                var elements = value.Elements;

                target.Values = new System.Collections.Generic.List<string>(elements.Count);

                for (var i = 0; i < elements.Count; i++)
                {
                    string persistentValue;

                    if (false == this.GetPersistentCollectionValue(elements[i], out persistentValue))
                        return false;

                    target.Values.Add(persistentValue);
                }
            }

            return true;
        }

        public override bool LoadPersistentValue(IPersistentContentObjectProperty source, out bool needsValueResolve)
        {
            // This class never asks for a later resolve step, so the flag is always false here.
            needsValueResolve = false;

            if (source.Values == null)
            {
                this.Value = null;
            }
            else
            {
                List<TValueType> values = new List<TValueType>(source.Values.Count);

                for (var i = 0; i < source.Values.Count; i++)
                {
                    TValueType readValue;

                    // A failure returns before Value is assigned, so the property keeps its
                    // previous collection.
                    if (false == this.ReadPersistentCollectionValue(source.Values[i], out readValue))
                        return false;

                    values.Add(readValue);
                }

                this.Value = new CollectionPropertyValue<TValueType>(values);
            }

            return true;
        }
    }

    public abstract class CollectionDesignTimePropertyBase<TValueType> : DesignTimeProperty<CollectionPropertyValue<TValueType>>
    {
        protected CollectionDesignTimePropertyBase(DesignTimeContentObject designTimeContentObject, ContentObjectPropertyDescriptor<CollectionPropertyValue<TValueType>, CollectionPropertyValue<TValueType>> description)
            : base(designTimeContentObject, description, description.InitialValue)
        {
        }

        /// <summary>
        /// Adding to a null collection starts a new one holding just this value.
        /// </summary>
        public void AddCollectionValue(TValueType value)
        {
            var collection = this.Value;

            if (collection == null)
                this.Value = new CollectionPropertyValue<TValueType>(value);
            else
                this.Value = collection.Add(value);
        }

        /// <summary>
        /// Returns how many elements the removal dropped, found by comparing counts: 5 before and 3
        /// after gives 2. A null collection returns 0.
        /// </summary>
        public int RemoveCollectionValue(TValueType value)
        {
            if (this.Value == null)
                return 0;

            var oldCollection = this.Value;
            var newCollection = oldCollection.Remove(value);
            this.Value = newCollection;

            return oldCollection.Elements.Count - newCollection.Elements.Count;
        }

        /// <summary>
        /// Removing from a null collection does nothing.
        /// </summary>
        public void RemoveCollectionValueAt(int index)
        {
            if (this.Value != null)
            {
                var newCollection = this.Value.RemoveAt(index);
                this.Value = newCollection;
            }
        }

        public void AddCollectionValues(IEnumerable<TValueType> values)
        {
            var collection = this.Value;

            if (collection == null)
                this.Value = new CollectionPropertyValue<TValueType>(values);
            else
                this.Value = collection.Add(values);
        }

        public void InsertCollectionValue(int index, TValueType value)
        {
            var collection = this.Value;

            // With no collection yet, the index is ignored and the value becomes the only element.
            if (collection == null)
                this.Value = new CollectionPropertyValue<TValueType>(value);
            else
                this.Value = collection.Insert(index, value);
        }

        public void ReplaceCollectionValue(int index, TValueType value)
        {
            if (this.Value != null)
            {
                var newCollection = this.Value.ReplaceAt(index, value);
                this.Value = newCollection;
            }
            else
            {
                // Replacing in a null collection likewise ignores the index and creates a
                // one-element collection.
                this.Value = new CollectionPropertyValue<TValueType>(value);
            }
        }

        public void ReplaceCollectionRange(int index, IList<TValueType> values)
        {
            if (this.Value != null)
            {
                var newCollection = this.Value.ReplaceRange(index, values);
                this.Value = newCollection;
            }
            else
            {
                this.Value = new CollectionPropertyValue<TValueType>(values);
            }
        }

        /// <summary>
        /// Discards any current collection; unlike the other methods, it never reads Value.
        /// </summary>
        public void ReplaceCollection(IEnumerable<TValueType> values)
        {
            this.Value = new CollectionPropertyValue<TValueType>(values);
        }
    }
}
