using System;

using Torverex.Base.Data.Serialization;
using Torverex.Content.Model.Attributes;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    #region Size2DPropertyDescriptor class

    /// <summary>
    /// Defines a value-type property whose values are represented by <see cref="Size2D"/>.
    /// </summary>
    public sealed class Size2DPropertyDescriptor : ValueTypePropertyDescriptor<Size2D>
    {
        #region Size2DPropertyDescriptor Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="identifier">The property identifier.</param>
        /// <param name="displayName">The property display name.</param>
        /// <param name="initialValue">The initial value.</param>
        /// <param name="access"><see cref="ContentObjectPropertyAccess"/></param>
        /// <param name="description">The optional property description.</param>
        /// <param name="category">The (display) category associated with the property.</param>
        public Size2DPropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access, Size2D initialValue = new Size2D(), string description = null, string category = null) : base(identifier, displayName, Size2DProperty.Type, initialValue, access, description, category)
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
        public Size2DPropertyDescriptor(string name, ContentObjectPropertyAccess access, Size2D initialValue = new Size2D(), string description = null, string category = null) : base(name, Size2DProperty.Type, initialValue, access, description, category)
        {
        }
        #endregion
    }
    #endregion
}
