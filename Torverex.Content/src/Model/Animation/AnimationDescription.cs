/*
 * Declares the content class for animation descriptions with its display name, identifier and
 * description text. Null is passed for both the properties and the methods arguments.
 * AnimationDescriptionProperty uses this class as its reference target.
 */
namespace Torverex.Content.Model.Animation
{
    internal static class AnimationDescription
    {
        public static readonly ContentClass Class = new ContentClass("Animation Description", //Name
                                                                      "AnimationDescription", //ID
                                                                      ContentModelClassDescriptions.
                                                                          AnimationDescription, //Description
                                                                      null, //properties
                                                                      null //methods
            );
    }
}
