/*
 * Exposes the shared integer keyframe property type through a field typed as the general
 * collection property type.
 */
using System.Collections.Generic;

namespace Torverex.Content.Model.Animation
{
    internal static class IntegerKeyframesProperty
    {
        public static readonly CollectionPropertyType<KeyValuePair<long, int>> Type = IntegerKeyframesPropertyType.Instance;
    }
}
