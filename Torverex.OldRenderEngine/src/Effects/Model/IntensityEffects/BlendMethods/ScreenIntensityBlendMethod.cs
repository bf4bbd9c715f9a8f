/*
 * Registers Screen as an object type of the IntensityEffectContentClasses.BlendMode class under a
 * fixed identifier.
 */
namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects.BlendMethods
{
    using Torverex.Content.Model;

    public static class ScreenIntensityBlendMethod
    {
        public static readonly ContentObjectType Type = new ContentObjectType(
            "{412EDBDC-A279-4F77-8708-F7D69E324E29}",
            "Screen",
            IntensityEffectContentClasses.BlendMode);
    }
}
