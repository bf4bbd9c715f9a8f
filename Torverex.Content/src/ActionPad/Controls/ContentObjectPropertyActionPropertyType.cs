/*
 * Defines the "ContentObjectPropertyAction" property type and creates its properties: a
 * ContentObjectPropertyActionDesignTimeProperty for design-time objects, which rebuilds its value
 * in a resolve step after loading, and a generic ApGenericRuntimeProperty for runtime objects.
 * Callers normally use the static Instance.
 */
using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls
{
    /// <summary>
    /// Platform property type for ContentObjectPropertyAction's property type.
    /// </summary>
    internal sealed class ContentObjectPropertyActionPropertyType : ValueTypePropertyType<ContentObjectPropertyAction>
    {
        #region Construction

        /// <summary>
        /// Unlike the other property types here, this constructor is public, so instances other
        /// than Instance can be created.
        /// </summary>
        public ContentObjectPropertyActionPropertyType()
            : base("ContentObjectPropertyAction")
        {
        }

        #endregion
        #region Singleton access

        /// <summary>
        /// Gets a singleton instance.
        /// </summary>
        public static readonly ContentObjectPropertyActionPropertyType Instance = new ContentObjectPropertyActionPropertyType();

        #endregion
        #region Overrides

        /// <summary>
        /// The base class calls this once per design-time property, passing the descriptor that
        /// supplies the initial value.
        /// </summary>
        protected sealed override DesignTimeProperty<ContentObjectPropertyAction> CreateDesignTimeInstance(
            DesignTimeContentObject owner,
            ContentObjectPropertyDescriptor<ContentObjectPropertyAction, ContentObjectPropertyAction> description)
        {
            return new ContentObjectPropertyActionDesignTimeProperty(owner, description);
        }

        protected sealed override RuntimeProperty<ContentObjectPropertyAction> CreateRuntimeInstance(
            RuntimeContentObject owner,
            ContentObjectPropertyDescriptor<ContentObjectPropertyAction, ContentObjectPropertyAction> description)
        {
            return new ApGenericRuntimeProperty<ContentObjectPropertyAction>(owner, description);
        }

        #endregion
    }
}
