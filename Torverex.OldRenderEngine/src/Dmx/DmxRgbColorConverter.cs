/*
 * Singleton converter from ProPhoto colors to a flat float array of RGB triples, multiplying R, G
 * and B by each color's alpha. The array form allocates three floats per color. The ranged form
 * writes length triples into a caller's buffer starting at targetIndex. Profile is the shared
 * ProPhoto profile.
 */
using System;
using Torverex.Devices.Contracts.Internal.Rendering;
using Torverex.OldRenderEngine.Rendering.Data;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Dmx
{
    public class DmxRgbColorConverter : IConverter<ProPhotoColor>
    {
        private readonly ColorProfile _profile = ProPhotoColorProfile.Profile;
        
        /// <summary>
        /// Private constructor, so Instance is the only object of this type.
        /// </summary>
        private DmxRgbColorConverter()
        {
        }

        private static readonly DmxRgbColorConverter INSTANCE = new DmxRgbColorConverter();
        public static DmxRgbColorConverter Instance
        {
            get { return INSTANCE; }
        }

        public ColorProfile Profile
        {
            get { return _profile; }
        }

        public unsafe float[] Convert(ProPhotoColor[] colors)
        {
            var result = new float[colors.Length * 3];
            // fixed pins the array so the pointer stays valid through the loop; an empty input
            // yields an empty result.
            fixed (ProPhotoColor* pColors = colors)
            {
                for (int i = 0, colorsLength = colors.Length; i < colorsLength; i++)
                {
                    ProPhotoColor* color = &pColors[i];
                    // Example: R=1, G=0.5, B=0, A=0.5 gives 0.5, 0.25, 0.
                    float alpha = color->A;
                    result[i*3] = color->R*alpha;
                    result[i*3 + 1] = color->G*alpha;
                    result[i*3 + 2] = color->B*alpha;
                }
            }
            return result;
        }

        public unsafe void Convert(ProPhotoColor[] colors, int start, float[] result, int targetIndex, int length)
        {
            // Reads go through a pointer, so start + length must stay within colors, and result
            // needs room for targetIndex + 3 * length floats.
            fixed (ProPhotoColor* pColors = colors)
            {
                for (int i = 0; i < length; i++)
                {
                    ProPhotoColor* color = &pColors[start+i];
                    float alpha = color->A;
                    result[targetIndex + i*3] = color->R*alpha;
                    result[targetIndex + i*3 + 1] = color->G*alpha;
                    result[targetIndex + i*3 + 2] = color->B*alpha;
                }
            }
        }
    }
}
