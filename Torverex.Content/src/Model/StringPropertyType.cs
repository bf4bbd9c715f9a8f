/*
 * Defines the String property type: it pairs the name with StringSerializer and builds the
 * design-time or runtime string property for an owner and descriptor.
 */
using Torverex.Base.Data.Serialization;

namespace Torverex.Content.Model;

internal sealed class StringPropertyType : ValueTypePropertyType<string>
{
    /// <summary>
    /// Sole instance, since the constructor is private; descriptors for string properties share
    /// this one object.
    /// </summary>
    public static readonly StringPropertyType Instance = new StringPropertyType();

    private StringPropertyType()
        : base("String", StringSerializer.Instance)
    {
    }

    protected override DesignTimeProperty<string> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<string, string> description)
    {
        return new StringDesignTimeProperty(owner, description);
    }

    protected override RuntimeProperty<string> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<string, string> description)
    {
        return new StringRuntimeProperty(owner, description);
    }
}
