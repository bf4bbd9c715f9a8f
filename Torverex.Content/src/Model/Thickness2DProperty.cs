using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Shared access point for the single Thickness2D property type instance.
    /// </summary>
    public static class Thickness2DProperty
    {
        public static readonly ValueTypePropertyType<Thickness2D> Type = Thickness2DPropertyType.Instance;
    }
}
