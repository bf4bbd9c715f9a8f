/*
 * Defines the "State" property type for StateActionObject values and creates its properties.
 * Design-time objects get a StateActionObjectDesignTimeProperty, which parses saved pairs directly
 * on load. Runtime objects get a generic ApGenericRuntimeProperty.
 */
using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls
{
    /// <summary>
    /// Platform object property type whose values are StateActionObjects.
    /// </summary>
    internal sealed class StateActionObjectPropertyType : ValueTypePropertyType<StateActionObject>
    {
        #region Construction

        /// <summary>
        /// The constructor is private, so the static Instance is the only instance outside this
        /// class.
        /// </summary>
        private StateActionObjectPropertyType() : base("State")
        {
        }

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static readonly StateActionObjectPropertyType Instance = new StateActionObjectPropertyType();

        #endregion
        #region Overrides

        protected sealed override DesignTimeProperty<StateActionObject> CreateDesignTimeInstance(
            DesignTimeContentObject owner,
            ContentObjectPropertyDescriptor<StateActionObject, StateActionObject> description)
        {
            return new StateActionObjectDesignTimeProperty(owner, description);
        }

        protected sealed override RuntimeProperty<StateActionObject> CreateRuntimeInstance(
            RuntimeContentObject owner,
            ContentObjectPropertyDescriptor<StateActionObject, StateActionObject> description)
        {
            return new ApGenericRuntimeProperty<StateActionObject>(owner, description);
        }

        #endregion
    }
}
