/*
 * Converts RGBW colors to floats in the channel order of a color profile, multiplying R, G, B and
 * W by alpha. The constructor scans the profile's output channels once and records where the
 * default red, green, blue and white channel objects sit. Both Convert methods then write each
 * color's four values into a four-slot group at those positions.
 */
using System;
using Torverex.Devices.Contracts.Internal.Rendering;
using Torverex.OldRenderEngine.Rendering.Data;
using Torverex.Scripting.Compatibility;


namespace Torverex.OldRenderEngine.Dmx
{
    public class DmxRgbwColorConverter : IConverter<RgbwColor>
    {
        private readonly ColorProfile _profile;

        /// <summary>
        /// Each index stays -1 when the profile has no matching channel.
        /// </summary>
        private readonly int _redIndex = -1;
        private readonly int _greenIndex = -1;
        private readonly int _blueIndex = -1;
        private readonly int _whiteIndex = -1;

        public DmxRgbwColorConverter(ColorProfile profile)
        {
            _profile = profile;
            for (int index = 0; index < profile.NumChannels; index++)
            {
                ChannelType channel = profile.OutputChannels[index];
                // Matches by reference against the ColorDefaults objects, so an equal but separate
                // ChannelType is not recognized. If a channel appears twice, the later index wins.
                if (ReferenceEquals(channel, ColorDefaults.DefaultChannelsRed))
                    _redIndex = index;
                else if (ReferenceEquals(channel, ColorDefaults.DefaultChannelsGreen))
                    _greenIndex = index;
                else if (ReferenceEquals(channel, ColorDefaults.DefaultChannelsBlue))
                    _blueIndex = index;
                else if (ReferenceEquals(channel, ColorDefaults.DefaultChannelsWhite))
                    _whiteIndex = index;
            }
        }

        public ColorProfile Profile
        {
            get { return _profile; }
        }

        public unsafe float[] Convert(RgbwColor[] colors)
        {
            // Four slots per color regardless of profile.NumChannels. Example: with output order
            // W, R, G, B the indices are white 0, red 1, green 2, blue 3, so color 2 writes its
            // white value to result[8].
            float[] result = new float[colors.Length * 4];
            fixed (RgbwColor* pColors = colors)
            {
                for (int i = 0, colorsLength = colors.Length; i < colorsLength; i++)
                {
                    RgbwColor* color = &pColors[i];
                    float alpha = color->A;
                    result[i*4 + _redIndex] = color->R*alpha;
                    result[i*4 + _greenIndex] = color->G*alpha;
                    result[i*4 + _blueIndex] = color->B*alpha;
                    result[i*4 + _whiteIndex] = color->W*alpha;
                }
            }
            return result;
        }

        public unsafe void Convert(RgbwColor[] colors, int start, float[] result, int targetIndex, int length)
        {
            // Reads go through a pointer, so start + length must stay within colors, and result
            // needs room for targetIndex + 4 * length floats.
            fixed (RgbwColor* pColors = colors)
            {
                for (int i = 0; i < length; i++)
                {
                    RgbwColor* color = &pColors[start + i];
                    float alpha = color->A;
                    result[targetIndex + i * 4 + _redIndex] = color->R * alpha;
                    result[targetIndex + i * 4 + _greenIndex] = color->G * alpha;
                    result[targetIndex + i * 4 + _blueIndex] = color->B * alpha;
                    result[targetIndex + i * 4 + _whiteIndex] = color->W * alpha;
                }
            }
        }
    }
}
