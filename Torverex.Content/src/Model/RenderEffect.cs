/*
 * Converts fade settings between the model's RegularFadeMode and the contracts' FadeBehavior enum,
 * member by member, so both sides can exchange them. Each direction is an extension method whose
 * switch covers the same five members, and any other value throws InvalidEnumArgumentException
 * rather than falling back to a default. RenderEffect exposes one shared ContentClass for render
 * effects.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Drawing2D;

namespace Torverex.Content.Model
{
    public static class RegularFadeModeExtensions
    {
        /// <summary>
        /// Matching is by member name, so the two enums' underlying numbers need not agree; a value
        /// cast from an unlisted integer reaches the default branch.
        /// </summary>
        public static Torverex.Contracts.Content.FadeBehavior ToFadeBehavior(
            this RegularFadeMode regularFadeMode)
        {
            switch (regularFadeMode)
            {
                case RegularFadeMode.CrossFade:
                    return Torverex.Contracts.Content.FadeBehavior.CrossFade;
                case RegularFadeMode.DoNothing:
                    return Torverex.Contracts.Content.FadeBehavior.DoNothing;
                case RegularFadeMode.FadeFromLastFrame:
                    return Torverex.Contracts.Content.FadeBehavior.FadeFromLastFrame;
                case RegularFadeMode.MatchSequence:
                    return Torverex.Contracts.Content.FadeBehavior.MatchSequence;
                case RegularFadeMode.HoldLastFrame:
                    return Torverex.Contracts.Content.FadeBehavior.HoldLastFrame;
                default:
                    // Throwing here keeps an unknown mode from quietly turning into some behavior,
                    // and the message includes the value's own text.
                    throw new
                        InvalidEnumArgumentException(
                        string.Format("'{0}' wird nicht unterstützt.",
                        regularFadeMode));
            }
        }

        /// <summary>
        /// This is the inverse of ToFadeBehavior. Both switches must list the same five members for
        /// a round trip to return the starting value.
        /// </summary>
        public static RegularFadeMode ToRegularFadeMode(
            this Torverex.Contracts.Content.FadeBehavior fadeBehavior)
        {
            switch (fadeBehavior)
            {
                case Torverex.Contracts.Content.FadeBehavior.CrossFade:
                    return RegularFadeMode.CrossFade;
                case Torverex.Contracts.Content.FadeBehavior.DoNothing:
                    return RegularFadeMode.DoNothing;
                case Torverex.Contracts.Content.FadeBehavior.FadeFromLastFrame:
                    return RegularFadeMode.FadeFromLastFrame;
                case Torverex.Contracts.Content.FadeBehavior.MatchSequence:
                    return RegularFadeMode.MatchSequence;
                case Torverex.Contracts.Content.FadeBehavior.HoldLastFrame:
                    return RegularFadeMode.HoldLastFrame;
                default:
                    // Any FadeBehavior value not listed above, including an out-of-range cast,
                    // throws here, so the conversion fails loudly instead of picking a mode.
                    throw new
                        InvalidEnumArgumentException(
                        string.Format("'{0}' wird nicht unterstützt.",
                        fadeBehavior));
            }
        }
    }

    /// <summary>
    /// The static initializer builds the ContentClass once, and every caller shares that same
    /// instance.
    /// </summary>
    public static class RenderEffect
    {
        /// <summary>
        /// The content class is passed null for its property and method descriptors.
        /// </summary>
        public static readonly ContentClass Class = new ContentClass(
           "RenderEffect",
           "TORVEREX.RenderEffect",
           "Render effect",
           null,
           null);
    }
}
