/*
 * Typed attribute accessor for a ColorProfile value, bound to its owner element and descriptor
 * through the base constructor.
 */
using Torverex.Devices.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;

namespace Torverex.OldRenderEngine.Rendering.Data
{
    internal sealed class ColorProfileAttribute : AttributeAccessor<ColorProfile>
    {
        public ColorProfileAttribute(IAttributedElement owner, ColorProfileAttributeDescriptor descriptor)
            : base(owner, descriptor)
        {
        }
    }
}
