/*
 * Holds two small engine pieces. JTD is a runtime content object whose public T passes its
 * sequencer, stage state and value straight to a subclass's K. RTD is a ProPhotoColor handler that
 * blends incoming channel values over a stored buffer and copies values into that buffer. RTD's K
 * and D work through raw pointers pinned with fixed, so both rely on the buffer array being at
 * least as long as the range they touch.
 */
using System;
using Torverex.Base.Utils;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Engine;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Sequencer.Engine;
using Torverex.Scripting.Compatibility;

namespace A
{
    internal abstract class JTD: RuntimeContentObject
    {
        protected JTD(RuntimeContent owner, ContentObjectType type, Guid id, object designTimeObjectIdentificator)
            : base(owner, type, id, designTimeObjectIdentificator)
        {
        }

        protected abstract void K(Torverex.OldRenderEngine.Sequencer.Engine.Sequencer sequencer, IStageState stageState, float value);

        /// <summary>
        /// T adds nothing of its own, so any checks or side effects belong in the K override.
        /// </summary>
        public void T(Torverex.OldRenderEngine.Sequencer.Engine.Sequencer sequencer, IStageState stageState, float value)
        {
            this.K(sequencer, stageState, value);
        }
    }

    internal sealed class RTD: XTD<ProPhotoColor>
    {
        public RTD()
            : base(new ValueBufferManager<ProPhotoColor>(32))
        {
        }

        /// <summary>
        /// Blends each incoming color over the buffered color in place and writes the result back
        /// into channelsValues. The loop covers the whole Values array, so buffer.Data must hold at
        /// least that many entries.
        /// </summary>
        protected override void K(Torverex.Contracts.Internal.Utils.IValueBuffer<ProPhotoColor> buffer, ChannelsValues<ProPhotoColor> channelsValues, float factor)
        {
            int count = channelsValues.Values.Length;
            unsafe
            {
                fixed (ProPhotoColor* bufferData = buffer.Data)
                {
                    fixed (ProPhotoColor* values = channelsValues.Values)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            // Example: A 0.5 and factor 0.5 give alpha 0.25 and inverseAlpha 0.75,
                            // so R becomes 0.25 * R + 0.75 * buffer R, and A becomes 0.25 + 0.75 *
                            // buffer A.
                            float alpha = values[i].A * factor;
                            float inverseAlpha = 1.0f - alpha;
                            values[i].R = values[i].R * alpha + inverseAlpha * bufferData[i].R;
                            values[i].G = values[i].G * alpha + inverseAlpha * bufferData[i].G;
                            values[i].B = values[i].B * alpha + inverseAlpha * bufferData[i].B;
                            values[i].A = alpha + inverseAlpha * bufferData[i].A;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the first count values into the buffer; unlike K, it trusts the caller's count
        /// instead of the array length.
        /// </summary>
        protected override void D(Torverex.Contracts.Internal.Utils.IValueBuffer<ProPhotoColor> buffer, ChannelsValues<ProPhotoColor> channelsValues, int count)
        {
            unsafe
            {
                fixed (ProPhotoColor* bufferData = buffer.Data)
                {
                    fixed (ProPhotoColor* values = channelsValues.Values)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            bufferData[i] = values[i];
                        }
                    }
                }
            }
        }
    }
}
