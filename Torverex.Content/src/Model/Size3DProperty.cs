using System;

using Torverex.Base.Data.Serialization;
using Torverex.Content.Model.Attributes;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    #region Size3DProperty class

    /// <summary>
    /// Provides the property type used for <see cref="Size3D"/> values.
    /// </summary>
    internal static class Size3DProperty
    {
        /// <summary>
        /// The property type for <see cref="Size3D"/> values.
        /// </summary>
        public static readonly ValueTypePropertyType<Size3D> Type = Size3DPropertyType.Type;
    }
    #endregion
    #region Size3DPropertyDescriptor class

    /// <summary>
    /// Defines a value-type property whose values are represented by <see cref="Size3D"/>.
    /// </summary>
    internal sealed class Size3DPropertyDescriptor : ValueTypePropertyDescriptor<Size3D>
    {
        #region Size3DPropertyDescriptor Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="identifier">The property identifier.</param>
        /// <param name="displayName">The property display name.</param>
        /// <param name="initialValue">The initial value.</param>
        /// <param name="access"><see cref="ContentObjectPropertyAccess"/></param>
        /// <param name="description">The optional property description.</param>
        /// <param name="category">The (display) category associated with the property.</param>
        public Size3DPropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access, Size3D initialValue = new Size3D(), string description = null, string category = null) : base(identifier, displayName, Size3DProperty.Type, initialValue, access, description, category)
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
        public Size3DPropertyDescriptor(string name, ContentObjectPropertyAccess access, Size3D initialValue = new Size3D(), string description = null, string category = null) : base(name, Size3DProperty.Type, initialValue, access, description, category)
        {
        }
        #endregion
    }
    #endregion
}
