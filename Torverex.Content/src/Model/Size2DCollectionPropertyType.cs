using System;

using Torverex.Content.Model.Attributes;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    /// <summary>
    /// <see cref="CollectionPropertyType{T}"/> for collection values of type <see cref="Size2D"/>.
    /// </summary>
    internal sealed class Size2DCollectionPropertyType : CollectionPropertyType<Size2D>
    {
        #region Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">The name of the property type.</param>
        private Size2DCollectionPropertyType(string name) : base(name)
        {
        }
        #endregion
        #region Properties

        /// <summary>
        /// Singleton instance of this property type.
        /// </summary>
        public static readonly Size2DCollectionPropertyType Type = new Size2DCollectionPropertyType(Resources.Size2DCollectionPropertyType.Name);
        #endregion
        #region Methods

        /// <summary>
        /// Creates a new <see cref="CollectionDesignTimeProperty{T}"/> instance.
        /// </summary>
        /// <param name="owner">The owning <see cref="DesignTimeContentObject"/> instance.</param>
        /// <param name="description">The property's description.</param>
        /// <returns>The new <see cref="CollectionDesignTimeProperty{T}"/> instance.</returns>
        protected override DesignTimeProperty<CollectionPropertyValue<Size2D>> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<Size2D>, CollectionPropertyValue<Size2D>> description)
        {
            // Only a design-time factory is overridden here; runtime creation is left to the
            // CollectionPropertyType base class.
            return new Size2DCollectionDesignTimeProperty(owner, description);
        }
        #endregion
    }
}
