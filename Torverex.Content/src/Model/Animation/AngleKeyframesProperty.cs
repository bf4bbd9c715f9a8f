/*
 * Exposes the shared angle keyframe property type through a field typed as the general collection
 * property type.
 */
using System.Collections.Generic;

namespace Torverex.Content.Model.Animation
{
    internal static class AngleKeyframesProperty
    {
        public static readonly CollectionPropertyType<KeyValuePair<long, double>> Type = AngleKeyframesPropertyType.Instance;
    }
}
