using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Shared access point for the single Vector2D property type instance.
    /// </summary>
    public static class Vector2DProperty
    {
        public static readonly ValueTypePropertyType<Vector2D> Type = Vector2DPropertyType.Instance;
    }
}
