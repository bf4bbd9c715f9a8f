/*
 * Descriptor for long properties, bound to LongProperty.Type. One constructor takes a separate
 * identifier and display name, the other a single name. In both, the initial value defaults to 0.
 */
using System;

namespace Torverex.Content.Model
{
  /// <summary>
  /// LongProperty description entity.
  /// </summary>
  internal sealed class LongPropertyDescriptor : ValueTypePropertyDescriptor<long>
  {
    public LongPropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access, long initialValue = 0, string description = null, string category = null)
      : base(identifier, displayName, LongProperty.Type, initialValue, access, description, category)
    {
    }

    public LongPropertyDescriptor(string name, ContentObjectPropertyAccess access, long initialValue = 0, string description = null, string category = null)
      : base(name, LongProperty.Type, initialValue, access, description, category)
    {
    }
  }
}
