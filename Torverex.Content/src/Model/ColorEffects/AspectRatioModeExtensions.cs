/*
 * Converts between the model's internal AspectRatioMode and the contracts AspectRatioMode, mapping
 * Crop, Fit and Stretch in each direction.
 */
using System.ComponentModel;

namespace Torverex.Content.Model.ColorEffects
{
    internal static class AspectRatioModeExtensions
    {
        public static Contracts.Content.AspectRatioMode ToAspectRatioMode(this AspectRatioMode aspectRatioMode)
        {
            // Members are matched by name rather than by number, so the two enums need not share
            // numeric values.
            switch (aspectRatioMode)
            {
                case AspectRatioMode.Crop:
                    return Contracts.Content.AspectRatioMode.Crop;

                case AspectRatioMode.Fit:
                    return Contracts.Content.AspectRatioMode.Fit;

                case AspectRatioMode.Stretch:
                    return Contracts.Content.AspectRatioMode.Stretch;

                default:
                    // Any other value, such as an integer cast to the enum, throws an exception
                    // naming the parameter and carrying the raw value.
                    throw new InvalidEnumArgumentException(
                        "aspectRatioMode", (int) aspectRatioMode, typeof (AspectRatioMode));
            }
        }

        public static AspectRatioMode ToAspectRatioModeInternal(
            this Contracts.Content.AspectRatioMode aspectRatioMode)
        {
            // This is the inverse of ToAspectRatioMode. A member added to either enum needs a case
            // in both methods, or converting it throws.
            switch (aspectRatioMode)
            {
                case Contracts.Content.AspectRatioMode.Crop:
                    return AspectRatioMode.Crop;

                case Contracts.Content.AspectRatioMode.Fit:
                    return AspectRatioMode.Fit;

                case Contracts.Content.AspectRatioMode.Stretch:
                    return AspectRatioMode.Stretch;

                default:
                    throw new InvalidEnumArgumentException(
                        "aspectRatioMode", (int) aspectRatioMode, typeof (Contracts.Content.AspectRatioMode));
            }
        }
    }
}
