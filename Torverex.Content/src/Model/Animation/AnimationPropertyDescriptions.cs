/*
 * Holds the human-readable description texts for animation properties. They cover the keyframe
 * collection, the animated target and its property ID, the animation function, the enabled flag,
 * and the vector component and dimensions.
 */
namespace Torverex.Content.Model.Animation
{
    internal class AnimationPropertyDescriptions
    {
        /// <summary>
        /// These are static readonly fields rather than const, so callers read them at run time
        /// instead of copying them in.
        /// </summary>
        public static readonly string KeyFrameAnimationDescriptionKeyframes = "Key frame collection";
        public static readonly string PropertyAnimationTarget = "Target object of the property to be animated.";

        public static readonly string PropertyAnimationTargetPropertyID =
            "Identifier of the property to be animated.";

        public static readonly string PropertyAnimationAnimationSpec = "animation function that animates the property";

        public static readonly string PropertyAnimationIsEnabled = "Disabled animations will not be applied to the effect";
        public static readonly string VectorAnimationComponent = "Component of the vector to be animated.";
        public static readonly string VectorAnimationDimensions = "Dimensions of the vector to be animated.";
    }
}
