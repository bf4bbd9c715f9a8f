/*
 * A transformation type whose properties live in a namespace named "Rotation". It also provides
 * the keys for the rotation about each of the X, Y and Z axes.
 */
namespace Torverex.OldRenderEngine.Repository
{
    public class RotationTransformation : TransformEffectType
    {

        public static string RotationXProperty = "Repository.TransformEffect.Rotation.X";
        public static string RotationYProperty = "Repository.TransformEffect.Rotation.Y";
        public static string RotationZProperty = "Repository.TransformEffect.Rotation.Z";
        public RotationTransformation()
        {

        }
        /// <summary>
        /// TransformEffect opens its parent namespace under this name and removes it again by the
        /// same name.
        /// </summary>
        public override string Namespace
        {
            get { return "Rotation"; }
        }

    }
}
