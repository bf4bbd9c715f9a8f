using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Shared access point for the single Vector3D property type instance.
    /// </summary>
    public static class Vector3DProperty
    {
        public static readonly ValueTypePropertyType<Vector3D> Type = Vector3DPropertyType.Instance;
    }
}
