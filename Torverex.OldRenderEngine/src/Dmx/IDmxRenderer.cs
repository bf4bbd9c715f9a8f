/*
 * Contract for a DMX output renderer. It creates, deletes and resizes output universes, and maps
 * or unmaps arrays of channels, base addresses and offsets onto a universe through an
 * IDmxDataRenderer. It also exposes color conversion updaters for ProPhoto and RGBW colors and an
 * enable switch with a change event.
 */
using System;
using Torverex.OldRenderEngine.Dmx.LiveModel;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Dmx
{
    public interface IDmxRenderer
    {
        ColorConversionConfigUpdater<ProPhotoColor> ColorConversionUpdater { get; }
        ColorConversionConfigUpdater<RgbwColor> RgbwConversionUpdater { get; }
        bool Enabled { get; set; }
        event EventHandler IsEnabledChanged;

        DmxOutputUniverse CreateUniverse(Guid id, int length = 512);
        bool DeleteUniverse(DmxOutputUniverse universe);
        void Clear();
        void MapChannels(DmxOutputUniverse universe, int[] channels, int[] dmxBaseAddresses, int[] dmxChannelOffsets, IDmxDataRenderer renderer);
        void UnMapChannels(DmxOutputUniverse universe, int[] channels, int[] dmxBaseAddresses, int[] dmxChannelOffsets, IDmxDataRenderer renderer);
        void UnMapAllChannels(DmxOutputUniverse universe, IDmxDataRenderer renderer);
        void SetUniverseLength(DmxOutputUniverse universe, int length);
    }
}
