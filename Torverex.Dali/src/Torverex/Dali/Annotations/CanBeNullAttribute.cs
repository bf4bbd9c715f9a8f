/*
 * Declares a sealed marker attribute with no members or state. It can be applied to classes,
 * methods, parameters, properties, delegates, fields, events, interfaces and generic parameters.
 */
using System;

namespace Torverex.Dali.Annotations
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.GenericParameter)]
    public sealed class CanBeNullAttribute : Attribute
    {
        public CanBeNullAttribute()
        {
        }
    }
}
