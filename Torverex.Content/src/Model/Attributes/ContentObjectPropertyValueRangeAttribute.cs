using System;

namespace Torverex.Content.Model.Attributes
{
    /// <summary>
    /// Limits the value of a property to a range; both bounds belong to the range.
    /// </summary>
    public class ContentObjectPropertyValueRangeAttribute : ContentObjectPropertyAttribute
    {
        private readonly object _min;
        private readonly object _max;

        private static readonly int AttributeTypeID = RegisterAttributeType(typeof(ContentObjectPropertyValueRangeAttribute));

        /// <summary>
        /// An explicit static constructor makes the registration above run before the first
        /// instance is built, which the base constructor checks.
        /// </summary>
        static ContentObjectPropertyValueRangeAttribute()
        {
        }

        /// <summary>
        /// Bounds that are not comparable (for example sizes) are kept as given and not checked
        /// against each other.
        /// </summary>
        public ContentObjectPropertyValueRangeAttribute(object min, object max)
        {
            _min = min;
            _max = max;

            if (min is IComparable comparableMin && comparableMin.CompareTo(max) > 0)
                throw new ArgumentException("The range maximum cannot be smaller than the range minimum.");
        }

        public object Min
        {
            get { return _min; }
        }

        public object Max
        {
            get { return _max; }
        }

        /// <summary>
        /// Gets whether the value lies inside the range; a value of another type than the bounds
        /// is outside.
        /// </summary>
        public bool IsInRange(object value)
        {
            if (value == null || value.GetType() != _min.GetType() || !(_min is IComparable min) || !(_max is IComparable max))
            {
                return false;
            }

            return min.CompareTo(value) <= 0 && max.CompareTo(value) >= 0;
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
