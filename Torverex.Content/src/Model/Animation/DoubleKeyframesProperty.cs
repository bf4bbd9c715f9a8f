/*
 * Exposes the shared double keyframe property type through a field typed as the general collection
 * property type.
 */
using System;
using System.Collections.Generic;

namespace Torverex.Content.Model.Animation
{
    internal static class DoubleKeyframesProperty
    {
        public static readonly CollectionPropertyType<KeyValuePair<long, double>> Type = DoubleKeyframesPropertyType.Instance;
    }
}
