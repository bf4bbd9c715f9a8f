/*
 * Declares the red, green and blue channel types and the three-channel profile built from them, in
 * that order; ColorDefaults reuses these same instances as its default RGB channels and generic
 * RGB profile.
 */
using Torverex.Devices.Contracts.Internal.Rendering;

namespace Torverex.OldRenderEngine.Rendering.Data
{
    public static class ProPhotoColorProfile
    {
        public static readonly ChannelType ChannelRed = new ChannelType("Rendering.R");

        public static readonly ChannelType ChannelGreen = new ChannelType("Rendering.G");

        public static readonly ChannelType ChannelBlue = new ChannelType("Rendering.B");

        public static readonly ColorProfile Profile = new ColorProfile(
            "Rendering.RGB Profiles.ProPhoto",
            new[]
            {
                ChannelRed,
                ChannelGreen,
                ChannelBlue,
            }
        );
    }
}
