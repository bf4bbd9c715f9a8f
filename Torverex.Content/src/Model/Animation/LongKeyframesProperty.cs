/*
 * Exposes the shared long keyframe property type through a field typed as the general collection
 * property type.
 */
using System.Collections.Generic;

namespace Torverex.Content.Model.Animation
{
    internal static class LongKeyframesProperty
    {
        public static readonly CollectionPropertyType<KeyValuePair<long, long>> Type = LongKeyframesPropertyType.Instance;
    }
}
