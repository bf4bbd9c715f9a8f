using System;

using Torverex.Content.Model.Attributes;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    /// <summary>
    /// <see cref="CollectionPropertyType{T}"/> for collection values of type <see cref="Size3D"/>.
    /// </summary>
    internal sealed class Size3DCollectionPropertyType : CollectionPropertyType<Size3D>
    {
        #region Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">The name of the property type.</param>
        private Size3DCollectionPropertyType(string name) : base(name)
        {
        }
        #endregion
        #region Properties

        /// <summary>
        /// Singleton instance of this property type.
        /// </summary>
        public static readonly Size3DCollectionPropertyType Type = new Size3DCollectionPropertyType(Resources.Size3DCollectionPropertyType.Name);
        #endregion
        #region Methods

        /// <summary>
        /// Creates a new <see cref="CollectionDesignTimeProperty{T}"/> instance.
        /// </summary>
        /// <param name="owner">The owning <see cref="DesignTimeContentObject"/> instance.</param>
        /// <param name="description">The property's description.</param>
        /// <returns>The new <see cref="CollectionDesignTimeProperty{T}"/> instance.</returns>
        protected override DesignTimeProperty<CollectionPropertyValue<Size3D>> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<Size3D>, CollectionPropertyValue<Size3D>> description)
        {
            // Only the design-time factory is overridden; runtime creation falls to the
            // CollectionPropertyType base class.
            return new Size3DCollectionDesignTimeProperty(owner, description);
        }
        #endregion
    }
}
