/*
 * Carries a finished DMX frame to event handlers as parallel arrays of universes and their byte
 * data.
 */
using System;

namespace Torverex.OldRenderEngine.Dmx
{
    public sealed class DmxRenderCompleteEventArgs : EventArgs
    {
        public readonly byte[][] Data;
        public readonly DmxOutputUniverse[] Universes;

        public DmxRenderCompleteEventArgs(DmxOutputUniverse[] universes, byte[][] data)
        {
            Universes = universes;
            Data = data;
        }
    }
}
