/*
 * Base for design-time keyframe collections, where each keyframe pairs a long key with a value. A
 * collection is persisted as two parallel string lists, Keys and Values, with each key written as
 * invariant integer text. Subclasses supply only the conversion of a single value, through the two
 * abstract methods. The base class loops over the elements for both save and load. Loading sets
 * Value directly and asks for no resolve pass.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Torverex.Content.Model.Animation
{
    internal abstract class GenericAnimationStepsDesignTimeProperty<TValueType> : CollectionDesignTimePropertyBase<KeyValuePair<long, TValueType>>
        where TValueType: IConvertible
    {
        #region Methods

        /// <summary>
        /// Writes one value as text; returning false stops the save.
        /// </summary>
        protected abstract bool GetPersistentAnimationValue(TValueType value, out string result);
        /// <summary>
        /// Reads one value from text; returning false stops the load before Value is changed.
        /// </summary>
        protected abstract bool ReadPersistentAnimationValue(string value, out TValueType result);

        #endregion

        #region Constructors and Destructors

        internal GenericAnimationStepsDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<KeyValuePair<long, TValueType>>, CollectionPropertyValue<KeyValuePair<long, TValueType>>> description)
            : base(owner, description)
        {
        }

        #endregion
        #region Methods

        public override bool SavePersistentValue(IPersistentContentObjectProperty target)
        {
            CollectionPropertyValue<KeyValuePair<long, TValueType>> value = Value;
            // A null collection leaves target's Keys and Values as they were, yet the save still
            // reports success.
            if (value != null)
            {
                var list = value.Elements;

                // New lists, sized to the element count, replace whatever target held before.
                target.Keys = new List<string>(list.Count);
                target.Values = new List<string>(list.Count);

                for (int i = 0; i < list.Count; i++)
                {
                    string value1;

                    // On failure the method returns false, leaving target holding only the pairs
                    // written so far.
                    if (!GetPersistentAnimationValue(list[i].Value, out value1))
                        return false;

                    target.Values.Add(value1);
                    // Keys and values are added together, so index i in both lists belongs to the
                    // same keyframe. For example, (0, 1.5) and (100, 2) become Keys ["0","100"]
                    // and Values from the subclass.
                    target.Keys.Add(list[i].Key.ToString(CultureInfo.InvariantCulture));
                }
            }

            return true;
        }

        public override bool LoadPersistentValue(IPersistentContentObjectProperty source, out bool needsValueResolve)
        {
            needsValueResolve = false;

            // Missing lists, or lists of unequal length, load as a null value and still return
            // true.
            if (source.Values == null ||
                source.Keys == null ||
                source.Values.Count != source.Keys.Count)
                Value = null;
            else
            {
                List<KeyValuePair<long, TValueType>> valuesList = new List<KeyValuePair<long, TValueType>>(source.Values.Count);

                for (int i = 0; i < source.Values.Count; i++)
                {
                    long key;

                    // NumberStyles.Integer allows surrounding whitespace and a sign only, so "1.0"
                    // or "1,000" fail the load.
                    if (!Int64.TryParse(source.Keys[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out key))
                        return false;

                    TValueType item;

                    if (!ReadPersistentAnimationValue(source.Values[i], out item))
                        return false;

                    // Pairs keep their stored order; keys are neither sorted nor checked for
                    // duplicates here.
                    valuesList.Add(new KeyValuePair<long, TValueType>(key, item));
                }

                Value = new CollectionPropertyValue<KeyValuePair<long, TValueType>>(valuesList);
            }

            return true;
        }

        #endregion
    }
}
