/*
 * Blends ProPhotoColor channel values for a 2D channel-group sequence item. LHD selects the
 * channels inside the region and runs the transform; this class supplies only the blend step, U.
 */
using System;

using Torverex.Base.Data;
using Torverex.Base.Data.Arrangement;
using Torverex.Content.Model;
using Torverex.Content.Model.Sequencer;
using Torverex.Contracts.Internal.Engine;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.OldRenderEngine.Sequencer.Engine;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine
{
    /// <summary>
    /// Defines a ColorEffect2DSequenceItem
    /// </summary>
    internal sealed class AHD : LHD<ProPhotoColor>
    {
        /// <summary>
        /// Hands every setting to LHD unchanged; this class keeps no state of its own.
        /// </summary>
        public AHD(RuntimeContent owner, ContentObjectType type, Guid id,
            IValueBufferManager<ProPhotoColor> bufferManager,
            TaskPool taskPool, bool extendedMultiThreading, int minBufferSize, int maxBufferSize,
            object designTimeObjectIdentificator)
            : base(owner, type, id, bufferManager, taskPool, extendedMultiThreading,
                minBufferSize, maxBufferSize, designTimeObjectIdentificator)
        {
        }

        public override void U(IValueBuffer<ProPhotoColor> result, IValueBuffer<ProPhotoColor> input,
            float proportion)
        {
            // The index range runs from 0 to result.Length, so the result buffer sets how many
            // values are blended by proportion.
            ProPhotoColor.Blend(input.Data, result.Data, proportion, 0, result.Length);
        }
    }
}
