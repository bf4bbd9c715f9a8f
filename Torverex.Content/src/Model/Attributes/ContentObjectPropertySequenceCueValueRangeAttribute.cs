/*
 * Attribute carrying a minimum and a maximum for a property's sequence cue values. The attribute
 * type is registered once, and that registered ID is reported through both the static AttributeID
 * and the instance ID.
 */
using System;

namespace Torverex.Content.Model.Attributes
{
    public class ContentObjectPropertySequenceCueValueRangeAttribute : ContentObjectPropertyAttribute
    {
        private readonly IComparable _min;
        private readonly IComparable _max;

        private static readonly int AttributeTypeID = RegisterAttributeType(typeof(ContentObjectPropertySequenceCueValueRangeAttribute));

        /// <summary>
        /// Keeps the registration above ahead of the first instance, which the base constructor checks.
        /// </summary>
        static ContentObjectPropertySequenceCueValueRangeAttribute()
        {
        }

        public ContentObjectPropertySequenceCueValueRangeAttribute(IComparable min, IComparable max)
        {
            _min = min;
            _max = max;

            // Equal bounds are allowed. min must not be null, since CompareTo is called on it.
            // Both bounds should be of the same type; for example, Int32.CompareTo throws
            // ArgumentException when given a Double.
            if (min.CompareTo(max) > 0)
                throw new ArgumentException("The range maximum cannot be smaller than the range minimum.");
        }

        public IComparable Min
        {
            get { return _min; }
        }

        public IComparable Max
        {
            get { return _max; }
        }

        public static int AttributeID
        {
            get { return AttributeTypeID; }
        }

        public override int ID
        {
            get { return AttributeID; }
        }

    }
}
