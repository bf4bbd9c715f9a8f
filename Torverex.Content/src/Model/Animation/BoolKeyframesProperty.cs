/*
 * Exposes the shared boolean keyframe property type through a field typed as the general
 * collection property type.
 */
using System.Collections.Generic;

namespace Torverex.Content.Model.Animation
{
    internal static class BoolKeyframesProperty
    {
        #region Fields

        public static readonly CollectionPropertyType<KeyValuePair<long, bool>> Type = BoolKeyframesPropertyType.Instance;

        #endregion
    }
}
