/*
 * Implements the bool property type as a single shared instance, named Bool and serialized with
 * BoolSerializer. The type is the factory for per-object properties: it creates a design-time or a
 * runtime property for an owner, and both start from the descriptor's initial value.
 */
using Torverex.Base.Data.Serialization;
using Torverex.Base.Collections;
using Torverex.Content.Model.Attributes;

namespace Torverex.Content.Model
{
    sealed class BoolPropertyType : ValueTypePropertyType<bool>
    {

        /// <summary>
        /// Private so that Instance stays the only object of this type.
        /// </summary>
        private BoolPropertyType()
            : base("Bool", BoolSerializer.Instance)
        {
        }

        protected override DesignTimeProperty<bool> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<bool, bool> description)
        {
            return new BoolPropertyDesignTime(owner, description);
        }

        protected override RuntimeProperty<bool> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<bool, bool> description)
        {
            return new BoolPropertyRuntime(owner, description);
        }

        public static readonly BoolPropertyType Instance = new BoolPropertyType();
    }

    sealed class BoolPropertyDesignTime : DesignTimeProperty<bool>
    {
        /// <summary>
        /// Seeds the value from the descriptor, so each new design-time object begins with the same
        /// default.
        /// </summary>
        internal BoolPropertyDesignTime(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<bool, bool> description)
            : base(owner, description, description.InitialValue)
        {
        }
    }

    sealed class BoolPropertyRuntime : RuntimeProperty<bool>
    {
        public BoolPropertyRuntime(RuntimeContentObject owner, ContentObjectPropertyDescriptor<bool, bool> description)
            : base(owner, description, description.InitialValue)
        {
        }
    }
}
