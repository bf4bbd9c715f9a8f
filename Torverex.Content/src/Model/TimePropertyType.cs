/*
 * Defines the Time property type over long values: it persists them through LongSerializer and
 * builds the matching design-time or runtime property for an owner.
 */
using Torverex.Base.Data.Serialization;

namespace Torverex.Content.Model;

internal sealed class TimePropertyType : ValueTypePropertyType<long>
{
    public static readonly TimePropertyType Instance = new TimePropertyType();

    /// <summary>
    /// The stored value is a long, so the long serializer handles it.
    /// </summary>
    private TimePropertyType()
        : base("Time", LongSerializer.Instance)
    {
    }

    protected override DesignTimeProperty<long> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<long, long> description)
    {
        return new TimeDesignTimeProperty(owner, description);
    }

    protected override RuntimeProperty<long> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<long, long> description)
    {
        return new TimeRuntimeProperty(owner, description);
    }
}
