using Torverex.Contracts.Content;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Provides extensions for the <see cref="SkipFadeMode"/> enumeration.
    /// </summary>
    public static class SkipFadeModeExtensions
    {
        /// <summary>
        /// Converts the given <see cref="SkipFadeMode"/> to the corresponding <see cref="CueSkipBehavior"/> value.
        /// </summary>
        /// <param name="skipFadeMode">The value to convert.</param>
        /// <returns>The converted value.</returns>
        public static CueSkipBehavior ToCueSkipBehavior(this SkipFadeMode skipFadeMode)
        {
            // Each member maps to the one of the same name; both methods must list the same five
            // members or a round trip throws.
            switch (skipFadeMode)
            {
                case SkipFadeMode.MatchSequence:
                    return CueSkipBehavior.MatchSequence;
                case SkipFadeMode.DoNothing:
                    return CueSkipBehavior.DoNothing;
                case SkipFadeMode.CrossFade:
                    return CueSkipBehavior.CrossFade;
                case SkipFadeMode.FadeFromLastFrame:
                    return CueSkipBehavior.FadeFromLastFrame;
                case SkipFadeMode.HoldLastFrame:
                    return CueSkipBehavior.HoldLastFrame;
                default:
                    // Values outside the five handled members, including undefined casts of
                    // integers, throw InvalidEnumArgumentException.
                    throw new System.ComponentModel.InvalidEnumArgumentException(string.Format(Resources.SkipFadeModeExtensions.ExceptionMessageFormatInvalidSkipFadeModeValue, skipFadeMode));
            }
        }

        /// <summary>
        /// Converts the given <see cref="CueSkipBehavior"/> to the corresponding <see cref="SkipFadeMode"/> value.
        /// </summary>
        /// <param name="cueSkipBehavior">The value to convert.</param>
        /// <returns>The converted value.</returns>
        public static SkipFadeMode ToSkipFadeMode(this CueSkipBehavior cueSkipBehavior)
        {
            // Inverse of ToCueSkipBehavior; keep the two switches in step when either enum gains a
            // member.
            switch (cueSkipBehavior)
            {
                case CueSkipBehavior.MatchSequence:
                    return SkipFadeMode.MatchSequence;
                case CueSkipBehavior.DoNothing:
                    return SkipFadeMode.DoNothing;
                case CueSkipBehavior.CrossFade:
                    return SkipFadeMode.CrossFade;
                case CueSkipBehavior.FadeFromLastFrame:
                    return SkipFadeMode.FadeFromLastFrame;
                case CueSkipBehavior.HoldLastFrame:
                    return SkipFadeMode.HoldLastFrame;
                default:
                    // Any unhandled CueSkipBehavior throws instead of falling back to a default
                    // mode.
                    throw new System.ComponentModel.InvalidEnumArgumentException(string.Format(Resources.SkipFadeModeExtensions.ExceptionMessageFormatInvalidCueSkipBehavior, cueSkipBehavior));
            }
        }
    }
}
