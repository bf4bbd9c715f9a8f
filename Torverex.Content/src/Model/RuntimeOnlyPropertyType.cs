/*
 * Base for property types that can only be created on runtime objects. The serializer passed to
 * the base is null, and the sealed design-time factory always throws InvalidOperationException, so
 * no subclass can allow design-time use.
 */
using System;

namespace Torverex.Content.Model
{
	internal abstract class RuntimeOnlyPropertyType<TValueType> : ValueTypePropertyType<TValueType>
	{
		protected RuntimeOnlyPropertyType(string name) : base(name, null)
		{
		}

		protected sealed override DesignTimeProperty<TValueType> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<TValueType, TValueType> description)
		{
			throw new InvalidOperationException("This content object property is not supported at design time.");
		}

		protected override RuntimeProperty<TValueType> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<TValueType, TValueType> description)
		{
			return new BaseRuntimeProperty<TValueType>(owner, description);
		}
	}
}
