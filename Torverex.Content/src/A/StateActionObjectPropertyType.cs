/*
 * Provides the single property type for StateActionObject values under the name "ActionStates". At
 * design time it creates the property that saves and loads the value. At run time it creates a QV
 * instance.
 */
using Torverex.Content.ActionPad.Controls;
using Torverex.Content.Model;

namespace A
{
    internal sealed class StateActionObjectPropertyType : ValueTypePropertyType<StateActionObject>
    {
        public static readonly StateActionObjectPropertyType Instance = new StateActionObjectPropertyType();
        /// <summary>
        /// The constructor is private, so Instance is the only object of this type.
        /// </summary>
        private StateActionObjectPropertyType()
            : base("ActionStates", null)
        { }

        protected override DesignTimeProperty<StateActionObject> CreateDesignTimeInstance(DesignTimeContentObject owner,
            ContentObjectPropertyDescriptor<StateActionObject, StateActionObject> description)
        {
            return new StateActionObjectDesignTimeProperty(owner, description);
        }

        protected override RuntimeProperty<StateActionObject> CreateRuntimeInstance(RuntimeContentObject owner,
            ContentObjectPropertyDescriptor<StateActionObject, StateActionObject> description)
        {
            return new QV<StateActionObject>(owner, description);
        }
    }
}
