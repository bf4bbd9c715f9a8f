using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Shared access point for the single Size2D property type instance.
    /// </summary>
    public static class Size2DProperty
    {
        public static readonly ValueTypePropertyType<Size2D> Type = Size2DPropertyType.Type;
    }
}
