/*
 * Registers Soft Light as an object type of the IntensityEffectContentClasses.BlendMode class
 * under a fixed identifier.
 */
namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects.BlendMethods
{
    using Torverex.Content.Model;

    public static class SoftLightIntensityBlendMethod
    {
        public static readonly ContentObjectType Type = new ContentObjectType(
            "{25FF8A0F-99A6-426D-8AB4-AEA9159721C3}",
            "Soft Light",
            IntensityEffectContentClasses.BlendMode);
    }
}
