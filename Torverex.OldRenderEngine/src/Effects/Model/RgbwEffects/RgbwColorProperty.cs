/*
 * Exposes the RgbwColor property type, the same instance as RgbwColorPropertyType.Default.
 */
using Torverex.Scripting.Compatibility;
using Torverex.Content.Model;
namespace Torverex.OldRenderEngine.Effects.Model.RgbwEffects
{
    public static class RgbwColorProperty
    {
        public static readonly ValueTypePropertyType<RgbwColor> Type = RgbwColorPropertyType.Default;
    }
}
