/*
 * Holds the one shared ContentClass for effects, created with both strings set to "Effect".
 */
namespace Torverex.Content.Model
{
    static class Effect
    {
        public static readonly ContentClass Class
            = new ContentClass("Effect", "Effect", EffectClassDescriptions.Effect);
    }
}
