/*
 * Defines the "Color" property type for ColorActionObject values and acts as a factory for its
 * per-object properties. When a property of this type is created, design-time objects get a
 * ColorActionObjectDesignTimeProperty and runtime objects get a generic ApGenericRuntimeProperty.
 * Callers use the static Instance.
 */
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls
{
    /// <summary>
    /// Platform object property type whose values are ColorActionObjects.
    /// </summary>
    internal sealed class ColorActionObjectPropertyType : ValueTypePropertyType<ColorActionObject>
    {
        #region Construction

        /// <summary>
        /// The constructor is private, so Instance is the only instance outside this class; "Color"
        /// is the type name passed to the base.
        /// </summary>
        private ColorActionObjectPropertyType() : base("Color")
        {
        }

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static readonly ColorActionObjectPropertyType Instance = new ColorActionObjectPropertyType();

        #endregion
        #region Overrides

        protected sealed override DesignTimeProperty<ColorActionObject> CreateDesignTimeInstance(
            DesignTimeContentObject owner,
            ContentObjectPropertyDescriptor<ColorActionObject, ColorActionObject> description)
        {
            return new ColorActionObjectDesignTimeProperty(owner, description);
        }

        protected sealed override RuntimeProperty<ColorActionObject> CreateRuntimeInstance(
            RuntimeContentObject owner,
            ContentObjectPropertyDescriptor<ColorActionObject, ColorActionObject> description)
        {
            return new ApGenericRuntimeProperty<ColorActionObject>(owner, description);
        }

        #endregion
    }
}
