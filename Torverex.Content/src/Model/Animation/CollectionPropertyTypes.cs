/*
 * Writes key frame collections, lists of (time key, value) pairs, to persistent properties as two
 * parallel string lists and reads them back, with one property type for each value kind: double,
 * round-trip double, float, int and bool. Each property type keeps one shared prototype instance.
 * Its CreateDesignTimeInstance builds the matching design-time property. That property inherits
 * the save and load loops from the generic base and supplies only the text conversion of a single
 * value. The file also declares the animation base content class, a reference property type for it
 * and a set of object type names.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace Torverex.Content.Model.Animation
{
    #region Base class for key frame collection properties

    /// <summary>
    /// Base class for design time collection properties holding key frames. Keys are persisted as
    /// invariant integers, values through the serialization methods of the derived class.
    /// </summary>
    internal abstract class KeyFrameDesignTimePropertyBase<TValue> : CollectionDesignTimePropertyBase<KeyValuePair<long, TValue>>
        where TValue : IConvertible
    {
        /// <summary>
        /// Turns one key frame value into text for SavePersistentValue; returning false aborts the
        /// whole save. Every implementation in this file returns true.
        /// </summary>
        protected abstract bool SerializeValueType(TValue value, out string resultString);

        /// <summary>
        /// Parses one stored value for LoadPersistentValue; returning false makes the whole load
        /// fail and leaves Value as it was. Each implementation here reads null or empty text as a
        /// default value instead of failing.
        /// </summary>
        protected abstract bool DeserializeValueType(string value, out TValue result);

        /// <summary>
        /// Internal, so only derived property classes in this assembly can be created; owner and
        /// description are passed unchanged to the collection base.
        /// </summary>
        internal KeyFrameDesignTimePropertyBase(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<KeyValuePair<long, TValue>>, CollectionPropertyValue<KeyValuePair<long, TValue>>> description)
            : base(owner, description)
        {
        }

        /// <summary>
        /// Writes the current collection as target.Keys and target.Values, where entry i of each
        /// list belongs to element i. A null Value leaves target untouched and still reports
        /// success.
        /// </summary>
        public override bool SavePersistentValue(IPersistentContentObjectProperty target)
        {
            CollectionPropertyValue<KeyValuePair<long, TValue>> value = Value;
            if (value != null)
            {
                ReadOnlyCollection<KeyValuePair<long, TValue>> elements = value.Elements;
                // Both lists are replaced rather than appended to, so any earlier content of
                // target is dropped once there is a value to save.
                target.Keys = new List<string>(elements.Count);
                target.Values = new List<string>(elements.Count);
                for (int i = 0; i < elements.Count; i++)
                {
                    string serializedValue;
                    // The value is converted before either list grows, so on failure both lists
                    // still hold the same number of entries: those of the elements already
                    // written.
                    if (!SerializeValueType(elements[i].Value, out serializedValue))
                        return false;

                    target.Values.Add(serializedValue);
                    // Keys use invariant formatting, so 1500 is written as "1500" and -20 as "-20"
                    // whatever the current culture.
                    target.Keys.Add(elements[i].Key.ToString(CultureInfo.InvariantCulture));
                }
            }

            return true;
        }

        /// <summary>
        /// Rebuilds Value from the parallel Keys and Values lists written by SavePersistentValue
        /// and keeps their order; keys are neither sorted nor checked for duplicates.
        /// needsValueResolve is always set to false here.
        /// </summary>
        public override bool LoadPersistentValue(IPersistentContentObjectProperty source, out bool needsValueResolve)
        {
            needsValueResolve = false;

            // A missing list or lists of different lengths are not treated as an error: Value
            // becomes null and the method still returns true. Two empty lists instead yield an
            // empty collection.
            if (source.Values == null || source.Keys == null || source.Values.Count != source.Keys.Count)
            {
                Value = null;
            }
            else
            {
                var elements = new List<KeyValuePair<long, TValue>>(source.Values.Count);
                for (int i = 0; i < source.Values.Count; i++)
                {
                    long key;
                    // NumberStyles.Integer allows only surrounding white space and a leading sign.
                    // For example, " -20 " parses, while "1,500" or "1.5" makes the whole load
                    // fail.
                    if (!long.TryParse(source.Keys[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out key))
                        return false;

                    TValue elementValue;
                    if (!DeserializeValueType(source.Values[i], out elementValue))
                        return false;

                    elements.Add(new KeyValuePair<long, TValue>(key, elementValue));
                }

                // Value is assigned only after every element has parsed, so a failed load never
                // leaves a partial collection.
                Value = new CollectionPropertyValue<KeyValuePair<long, TValue>>(elements);
            }

            return true;
        }

    }       // class KeyFrameDesignTimePropertyBase

    #endregion             // Base class for key frame collection properties

    #region CollectionPropertyType implementation for collection properties of type KeyValuePair<long, double>

    /// <summary>
    /// Key frame property for double values. It writes them with the default invariant format,
    /// whereas the round-trip variant further below uses the "R" format.
    /// </summary>
    internal sealed class DoubleKeyFrameDesignTimeProperty : KeyFrameDesignTimePropertyBase<double>
    {
        protected override bool SerializeValueType(double value, out string resultString)
        {
            resultString = value.ToString(CultureInfo.InvariantCulture);
            return true;
        }

        protected override bool DeserializeValueType(string value, out double result)
        {
            if (string.IsNullOrEmpty(value))
            {
                result = 0;
                return true;
            }

            // Accepts the invariant decimal point, thousands separators and an exponent, with an
            // optional sign and surrounding spaces. For example, "1,234.5" reads as 1234.5 and
            // "-2.5E3" as -2500.
            return double.TryParse(value,
                NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent,
                CultureInfo.InvariantCulture, out result);
        }

        #region Constructors

        public DoubleKeyFrameDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<KeyValuePair<long, double>>, CollectionPropertyValue<KeyValuePair<long, double>>> description)
            : base(owner, description)
        {
        }

        #endregion            // Constructors

    }       // class DoubleKeyFrameDesignTimeProperty

    /// <summary>
    /// Represents the property type for key frames based on data type <code>Double</code>.
    /// </summary>
    /// <remarks>
    /// The key of this property type element must be of type System.Int64. This value specifies
    /// the time within the keyframes collection this element belongs to. Usually, this value will
    /// be in milliseconds.
    /// </remarks>
    internal static class DoubleKeyFramePropertyType
    {
        /// <summary>
        /// Represents a collection property type do be used for key frame types based on data type <code>Double</code>.
        /// </summary>
        public static readonly CollectionPropertyType<KeyValuePair<long, double>> Type = DoubleKeyFramePropertyTypePrototype.Instance;
    }       // class DoubleKeyFramePropertyType

    #endregion             // CollectionPropertyType implementation for collection properties of type KeyValuePair<long, double>

    #region CollectionPropertyType implementation for collection properties of type KeyValuePair<long, double> with round-trip format

    /// <summary>
    /// Double key frame property that writes values in the round-trip "R" format, so the saved text
    /// parses back to the same double.
    /// </summary>
    internal sealed class PreciseDoubleKeyFrameDesignTimeProperty : KeyFrameDesignTimePropertyBase<double>
    {
        protected override bool SerializeValueType(double value, out string resultString)
        {
            resultString = value.ToString("R", CultureInfo.InvariantCulture);
            return true;
        }

        protected override bool DeserializeValueType(string value, out double result)
        {
            if (string.IsNullOrEmpty(value))
            {
                result = 0;
                return true;
            }

            try
            {
                // Unlike the other parsers, this one calls Parse and catches its exceptions, so an
                // overflow can be told apart from malformed text.
                result = double.Parse(value,
                    NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent,
                    CultureInfo.InvariantCulture);
                return true;
            }
            catch (OverflowException)
            {
                // Overflowing text is still accepted when it equals, character for character, the
                // default invariant text of double.MaxValue, and it is mapped back to that value.
                // Extra spaces or any other spelling make the read fail.
                if (string.Equals(value, double.MaxValue.ToString(CultureInfo.InvariantCulture), StringComparison.InvariantCulture))
                {
                    result = double.MaxValue;
                    return true;
                }

                // The same exact-text rule maps the default invariant text of double.MinValue back
                // to double.MinValue.
                if (string.Equals(value, double.MinValue.ToString(CultureInfo.InvariantCulture), StringComparison.InvariantCulture))
                {
                    result = double.MinValue;
                    return true;
                }
            }
            catch (FormatException)
            {
                // Malformed text falls through and is reported as a failed read.
            }

            // Reached only after an overflow that matches neither extreme, or after malformed
            // text.
            result = 0;
            return false;
        }

        public PreciseDoubleKeyFrameDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<KeyValuePair<long, double>>, CollectionPropertyValue<KeyValuePair<long, double>>> description)
            : base(owner, description)
        {
        }

    }       // class PreciseDoubleKeyFrameDesignTimeProperty

    /// <summary>
    /// Property type whose shared Instance creates PreciseDoubleKeyFrameDesignTimeProperty objects;
    /// callers reach it through PreciseDoubleKeyFramePropertyType.Type.
    /// </summary>
    internal sealed class PreciseDoubleKeyFramePropertyTypePrototype : CollectionPropertyType<KeyValuePair<long, double>>
    {
        public PreciseDoubleKeyFramePropertyTypePrototype(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Built once during static initialization; the string passed here becomes the property
        /// type's name.
        /// </summary>
        public static readonly PreciseDoubleKeyFramePropertyTypePrototype Instance = new PreciseDoubleKeyFramePropertyTypePrototype("PreciseDoubleKeyFramePropertyType");

        protected override DesignTimeProperty<CollectionPropertyValue<KeyValuePair<long, double>>> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<KeyValuePair<long, double>>, CollectionPropertyValue<KeyValuePair<long, double>>> description)
        {
            return new PreciseDoubleKeyFrameDesignTimeProperty(owner, description);
        }
    }

    /// <summary>
    /// Exposes the prototype under the general CollectionPropertyType type, so it can be handed to
    /// KeyFrameAnimationDescription.CreateClass as the key frame value type.
    /// </summary>
    internal static class PreciseDoubleKeyFramePropertyType
    {
        public static readonly CollectionPropertyType<KeyValuePair<long, double>> Type = PreciseDoubleKeyFramePropertyTypePrototype.Instance;
    }

    #endregion             // CollectionPropertyType implementation for collection properties of type KeyValuePair<long, double> with round-trip format

    #region CollectionPropertyType implementation for collection properties of type KeyValuePair<long, float>

    /// <summary>
    /// Float key frame property. It writes in the "R" format and parses with the same number styles
    /// as the double variants, reading empty text as 0.
    /// </summary>
    internal sealed class SingleKeyFrameDesignTimeProperty : KeyFrameDesignTimePropertyBase<float>
    {
        protected override bool SerializeValueType(float value, out string resultString)
        {
            resultString = value.ToString("R", CultureInfo.InvariantCulture);
            return true;
        }

        protected override bool DeserializeValueType(string value, out float result)
        {
            if (string.IsNullOrEmpty(value))
            {
                result = 0;
                return true;
            }

            return float.TryParse(value,
                NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent,
                CultureInfo.InvariantCulture, out result);
        }

        public SingleKeyFrameDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<KeyValuePair<long, float>>, CollectionPropertyValue<KeyValuePair<long, float>>> description)
            : base(owner, description)
        {
        }

    }       // class SingleKeyFrameDesignTimeProperty

    /// <summary>
    /// Property type whose shared Instance creates SingleKeyFrameDesignTimeProperty objects for
    /// float key frames.
    /// </summary>
    internal sealed class SingleKeyFramePropertyTypePrototype : CollectionPropertyType<KeyValuePair<long, float>>
    {
        public SingleKeyFramePropertyTypePrototype(string name)
            : base(name)
        {
        }

        public static readonly SingleKeyFramePropertyTypePrototype Instance = new SingleKeyFramePropertyTypePrototype("SingleKeyFramePropertyType");

        protected override DesignTimeProperty<CollectionPropertyValue<KeyValuePair<long, float>>> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<KeyValuePair<long, float>>, CollectionPropertyValue<KeyValuePair<long, float>>> description)
        {
            return new SingleKeyFrameDesignTimeProperty(owner, description);
        }
    }

    internal static class SingleKeyFramePropertyType
    {
        public static readonly CollectionPropertyType<KeyValuePair<long, float>> Type = SingleKeyFramePropertyTypePrototype.Instance;
    }

    #endregion             // CollectionPropertyType implementation for collection properties of type KeyValuePair<long, float>

    #region CollectionPropertyType implementation for collection properties of type KeyValuePair<long, int>

    /// <summary>
    /// Int key frame property with plain invariant text in both directions.
    /// </summary>
    internal sealed class IntegerKeyFrameDesignTimeProperty : KeyFrameDesignTimePropertyBase<int>
    {
        protected override bool SerializeValueType(int value, out string resultString)
        {
            resultString = value.ToString(CultureInfo.InvariantCulture);
            return true;
        }

        protected override bool DeserializeValueType(string value, out int result)
        {
            if (string.IsNullOrEmpty(value))
            {
                result = 0;
                return true;
            }

            // NumberStyles.Integer rejects separators, decimal points and exponents, so "1,000"
            // and "2.0" fail, while " +7 " reads as 7. Values outside the int range also fail.
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
        }

        public IntegerKeyFrameDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<KeyValuePair<long, int>>, CollectionPropertyValue<KeyValuePair<long, int>>> description)
            : base(owner, description)
        {
        }

    }       // class IntegerKeyFrameDesignTimeProperty

    /// <summary>
    /// Property type whose shared Instance creates IntegerKeyFrameDesignTimeProperty objects.
    /// </summary>
    internal sealed class IntegerKeyFramePropertyTypePrototype : CollectionPropertyType<KeyValuePair<long, int>>
    {
        public IntegerKeyFramePropertyTypePrototype(string name)
            : base(name)
        {
        }

        public static readonly IntegerKeyFramePropertyTypePrototype Instance = new IntegerKeyFramePropertyTypePrototype("IntegerKeyFramePropertyType");

        protected override DesignTimeProperty<CollectionPropertyValue<KeyValuePair<long, int>>> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<KeyValuePair<long, int>>, CollectionPropertyValue<KeyValuePair<long, int>>> description)
        {
            return new IntegerKeyFrameDesignTimeProperty(owner, description);
        }
    }

    internal static class IntegerKeyFramePropertyType
    {
        public static readonly CollectionPropertyType<KeyValuePair<long, int>> Type = IntegerKeyFramePropertyTypePrototype.Instance;
    }

    #endregion             // CollectionPropertyType implementation for collection properties of type KeyValuePair<long, int>

    #region CollectionPropertyType implementation for collection properties of type KeyValuePair<long, bool>

    internal sealed class BooleanKeyFrameDesignTimeProperty : KeyFrameDesignTimePropertyBase<bool>
    {
        protected override bool SerializeValueType(bool value, out string resultString)
        {
            // Invariant formatting writes "True" or "False".
            resultString = value.ToString(CultureInfo.InvariantCulture);
            return true;
        }

        protected override bool DeserializeValueType(string value, out bool result)
        {
            // Unlike the numeric kinds, missing text reads as true rather than a zero-like false.
            if (string.IsNullOrEmpty(value))
            {
                result = true;
                return true;
            }

            // bool.TryParse accepts "True" or "False" in any letter case, with surrounding white
            // space; anything else, such as "1", makes the load fail.
            return bool.TryParse(value, out result);
        }

        public BooleanKeyFrameDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<KeyValuePair<long, bool>>, CollectionPropertyValue<KeyValuePair<long, bool>>> description)
            : base(owner, description)
        {
        }

    }       // class BooleanKeyFrameDesignTimeProperty

    /// <summary>
    /// Property type whose shared Instance creates BooleanKeyFrameDesignTimeProperty objects.
    /// </summary>
    internal sealed class BooleanKeyFramePropertyTypePrototype : CollectionPropertyType<KeyValuePair<long, bool>>
    {
        public BooleanKeyFramePropertyTypePrototype(string name)
            : base(name)
        {
        }

        public static readonly BooleanKeyFramePropertyTypePrototype Instance = new BooleanKeyFramePropertyTypePrototype("BooleanKeyFramePropertyType");

        protected override DesignTimeProperty<CollectionPropertyValue<KeyValuePair<long, bool>>> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<KeyValuePair<long, bool>>, CollectionPropertyValue<KeyValuePair<long, bool>>> description)
        {
            return new BooleanKeyFrameDesignTimeProperty(owner, description);
        }
    }

    internal static class BooleanKeyFramePropertyType
    {
        public static readonly CollectionPropertyType<KeyValuePair<long, bool>> Type = BooleanKeyFramePropertyTypePrototype.Instance;
    }

    #endregion             // CollectionPropertyType implementation for collection properties of type KeyValuePair<long, bool>

    #region Animation base class

    /// <summary>
    /// Represents the content class all key frame animations are based on.
    /// </summary>
    internal static class AnimationBaseClassDescription
    {
        /// <summary>
        /// The cast on null picks the ContentClass constructor overload that takes a property list.
        /// A bare null would also match the overload whose fourth parameter is a base ContentClass.
        /// The class is therefore created with no base class argument and no properties.
        /// KeyFrameAnimationDescription.Class and the classes built on it derive from this one.
        /// </summary>
        public static readonly ContentClass Class = new ContentClass("AnimationBaseClass", "209abdb0-9994-465c-aa96-4b6d0595145f", ContentModelClassDescriptions.AnimationDescription, (IEnumerable<ContentObjectPropertyDescriptor>)null);
    }       // class AnimationBaseClassDescription

    #endregion             // Animation base class

    #region ObjectRefPropertyType implementation for key frame animations

    /// <summary>
    /// Represents the object reference property type for key frame animations.
    /// </summary>
    internal static class KeyFrameAnimationObjectRefPropertyType
    {
        /// <summary>
        /// Represents the object reference property type used for key frame animations.
        /// </summary>
        public static readonly ObjectRefPropertyType Type = new ObjectRefPropertyType("AnimationBaseClass", AnimationBaseClassDescription.Class);
    }       // class KeyFrameAnimationObjectRefPropertyType

    #endregion             // ObjectRefPropertyType implementation for key frame animations

    #region Object types of content model properties

    /// <summary>
    /// Holds object type names. KeyFramePropertyTypeObjectType is the one
    /// KeyFrameAnimationDescription.CreateClass attaches to the KeyFrames collection descriptor.
    /// The fields are static readonly rather than const, so their values are read from this class
    /// at run time instead of being copied into callers.
    /// </summary>
    internal sealed class ContentModelObjectTypes
    {
        public static readonly string KeyFramePropertyTypeObjectType = "KeyFramePropertyTypeObjectType";
        public static readonly string ReservedObjectType1 = "ReservedObjectType1";
        public static readonly string ReservedObjectType2 = "ReservedObjectType2";
        public static readonly string ReservedObjectType3 = "ReservedObjectType3";
        public static readonly string ReservedObjectType4 = "ReservedObjectType4";
        public static readonly string ReservedObjectType5 = "ReservedObjectType5";
        public static readonly string ReservedObjectType6 = "ReservedObjectType6";
    }       // class ContentModelObjectTypes

    #endregion             // Object types of content model properties

}
