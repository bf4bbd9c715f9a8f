/*
 * Defines a property type for enum values that serializes through the shared EnumSerializer and
 * supplies enum-specific design-time and runtime property objects.
 */
using System;
using Torverex.Base.Data.Serialization;

namespace Torverex.Content.Model
{
	public sealed class EnumPropertyType<TEnumType> : ValueTypePropertyType<TEnumType>, IEnumPropertyTypeBase where TEnumType : struct, IConvertible
	{

		/// <summary>
		/// The name goes to the base along with the one serializer instance for this enum type.
		/// </summary>
		public EnumPropertyType(string name)
            : base(name, EnumSerializer<TEnumType>.Instance)
        {
        }

        /// <summary>
        /// Overrides the base factories so both design-time and runtime owners get enum-specific
        /// property objects.
        /// </summary>
        protected override DesignTimeProperty<TEnumType> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<TEnumType, TEnumType> description)
        {
			return new DesignTimeEnumProperty<TEnumType>(owner, description);
        }

        protected override RuntimeProperty<TEnumType> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<TEnumType, TEnumType> description)
        {
			return new RuntimeEnumProperty<TEnumType>(owner, description);
        }

    }
}
