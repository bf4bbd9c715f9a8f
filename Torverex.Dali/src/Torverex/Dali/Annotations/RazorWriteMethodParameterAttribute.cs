/*
 * Defines a data-free sealed marker attribute usable only on method parameters.
 */
using System;

namespace Torverex.Dali.Annotations
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class RazorWriteMethodParameterAttribute : Attribute
    {
        public RazorWriteMethodParameterAttribute()
        {
        }
    }
}
