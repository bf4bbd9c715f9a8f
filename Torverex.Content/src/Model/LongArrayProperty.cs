/*
 * Defines the long[] property kind in one place. It holds design-time and runtime property classes
 * that start from the descriptor's InitialValue, a descriptor that binds to the shared type, and
 * the singleton type with its serializer and factories. LongArrayProperty.Type is the same object
 * as LongArrayPropertyType.Instance. Every LongArrayPropertyDescriptor therefore points at that
 * one type, whose factories produce the matching property classes.
 */
using System;
using Torverex.Base.Data.Serialization;

namespace Torverex.Content.Model
{
  internal sealed class LongArrayDesignTimeProperty : DesignTimeProperty<long[]>
  {
    internal LongArrayDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<long[], long[]> description)
      : base(owner, description, description.InitialValue)
    {
    }
  }

  internal static class LongArrayProperty
  {
    /// <summary>
    /// Exposes the singleton through the base-type field that the descriptors pass on.
    /// </summary>
    public static readonly ValueTypePropertyType<long[]> Type = LongArrayPropertyType.Instance;
  }

  /// <summary>
  /// LongArrayContainer description entity.
  /// </summary>
  internal sealed class LongArrayPropertyDescriptor : ValueTypePropertyDescriptor<long[]>
  {
    /// <summary>
    /// initialValue defaults to null, so a new property holds no array until one is set.
    /// </summary>
    public LongArrayPropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access, long[] initialValue = null, string description = null, string category = null)
      : base(identifier, displayName, LongArrayProperty.Type, initialValue, access, description, category)
    {
    }

    public LongArrayPropertyDescriptor(string name, ContentObjectPropertyAccess access, long[] initialValue = null, string description = null, string category = null)
      : base(name, LongArrayProperty.Type, initialValue, access, description, category)
    {
    }
  }

  /// <summary>
  /// Property type providing type information and operations for LongArrayProperty properties.
  /// </summary>
  internal sealed class LongArrayPropertyType : ValueTypePropertyType<long[]>
  {
    public static readonly LongArrayPropertyType Instance = new LongArrayPropertyType();

    /// <summary>
    /// The constructor is private, so Instance is the only object. It registers the name "Long[]"
    /// and LongArraySerializer.Instance with the base.
    /// </summary>
    private LongArrayPropertyType()
      : base("Long[]", LongArraySerializer.Instance)
    {
    }

    protected override DesignTimeProperty<long[]> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<long[], long[]> description)
    {
      return new LongArrayDesignTimeProperty(owner, description);
    }

    protected override RuntimeProperty<long[]> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<long[], long[]> description)
    {
      return new LongArrayRuntimeProperty(owner, description);
    }
  }

  /// <summary>
  /// LongArray entity that holds a long[] value.
  /// </summary>
  internal sealed class LongArrayRuntimeProperty : RuntimeProperty<long[]>
  {
    public LongArrayRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<long[], long[]> description)
      : base(owner, description, description.InitialValue)
    {
    }
  }
}
