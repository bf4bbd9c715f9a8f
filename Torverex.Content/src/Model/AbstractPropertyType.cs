/*
 * Abstract generic property type, named after its value type, whose design-time and runtime
 * instance factories are sealed and both throw InvalidOperationException, so no subclass can
 * create property instances.
 */
using System;

namespace Torverex.Content.Model;

public abstract class AbstractPropertyType<TValueType> : ValueTypePropertyType<TValueType>
{
    /// <summary>
    /// The name is the CLR short type name, e.g. "Double" for double.
    /// </summary>
    protected AbstractPropertyType() : base(typeof(TValueType).Name, null)
    {
    }

    protected sealed override DesignTimeProperty<TValueType> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<TValueType, TValueType> description)
    {
        throw new InvalidOperationException("This type is not intended to be instantiated.");
    }

    protected sealed override RuntimeProperty<TValueType> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<TValueType, TValueType> description)
    {
        throw new InvalidOperationException("This type is not intended to be instantiated.");
    }
}
