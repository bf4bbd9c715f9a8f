/*
 * Declares three sealed marker attributes, none with members or state. The first can be applied to
 * the same broad set of targets as CanBeNullAttribute. The two item-level attributes are limited
 * to methods, parameters, properties, delegates and fields.
 */
using System;

namespace Torverex.Dali.Annotations
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.GenericParameter)]
    public sealed class NotNullAttribute : Attribute
    {
        public NotNullAttribute()
        {
        }
    }

    /// <summary>
    /// Its target list is narrower than NotNullAttribute's: it cannot be placed on classes, events,
    /// interfaces or generic parameters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field)]
    public sealed class ItemNotNullAttribute : Attribute
    {
        public ItemNotNullAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field)]
    public sealed class ItemCanBeNullAttribute : Attribute
    {
        public ItemCanBeNullAttribute()
        {
        }
    }
}
