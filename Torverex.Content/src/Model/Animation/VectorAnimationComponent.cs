/*
 * Names the X, Y or Z component of an animated vector.
 */
namespace Torverex.Content.Model.Animation
{
    public enum VectorAnimationComponent
    {
        X,

        Y,

        Z
    }
}
