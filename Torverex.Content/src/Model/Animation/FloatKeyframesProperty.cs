/*
 * Exposes the shared float keyframe property type through a field typed as the general collection
 * property type.
 */
using System.Collections.Generic;

namespace Torverex.Content.Model.Animation
{
    internal static class FloatKeyframesProperty
    {
        public static readonly CollectionPropertyType<KeyValuePair<long, float>> Type =
            FloatKeyframesPropertyType.Instance;
    }
}
