/*
 * Exposes the shared byte property type for use by descriptors.
 */
using System;
using Torverex.Content.Model.Attributes;

namespace Torverex.Content.Model
{
    public static class ByteProperty
    {
        public static readonly ValueTypePropertyType<byte> Type = ByteType.Instance;
    }
}
