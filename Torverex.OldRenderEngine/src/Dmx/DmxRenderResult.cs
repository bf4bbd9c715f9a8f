using System;
using Torverex.OldRenderEngine.Engine.Core;

namespace Torverex.OldRenderEngine.Dmx
{
    /// <summary>
    /// Stage state detail to hold the buffers that hold the generated data.
    /// </summary>
    internal sealed class DmxRenderResult : StageStateDetail
    {
        /// <summary>
        /// Hides the base Key so this detail has its own lookup slot, separate from DmxRendererConfiguration's.
        /// </summary>
        public new static readonly object Key = new object();

        private readonly byte[][] _buffers;
        private readonly byte[] _startBytes;
        private readonly Guid[] _universeIds;

        public DmxRenderResult(DmxRendererConfiguration configuration) : base(Key)
        {
            _universeIds = configuration.UniverseIds;
            var universes = configuration.Universes;
            int count = universes.Length;
            // With no universes, Buffers and StartBytes stay null, and Clear handles that.
            if (count > 0)
            {
                _buffers = new byte[count][];
                _startBytes = new byte[count];
                for (int i = 0; i < count; i++)
                {
                    // Each buffer is sized to the universe length taken when the DmxRendererConfiguration was built,
                    // for example 512 bytes for a default universe.
                    Buffers[i] = new byte[universes[i].Length];
                    StartBytes[i] = 0;
                }
            }
        }

        public byte[][] Buffers
        {
            get { return _buffers; }
        }
        public byte[] StartBytes
        {
            get { return _startBytes; }
        }
        public Guid[] UniverseIds
        {
            get { return _universeIds; }
        }

        /// <summary>
        /// Zeroes every buffer and start byte before each frame, so unmapped addresses output 0.
        /// </summary>
        public void Clear()
        {
            if (Buffers != null)
            {
                for (int index = 0; index < Buffers.Length; index++)
                {
                    var buffer = Buffers[index];
                    Array.Clear(buffer,0,buffer.Length);
                    StartBytes[index] = 0;
                }
            }
        }
    }
}
