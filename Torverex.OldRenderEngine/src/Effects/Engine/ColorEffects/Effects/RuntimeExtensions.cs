/*
 * Adjusts a width and height pair in place toward a target aspect ratio, following the effect's
 * aspect-ratio mode. Off leaves both unchanged, Fit enlarges one side and Fill shrinks one, so
 * under Fit or Fill the pair ends at the target ratio.
 */
using Torverex.Scripting.Compatibility;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects;
using Torverex.Content.Model.ColorEffects.Effects;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects
{
    internal static class RuntimeExtensions
    {
        public static void AdaptToAspectRatio(this SimpleEvaluatedEffect<Vector2D, ProPhotoColor> effect, double aspectRatio, ref double width, ref double height)
        {
            // The mode is read from the effect on every call.
            var proportion = effect.GetPropertyValue(AspectRatioAdaptable.PropertyRatio);
            var bufferAspectRatio = width / height;
            if (proportion != AspectRatioMode.Off)
            {
                // Example: 4 by 3 with a target of 2 becomes 6 by 3. A 2:1 buffer with a 4:3
                // target instead has its height raised by half.
                if (proportion == AspectRatioMode.Fit)
                {
                    if (bufferAspectRatio < aspectRatio)
                    {
                        width = width * aspectRatio / bufferAspectRatio;
                    }
                    else
                    {
                        height = height * bufferAspectRatio / aspectRatio;
                    }
                }
                else if (proportion == AspectRatioMode.Fill)
                {
                    // Example: 4 by 3 with a target of 2 becomes 4 by 2. A 2:1 buffer with a 4:3
                    // target instead loses a third of its width.
                    if (bufferAspectRatio < aspectRatio)
                    {
                        height = height * bufferAspectRatio / aspectRatio;
                    }
                    else
                    {
                        width = width * aspectRatio / bufferAspectRatio;
                    }
                }
            }
        }
    }
}
