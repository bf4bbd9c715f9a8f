/*
 * Singleton property type for long values. It registers the name "Long" and
 * LongSerializer.Instance with its base, and its factories create LongDesignTimeProperty and
 * LongRuntimeProperty objects.
 */
using Torverex.Base.Data.Serialization;

namespace Torverex.Content.Model
{
  /// <summary>
  /// Providing type information and operations for long properties.
  /// </summary>
  internal sealed class LongPropertyType : ValueTypePropertyType<long>
  {
    /// <summary>
    /// This is the only instance, because the constructor is private.
    /// </summary>
    public static readonly LongPropertyType Instance = new LongPropertyType();

    private LongPropertyType()
      : base("Long", LongSerializer.Instance)
    {
    }

    protected override DesignTimeProperty<long> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<long, long> description)
    {
      return new LongDesignTimeProperty(owner, description);
    }

    protected override RuntimeProperty<long> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<long, long> description)
    {
      return new LongRuntimeProperty(owner, description);
    }
  }
}
