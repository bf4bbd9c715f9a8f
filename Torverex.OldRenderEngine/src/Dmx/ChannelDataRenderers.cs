/*
 * Turns colour input arrays into a flat float channel buffer laid out in fixed-size blocks. The
 * constructor builds one conversion record per mapping from the updater, holding its channel ids,
 * converter and block offset. UpdateFrom gathers each record's inputs from the incoming array. It
 * then runs the record's converter into that record's block of the shared buffer, which
 * ChannelData exposes.
 */
using Torverex.OldRenderEngine.Dmx.LiveModel;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.OldRenderEngine.Rendering.Data;
using System;
using System.Collections.Generic;

namespace Torverex.OldRenderEngine.Dmx
{
    abstract class ColorChannelDataRenderer<T> : StageStateDetail
    {
        protected readonly ColorConversionInfo<T>[] conversions;

        private readonly float[] channelData;

        protected ColorChannelDataRenderer(ColorConversionConfigUpdater<T> colorConfigUpdater, Object key)
            : base(key)
        {
            List<ColorConversionInfo<T>> conversions = new List<ColorConversionInfo<T>>();
            foreach (ColorConversionMapping<T> mapping in colorConfigUpdater.GetMappings()) {
                // The offset is block id times block size; for example, block 3 with block size 4
                // starts at slot 12.
                ColorConversionInfo<T> info = new ColorConversionInfo<T>(mapping.Converter, mapping.ChannelIds.ToArray(), mapping.BlockId * colorConfigUpdater.ChannelBlockSize);
                conversions.Add(info);
            }
            this.conversions = conversions.ToArray();

            // Holds ChannelBlockSize slots for each of BlockCount blocks.
            this.channelData = new float[colorConfigUpdater.BlockCount * colorConfigUpdater.ChannelBlockSize];
        }

        public float[] ChannelData
        {
            get { return channelData; }
        }

        /// <summary>
        /// Returns true only when at least one conversion ran. An empty input array returns false
        /// without touching ChannelData.
        /// </summary>
        public bool UpdateFrom(T[] rgbData)
        {
            int inputCount = rgbData.Length;
            if (inputCount > 0)
            {
                int convertCount = 0;
                for (int i = 0; i < conversions.Length; i++)
                {
                    ColorConversionInfo<T> conversionInfo = conversions[i];
                    int[] channelIds = conversionInfo.Channels;

                    int channelCount = channelIds.Length;
                    bool mapped = false;
                    for (int channelIndex = 0; channelIndex < channelCount; channelIndex++)
                    {
                        int channelId = channelIds[channelIndex];
                        // Ids beyond the input are skipped, and the matching Input entry keeps its
                        // value from an earlier call. For example, ids [3, 7] with 5 inputs copy
                        // only rgbData[3], yet the conversion still runs.
                        if (channelId < inputCount)
                        {
                            conversionInfo.Input[channelIndex] = rgbData[channelId];
                            mapped = true;
                        }
                    }

                    if (mapped)
                    {
                        // The converter reads Input from index 0 and targets this record's block
                        // offset in ChannelData, with the channel count as length.
                        conversionInfo.Converter.Convert(conversionInfo.Input, 0, ChannelData, conversionInfo.ChannelBlockOffset, channelCount);
                        convertCount++;
                    }
                }
                return convertCount > 0;
            }
            return false;
        }
    }

    sealed class ColorConversionInfo<T>
    {
        public readonly int[] Channels;
        public readonly IConverter<T> Converter;
        public readonly int ChannelBlockOffset;
        /// <summary>
        /// Reused scratch buffer with one entry per channel id, filled before each conversion.
        /// </summary>
        public readonly T[] Input;

        public ColorConversionInfo(IConverter<T> converter, int[] channels, int channelBlockOffset)
        {
            Converter = converter;
            Channels = channels;
            this.Input = new T[channels.Length];
            ChannelBlockOffset = channelBlockOffset;
        }
    }
}
