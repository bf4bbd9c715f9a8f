/*
 * Defines an object-reference property type named "Animation Description" whose target class is
 * the AnimationDescription content class.
 */
namespace Torverex.Content.Model.Animation
{
    internal static class AnimationDescriptionProperty
    {
        public static readonly ObjectRefPropertyType Type = new ObjectRefPropertyType("Animation Description",
                                                                                       Animation.AnimationDescription.
                                                                                           Class);
    }
}
