/*
 * Supplies the property type behind DoubleKeyFramePropertyType.Type. One shared prototype is
 * created under its name string, and its CreateDesignTimeInstance builds a
 * DoubleKeyFrameDesignTimeProperty that saves and loads double key frames in the default invariant
 * number format.
 */
using System;
using System.Collections.Generic;

namespace Torverex.Content.Model.Animation
{
    #region CollectionPropertyType object implementation

    /// <summary>
    /// Represents the collection property type used for key frames of type <code>Double</code>.
    /// </summary>
    internal sealed class DoubleKeyFramePropertyTypePrototype : CollectionPropertyType<KeyValuePair<long, double>>
    {
        #region Constructors

        public DoubleKeyFramePropertyTypePrototype(string name)
            : base(name)
        {
        }

        #endregion             // Constructor

        #region Implementation of predefined object type

        /// <summary>
        /// DoubleKeyFramePropertyType.Type reads this field during its own static initialization,
        /// so both refer to the same object.
        /// </summary>
        public static readonly DoubleKeyFramePropertyTypePrototype Instance = new DoubleKeyFramePropertyTypePrototype("DoubleKeyFramePropertyType");

        #endregion             // Implementation of predefined object type

        protected override DesignTimeProperty<CollectionPropertyValue<KeyValuePair<long, double>>> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<KeyValuePair<long, double>>, CollectionPropertyValue<KeyValuePair<long, double>>> description)
        {
            // A new design-time property is built for each owner and descriptor, while the
            // prototype itself stays shared.
            return new DoubleKeyFrameDesignTimeProperty(owner, description);
        }

    }

    #endregion             // CollectionPropertyType object implementation
}
