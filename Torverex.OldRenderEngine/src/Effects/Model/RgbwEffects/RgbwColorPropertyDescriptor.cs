/*
 * Describes a single RgbwColor property bound to RgbwColorProperty.Type. One constructor takes an
 * identifier and a display name, the other a single name.
 */
using Torverex.Scripting.Compatibility;
using Torverex.Content.Model;
namespace Torverex.OldRenderEngine.Effects.Model.RgbwEffects
{
    public sealed class RgbwColorPropertyDescriptor : ValueTypePropertyDescriptor<RgbwColor>
    {
        /// <summary>
        /// When initialValue is omitted, the descriptor starts from default(RgbwColor).
        /// </summary>
        public RgbwColorPropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access, RgbwColor initialValue = default, string description = null, string category = null) : base(identifier, displayName, RgbwColorProperty.Type, initialValue, access, description, category)
        {
        }
        public RgbwColorPropertyDescriptor(string name, ContentObjectPropertyAccess access, RgbwColor initialValue = default, string description = null, string category = null) : base(name, RgbwColorProperty.Type, initialValue, access, description, category)
        {
        }
    }
}
