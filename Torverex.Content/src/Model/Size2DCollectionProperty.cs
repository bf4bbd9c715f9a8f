using System;

using Torverex.Base.Data.Serialization;
using Torverex.Content.Model.Attributes;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    #region Size2DCollectionProperty class

    /// <summary>
    /// Provides the property type used for collections of <see cref="Size2D"/> values.
    /// </summary>
    internal static class Size2DCollectionProperty
    {
        /// <summary>
        /// The property type for collections of <see cref="Size2D"/> values.
        /// </summary>
        public static readonly CollectionPropertyType<Size2D> Type = Size2DCollectionPropertyType.Type;
    }
    #endregion
    #region Size2DCollectionPropertyDescriptor class

    /// <summary>
    /// Defines a collection property whose values are represented by <see cref="Size2D"/>.
    /// </summary>
    internal sealed class Size2DCollectionPropertyDescriptor : ValueTypePropertyDescriptor<CollectionPropertyValue<Size2D>>
    {
        #region Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="identifier">The identifier of the property.</param>
        /// <param name="displayName">The display name of the property.</param>
        /// <param name="access"><see cref="ContentObjectPropertyAccess"/></param>
        /// <param name="initialValue">The initial collection value of the property.</param>
        /// <param name="description">The optional description of the property.</param>
        /// <param name="category">The (display) category associated with the property.</param>
        public Size2DCollectionPropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access, CollectionPropertyValue<Size2D> initialValue = null, string description = null, string category = null) : base(identifier, displayName, Size2DCollectionProperty.Type, initialValue, access, description, category)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="access"><see cref="ContentObjectPropertyAccess"/></param>
        /// <param name="initialValue">The initial collection value of the property.</param>
        /// <param name="description">The optional description of the property.</param>
        /// <param name="category">The (display) category associated with the property.</param>
        public Size2DCollectionPropertyDescriptor(string name, ContentObjectPropertyAccess access, CollectionPropertyValue<Size2D> initialValue = null, string description = null, string category = null) : base(name, Size2DCollectionProperty.Type, initialValue, access, description, category)
        {
        }

        #endregion
    }
    #endregion
}
