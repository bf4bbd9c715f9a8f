namespace Torverex.Content.Model.Animation
{
    /// <summary>
    /// Property type of a reference to the keyframe animation that a property keyframing uses.
    /// </summary>
    internal static class KeyFrameAnimationSpecProperty
    {
        public static readonly ObjectRefPropertyType Type = new ObjectRefPropertyType("KeyFrameAnimationSpec", KeyFrameAnimationDescription.Class);
    }
}
