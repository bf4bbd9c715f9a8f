/*
 * A design-time property holding a struct, IConvertible value such as an enum. It starts at the
 * descriptor's InitialValue.
 */
using System;

namespace Torverex.Content.Model
{
    internal sealed class EnumDesignTimeProperty<TEnumType> : DesignTimeProperty<TEnumType>
      where TEnumType : struct, IConvertible
    {
        internal EnumDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<TEnumType, TEnumType> description)
          : base(owner, description, description.InitialValue)
        {
        }
    }
}
