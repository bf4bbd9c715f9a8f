/*
 * Converts colors between RGB ProPhotoColor values and a fixture's list of color channels. Each
 * channel is either plain red, green or blue, or a mixed channel described by red, green and blue
 * part factors. The constructor precomputes reciprocal part factors and usability flags, and it
 * detects a pure three-channel cyan, magenta and yellow layout, which both directions then handle
 * as simple inversion. Channel values are laid out one fixture after another, with
 * numColorChannels floats per fixture. The single-color helpers use per-thread scratch arrays, so
 * repeated calls do not allocate.
 */
using System;
using Torverex.OldRenderEngine.Rendering.Data;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects
{
    public class RgbXColorConversion
    {
        /// <summary>
        /// Constructs a <see cref="RgbXColorConversion"/>.
        /// </summary>
        /// <param name="colorChannels">The color channels.</param>
        /// <param name="function">The function used to eventually adapt the color.</param>
        public RgbXColorConversion(RgbXColorChannelDefinition[] colorChannels, Func<float, float> function)
        {
            // The channel array is stored as given rather than copied. The factors below are
            // computed once here, so the array's contents must not change afterwards.
            if (colorChannels == null)
                throw new ArgumentNullException("colorChannels");
            if (function == null)
                throw new ArgumentNullException("function");

            this.colorChannels = colorChannels;
            this.function = function;

            // Each channel has three slots in red, green, blue order. Slot i*3+k holds the
            // reciprocal of that part factor, and the matching flag says whether the part is large
            // enough to use.
            colorChannelFactors = new float[colorChannels.Length * 3];
            switchableFactors = new bool[colorChannels.Length * 3];
            // Bit flags: 1 is cyan, 2 is magenta, 4 is yellow and 8 is any other channel. IsCmy
            // requires exactly 7, so even one other channel rules it out.
            int cmyChannelTypes = 0;
            for (int i = 0; i < colorChannels.Length; i++)
            {
                // Cyan is recognised as a red part of about 0 with green and blue parts of about
                // 1. Magenta and yellow follow the same pattern with the zero moved to green and
                // then to blue.
                if (Math.Abs(colorChannels[i].RedPartFactor) - 0 < float.Epsilon && Math.Abs(colorChannels[i].GreenPartFactor - 1) < float.Epsilon && Math.Abs(colorChannels[i].BluePartFactor - 1) < float.Epsilon)
                {
                    cmyChannelTypes |= 1;
                    cmyIndexCyan = i;
                }
                else if (Math.Abs(colorChannels[i].RedPartFactor - 1) < float.Epsilon && Math.Abs(colorChannels[i].GreenPartFactor) - 0 < float.Epsilon && Math.Abs(colorChannels[i].BluePartFactor - 1) < float.Epsilon)
                {
                    cmyChannelTypes |= 2;
                    cmyIndexMagenta = i;
                }
                else if (Math.Abs(colorChannels[i].RedPartFactor - 1) < float.Epsilon && Math.Abs(colorChannels[i].GreenPartFactor - 1) < float.Epsilon && Math.Abs(colorChannels[i].BluePartFactor) - 0 < float.Epsilon)
                {
                    cmyChannelTypes |= 4;
                    cmyIndexYellow = i;
                }
                else
                    cmyChannelTypes |= 8;

                // A part with magnitude up to 0.001 counts as absent, and no reciprocal is stored,
                // which keeps 1/x from becoming huge. A part of 0.5 stores 2 and is marked usable.
                if (Math.Abs(colorChannels[i].RedPartFactor) > 0.001f)
                {
                    colorChannelFactors[i * 3] = 1 / colorChannels[i].RedPartFactor;
                    switchableFactors[i * 3] = true;
                }
                else
                    switchableFactors[i * 3] = false;
                if (Math.Abs(colorChannels[i].GreenPartFactor) > 0.001f)
                {
                    colorChannelFactors[i * 3 + 1] = 1 / colorChannels[i].GreenPartFactor;
                    switchableFactors[i * 3 + 1] = true;
                }
                else
                    switchableFactors[i * 3 + 1] = false;
                if (Math.Abs(colorChannels[i].BluePartFactor) > 0.001f)
                {
                    colorChannelFactors[i * 3 + 2] = 1 / colorChannels[i].BluePartFactor;
                    switchableFactors[i * 3 + 2] = true;
                }
                else
                    switchableFactors[i * 3 + 2] = false;
            }

            // With exactly three channels and flags equal to 7, each of cyan, magenta and yellow
            // must appear once. A layout of cyan, cyan, yellow gives 1|4 = 5 and is not CMY.
            this.IsCmy = (cmyChannelTypes == 7 && colorChannels.Length == 3);
        }

        public void ConvertFloatRgbToExtended(float r, float g, float b, float[] targetColorChannels)
        {
            // Each thread reuses a single-element buffer, so the array path is called without
            // allocating on every colour. Opacity is reset to 1 on every call, along with R, G
            // and B.
            if (!isProPhotoColorAllocatedInThread)
            {
                threadProcessingColorTransform = new ProPhotoColor[1];
                threadProcessingColorTransform[0].A = 1;
                isProPhotoColorAllocatedInThread = true;
            }
    
            threadProcessingColorTransform[0].R = r;
            threadProcessingColorTransform[0].G = g;
            threadProcessingColorTransform[0].B = b;
            threadProcessingColorTransform[0].A = 1;

            // Writes one fixture block starting at index 0 of targetColorChannels.
            ConvertProPhotoToExtended(threadProcessingColorTransform, 0, targetColorChannels, 0, 1);
        }
    
        public void ConvertProPhotoToExtended(ProPhotoColor color, float[] targetColorChannels)
        {
            // Shares its per-thread buffer and flag with ConvertFloatRgbToExtended. Here the whole
            // color is copied in, so the caller's opacity is used rather than 1.
            if (!isProPhotoColorAllocatedInThread)
            {
                threadProcessingColorTransform = new ProPhotoColor[1];
                isProPhotoColorAllocatedInThread = true;
            }
            threadProcessingColorTransform[0] = color;

            ConvertProPhotoToExtended(threadProcessingColorTransform, 0, targetColorChannels, 0, 1);
        }

        public void ConvertExtendedToFloatRgb(float[] sourceColorChannels, out float r, out float g, out float b)
        {
            // Uses a separate per-thread target array, so it does not disturb the buffer used by
            // the RGB-to-channel helpers on the same thread.
            if (!isProPhotoConvertedTargetInThread)
            {
                threadProcessingProPhotoTarget = new ProPhotoColor[1];
                isProPhotoConvertedTargetInThread = true;
            }

            // Reads the first fixture block of sourceColorChannels. The alpha of the converted
            // result is not passed back.
            ConvertExtendedToProPhoto(sourceColorChannels, 0, threadProcessingProPhotoTarget, 0, 1);
            r = threadProcessingProPhotoTarget[0].R;
            g = threadProcessingProPhotoTarget[0].G;
            b = threadProcessingProPhotoTarget[0].B;
        }

        /// <summary>
        /// Converts an array of <see cref="ProPhotoColor"/>s to a given color channel space.
        /// </summary>
        /// <param name="sourceColors">The source to be converted.</param>
        /// <param name="sourceIndex">The index of the first instance of <paramref name="sourceColors"/> to be converted.</param>
        /// <param name="targetColorChannels">The target where the colors should be written into.</param>
        /// <param name="targetIndex">The start index in <paramref name="targetColorChannels"/> where to write the converted colors to.</param>
        /// <param name="numColors">The number of colors to be converted.</param>
        public void ConvertProPhotoToExtended(ProPhotoColor[] sourceColors, int sourceIndex, float[] targetColorChannels, int targetIndex, int numColors)
        {
            if (targetColorChannels == null)
                throw new ArgumentNullException("targetColorChannels");
            // Only one fixture block is size-checked. The array must actually hold targetIndex
            // plus numColors times the channel count floats, or indexing throws partway through.
            if (targetColorChannels.Length < colorChannels.Length)
                throw new ArgumentOutOfRangeException("targetColorChannels");

            int writeIndex = targetIndex;
            int numColorChannels = colorChannels.Length;

            // In the CMY case each ink is one minus the matching RGB component, written at the
            // channel index found in the constructor; for example, red 0.2 gives cyan 0.8. Opacity
            // is not applied on this path.
            if (IsCmy)
            {
                for (int col = sourceIndex; col < sourceIndex + numColors; col++)
                {
                    targetColorChannels[writeIndex + cmyIndexCyan] = 1.0f - sourceColors[col].R;
                    targetColorChannels[writeIndex + cmyIndexMagenta] = 1.0f - sourceColors[col].G;
                    targetColorChannels[writeIndex + cmyIndexYellow] = 1.0f - sourceColors[col].B;
                    writeIndex += numColorChannels;
                }
                return;
            }
            for (int col = sourceIndex; col < sourceIndex + numColors; col++)
            {
                // The general path premultiplies by opacity first: red 0.8 with alpha 0.5 gives
                // 0.4.
                float opacity = sourceColors[col].A;
                float red = sourceColors[col].R * opacity;
                float green = sourceColors[col].G * opacity;
                float blue = sourceColors[col].B * opacity;

                // The first pass copies the premultiplied values into the plain red, green and
                // blue channels. Mixed channels are left for the second pass, which may lower
                // these plain values.
                for (int ci = 0; ci < numColorChannels; ci++)
                {
                    if (colorChannels[ci].ChannelType == ProPhotoColorProfile.ChannelRed)
                        targetColorChannels[writeIndex + ci] = red;
                    else if (colorChannels[ci].ChannelType == ProPhotoColorProfile.ChannelGreen)
                        targetColorChannels[writeIndex + ci] = green;
                    else if (colorChannels[ci].ChannelType == ProPhotoColorProfile.ChannelBlue)
                        targetColorChannels[writeIndex + ci] = blue;
                }
                // The second pass works in channel order. Each mixed channel takes as much as its
                // usable parts allow, then subtracts its share from the plain channels, so later
                // mixed channels see only what remains.
                for (int ci = 0; ci < numColorChannels; ci++)
                {
                    if (colorChannels[ci].ChannelType != ProPhotoColorProfile.ChannelRed && colorChannels[ci].ChannelType != ProPhotoColorProfile.ChannelGreen &&
                        colorChannels[ci].ChannelType != ProPhotoColorProfile.ChannelBlue)
                    {
                        // Adds the mixed channel's part factor once for every plain channel of
                        // that color, so two red channels count the red part twice.
                        float pseudoAdditiveFactorsTotal = 0;
                        for(int ca = 0;ca < numColorChannels;ca++)
                        {
                            if (switchableFactors[ci * 3] && colorChannels[ca].ChannelType == ProPhotoColorProfile.ChannelRed)
                                pseudoAdditiveFactorsTotal += colorChannels[ci].RedPartFactor;
                            else if (switchableFactors[ci * 3 + 1] && colorChannels[ca].ChannelType == ProPhotoColorProfile.ChannelGreen)
                                pseudoAdditiveFactorsTotal += colorChannels[ci].GreenPartFactor;
                            else if (switchableFactors[ci * 3 + 2] && colorChannels[ca].ChannelType == ProPhotoColorProfile.ChannelBlue)
                                pseudoAdditiveFactorsTotal += colorChannels[ci].BluePartFactor;
                        }

                        // The level is the smallest ratio of available color to part factor,
                        // capped at 1. For example, a white channel with parts 1, 1, 1 against RGB
                        // 0.6, 0.9, 0.7 gives 0.6.
                        float luminance = 1.0f;

                        if (switchableFactors[ci * 3])
                            luminance = Math.Min(luminance, red * colorChannelFactors[ci * 3]);
                        if (switchableFactors[ci * 3 + 1])
                            luminance = Math.Min(luminance, green * colorChannelFactors[ci * 3 + 1]);
                        if (switchableFactors[ci * 3 + 2])
                            luminance = Math.Min(luminance, blue * colorChannelFactors[ci * 3 + 2]);

                        // The supplied function shapes the level; an identity function keeps 0.6
                        // in the example above.
                        float channelValue = function(luminance);

                        targetColorChannels[writeIndex + ci] = channelValue;

                        // Each plain channel loses the mixed output times its part divided by the
                        // total. With the white example and a total of 3, each of red, green and
                        // blue drops by 0.2, giving 0.4, 0.7 and 0.5. The local values are updated
                        // as well, so the next mixed channel starts from these reduced values.
                        for (int ca = 0; ca < numColorChannels; ca++)
                        {
                            if (switchableFactors[ci * 3] && colorChannels[ca].ChannelType == ProPhotoColorProfile.ChannelRed)
                                red = targetColorChannels[writeIndex + ca] = red - channelValue * colorChannels[ci].RedPartFactor / pseudoAdditiveFactorsTotal;
                            else if (switchableFactors[ci * 3 + 1] && colorChannels[ca].ChannelType == ProPhotoColorProfile.ChannelGreen)
                                green = targetColorChannels[writeIndex + ca] = green - channelValue * colorChannels[ci].GreenPartFactor / pseudoAdditiveFactorsTotal;
                            else if (switchableFactors[ci * 3 + 2] && colorChannels[ca].ChannelType == ProPhotoColorProfile.ChannelBlue)
                                blue = targetColorChannels[writeIndex + ca] = blue - channelValue * colorChannels[ci].BluePartFactor / pseudoAdditiveFactorsTotal;
                        }
                    }
                }
                // Moves to the next fixture block.
                writeIndex += numColorChannels;
            }
        }

        /// <summary>
        /// Converts a given color channel space to an array of <see cref="ProPhotoColor"/>s.
        /// </summary>
        /// <param name="sourceColorChannels">The color channel space to convert from.</param>
        /// <param name="sourceIndex">The first instance in <paramref name="sourceColorChannels" /> to convert.</param>
        /// <param name="targetColors">The array of <see cref="ProPhotoColor" />s to store the results in.</param>
        /// <param name="targetIndex">The index in <paramref name="targetColors" /> to store the first converted color to.</param>
        /// <param name="numColors">The number of colors to convert.</param>
        public void ConvertExtendedToProPhoto(float[] sourceColorChannels, int sourceIndex, ProPhotoColor[] targetColors, int targetIndex, int numColors)
        {
            if (sourceColorChannels == null)
                throw new ArgumentNullException("sourceColorChannels");
            // As in the forward direction, only one block is size-checked. The source must hold
            // (sourceIndex + numColors) times the channel count floats.
            if (sourceColorChannels.Length < colorChannels.Length)
                throw new ArgumentOutOfRangeException("sourceColorChannels");

            int writeIndex = targetIndex;
            int numColorChannels = colorChannels.Length;

            if (IsCmy)
            {
                // col steps over whole fixtures, one numColorChannels block at a time. The loop
                // bound and the start value both multiply sourceIndex by the channel count.
                for (int col = numColorChannels * sourceIndex; col < numColorChannels * (sourceIndex + numColors); col += numColorChannels)
                {
                    // This inverts the CMY path above, so cyan 0.8 gives red 0.2. The target's
                    // alpha is left unchanged.
                    targetColors[writeIndex].R = 1.0f - sourceColorChannels[col + cmyIndexCyan];
                    targetColors[writeIndex].G = 1.0f - sourceColorChannels[col + cmyIndexMagenta];
                    targetColors[writeIndex].B = 1.0f - sourceColorChannels[col + cmyIndexYellow];
                    writeIndex++;
                }
                return;
            }
            // Scale applied to mixed-channel contributions. It is 1 for three or more channels,
            // 1.5 for two channels and 3 for one channel.
            float minusOutput = Math.Max(1, 3.0f / numColorChannels);
            for (int col = numColorChannels * sourceIndex; col < numColorChannels * (sourceIndex + numColors); col += numColorChannels)
            {
                // Starts at 1, so the color is divided down only when some component ends up above
                // 1.
                float totalSumLuminance = 1.0f;
                targetColors[writeIndex].R = 0;
                targetColors[writeIndex].G = 0;
                targetColors[writeIndex].B = 0;
                // Plain channels add directly to their component. A mixed channel spreads its
                // level over red, green and blue in proportion to its usable part factors.
                for (int ci = 0; ci < colorChannels.Length; ci++)
                {
                    if (colorChannels[ci].ChannelType == ProPhotoColorProfile.ChannelRed)
                        targetColors[writeIndex].R += sourceColorChannels[col + ci];
                    else if (colorChannels[ci].ChannelType == ProPhotoColorProfile.ChannelGreen)
                        targetColors[writeIndex].G += sourceColorChannels[col + ci];
                    else if (colorChannels[ci].ChannelType == ProPhotoColorProfile.ChannelBlue)
                        targetColors[writeIndex].B += sourceColorChannels[col + ci];
                    else
                    {
                        float luminance = sourceColorChannels[col + ci];
                        float redPartFactor = switchableFactors[ci * 3] ? colorChannels[ci].RedPartFactor : 0;
                        float greenPartFactor = switchableFactors[ci * 3 + 1] ? colorChannels[ci].GreenPartFactor : 0;
                        float bluePartFactor = switchableFactors[ci * 3 + 2] ? colorChannels[ci].BluePartFactor : 0;
                        // The divisor sums only the usable parts. With white parts 1, 1, 1, a
                        // level of 0.6 and four channels, each of red, green and blue gains 0.2.
                        // That turns 0.4, 0.7, 0.5 back into 0.6, 0.9, 0.7 from the forward
                        // example.
                        float divisor = redPartFactor + greenPartFactor + bluePartFactor;
                    
                    
                        if (switchableFactors[ci * 3])
                        {
                            targetColors[writeIndex].R += minusOutput * (luminance * redPartFactor) / divisor;
                            if (targetColors[writeIndex].R > totalSumLuminance)
                                totalSumLuminance = targetColors[writeIndex].R;
                        }
                        if (switchableFactors[ci * 3 + 1])
                        {
                            targetColors[writeIndex].G += minusOutput * (luminance * greenPartFactor) / divisor;
                            if (targetColors[writeIndex].G > totalSumLuminance)
                                totalSumLuminance = targetColors[writeIndex].G;
                        }
                        if (switchableFactors[ci * 3 + 2])
                        {
                            targetColors[writeIndex].B += minusOutput * (luminance * bluePartFactor) / divisor;
                            if (targetColors[writeIndex].B > totalSumLuminance)
                                totalSumLuminance = targetColors[writeIndex].B;
                        }
                    }
                }
                // After all channels are added, the largest component is taken again. If it
                // exceeds 1, all three components are divided by it, which keeps their ratios; for
                // example, 1.5, 0.75, 0 becomes 1, 0.5, 0.
                totalSumLuminance = Math.Max(totalSumLuminance, Math.Max(targetColors[writeIndex].R, Math.Max(targetColors[writeIndex].G, targetColors[writeIndex].B)));
                if (totalSumLuminance > 1)
                {
                    targetColors[writeIndex].R /= totalSumLuminance;
                    targetColors[writeIndex].G /= totalSumLuminance;
                    targetColors[writeIndex].B /= totalSumLuminance;
                }
                writeIndex++;
            }
        }

        /// <summary>
        /// The order of this array defines the per-fixture float layout used by both conversion
        /// directions.
        /// </summary>
        private readonly RgbXColorChannelDefinition[] colorChannels;

        private readonly float[] colorChannelFactors;
        private readonly Func<float, float> function;

        private readonly int cmyIndexCyan;
        private readonly int cmyIndexMagenta;
        private readonly int cmyIndexYellow;
        
        /// <summary>
        /// True only for exactly three channels that are cyan, magenta and yellow. Both conversions
        /// then skip the general math.
        /// </summary>
        public readonly bool IsCmy;

        /// <summary>
        /// Same three-slot layout as colorChannelFactors. A false entry means the part is ignored
        /// in both directions.
        /// </summary>
        private readonly bool[] switchableFactors;
        /// <summary>
        /// Thread-static fields start at their default value on every thread, so these flags record
        /// whether the current thread has allocated its scratch array yet. Every instance on a
        /// thread shares that thread's arrays.
        /// </summary>
        [ThreadStatic]
        private static bool isProPhotoColorAllocatedInThread;
        [ThreadStatic]
        private static ProPhotoColor[] threadProcessingColorTransform;
        [ThreadStatic]
        private static bool isProPhotoConvertedTargetInThread;
        [ThreadStatic]
        private static ProPhotoColor[] threadProcessingProPhotoTarget;
    }
}
