using Torverex.Content.Model.Attributes;
using Torverex.Base.Data.Serialization;

namespace Torverex.Content.Model
{
    #region ShortProperty class

    /// <summary>
    /// Provides the property type used for <see cref="short"/> values.
    /// </summary>
    internal static class ShortProperty
    {
        /// <summary>
        /// The property type for <see cref="short"/> values.
        /// </summary>
        public static readonly ValueTypePropertyType<short> Type = ShortPropertyType.Type;
    }
    #endregion
    #region ShortPropertyDescriptor class

    /// <summary>
    /// Defines a value-type property whose values are represented by <see cref="short"/>.
    /// </summary>
    internal sealed class ShortPropertyDescriptor : ValueTypePropertyDescriptor<short>
    {
        #region ShortPropertyDescriptor Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="identifier">The property identifier.</param>
        /// <param name="displayName">The property display name.</param>
        /// <param name="initialValue">The initial value.</param>
        /// <param name="access"><see cref="ContentObjectPropertyAccess"/></param>
        /// <param name="description">The optional property description.</param>
        /// <param name="category">The (display) category associated with the property.</param>
        public ShortPropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access, short initialValue = 0, string description = null, string category = null) : base(identifier, displayName, ShortProperty.Type, initialValue, access, description, category)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <param name="access"><see cref="ContentObjectPropertyAccess"/></param>
        /// <param name="initialValue">The initial value.</param>
        /// <param name="description">The optional property description.</param>
        /// <param name="category">The (display) category associated with the property.</param>
        public ShortPropertyDescriptor(string name, ContentObjectPropertyAccess access, short initialValue = 0, string description = null, string category = null) : base(name, ShortProperty.Type, initialValue, access, description, category)
        {
        }
        #endregion
    }
    #endregion
}
