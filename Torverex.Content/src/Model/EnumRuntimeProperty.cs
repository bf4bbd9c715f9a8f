/*
 * A runtime counterpart for struct, IConvertible values such as enums. The constructor starts the
 * value at the descriptor's InitialValue.
 */
using System;

namespace Torverex.Content.Model
{
    internal sealed class EnumRuntimeProperty<TEnumType> : RuntimeProperty<TEnumType>
      where TEnumType : struct, IConvertible
    {
        public EnumRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<TEnumType, TEnumType> description)
          : base(owner, description, description.InitialValue)
        {
        }
    }
}
