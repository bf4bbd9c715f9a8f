/*
 * Exposes the runtime Type behind an enum-based property type.
 */
using System;


namespace Torverex.Content.Model
{
    public interface IEnumPropertyTypeBase
    {
        Type RuntimeValueType { get; }
    }
}
