/*
 * Exposes the shared vector keyframe property type through a field typed as the general collection
 * property type.
 */
using System.Collections.Generic;

namespace Torverex.Content.Model.Animation
{
    internal static class VectorKeyframesProperty
    {
        public static readonly CollectionPropertyType<KeyValuePair<long, double>> Type = VectorKeyframesPropertyType.Instance;
    }
}
