using System;

namespace Torverex.Modbus.Annotations
{
    /// <summary>
    /// Marks a parameter, field, property or return value that is never null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event)]
    internal sealed class NotNullAttribute : Attribute
    {
    }
}
