/*
 * Turns the output of a nested RGBW effect into single-value intensities. The effect held by the
 * base class as PreparedEffect renders colours for the requested channels. Render reduces each
 * colour to a weighted sum of R, G and B, averages that with W, clamps the result to 0..1 and
 * keeps the colour's alpha. The intensity buffer is allocated before the nested render and
 * returned to the caller, and the colour buffer is released once it has been read.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.RgbwEffects;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Effects.Engine.RgbwIntensityMapping;
using Torverex.Scripting.Compatibility;
using Torverex.OldRenderEngine.Effects.Engine;

namespace A
{
    internal sealed class DecolorizeRgbwEffectImpl<TPositionType> : NestedPositionDependentEffectImpl<TPositionType>, 
        Torverex.OldRenderEngine.Effects.Engine.IRenderEffect<TPositionType, HdrIntensity>, 
        Torverex.OldRenderEngine.Effects.Engine.IPositionDependentEffect<TPositionType>, 
        Torverex.OldRenderEngine.Effects.Engine.IEffect, 
        Torverex.Content.Model.IRuntimeContentObject
    {
        /// <summary>
        /// Supplies the buffers that Render fills and returns.
        /// </summary>
        private readonly IValueBufferManager<HdrIntensity> intensityBufferManager;

        public DecolorizeRgbwEffectImpl(
            RuntimeContent owner,
            ContentObjectType type,
            Guid id,
            IValueBufferManager<HdrIntensity> bufferManager,
            object designTimeObjectIdentificator)
            : base(owner, type, id, Torverex.Content.Model.RgbwIntensityMapping.DecolorizeRgbwEffect.PropertyNameEffect, designTimeObjectIdentificator)
        {
            this.intensityBufferManager = bufferManager;
        }

        public unsafe IValueBuffer<HdrIntensity> Render(long position, long length, int startChannel, int channelCount)
        {
            IValueBuffer<HdrIntensity> result = null;
            // The cast makes a prepared child of any other effect type throw rather than yield
            // null. With no prepared child, Render returns null.
            Torverex.OldRenderEngine.Effects.Engine.IRenderEffect<TPositionType, RgbwColor> renderEffect = (Torverex.OldRenderEngine.Effects.Engine.IRenderEffect<TPositionType, RgbwColor>)this.PreparedEffect;
            if (renderEffect != null)
            {
                result = this.intensityBufferManager.AllocateBuffer(channelCount);
                IValueBuffer<RgbwColor> colorBuffer = renderEffect.Render(position, length, startChannel, channelCount);
                // A nested effect that renders nothing turns into a null result, and the buffer
                // already allocated is given back first.
                if (colorBuffer == null)
                {
                    result.Release();
                    result = null;
                }
                else
                {
                    fixed (HdrIntensity* intensities = result.Data)
                    {
                        fixed (RgbwColor* rgbwColor = colorBuffer.Data)
                        {
                            for (int i = 0; i < channelCount; i++)
                            {
                                RgbwColor color = rgbwColor[i];
                                // Example: pure red (R 1, G 0, B 0, W 0) gives 0.3, then 0.5 × 0.3
                                // + 0 = 0.15. Full white on all four channels gives 1.0. The clamp
                                // catches inputs outside 0..1.
                                float num = 0.3f * color.R + 0.59f * color.G + 0.11f * color.B;
                                num = 0.5f * num + 0.5f * color.W;
                                if (num < 0f)
                                {
                                    num = 0f;
                                }
                                if (num > 1f)
                                {
                                    num = 1f;
                                }
                                HdrIntensity hdr = new HdrIntensity(num)
                                {
                                    A = color.A
                                };
                                intensities[i] = hdr;
                            }
                        }
                    }
                    colorBuffer.Release();
                }
            }
            return result;
        }
        Torverex.Content.Model.ContentObjectType Torverex.OldRenderEngine.Effects.Engine.IEffect.Type
        {
            get
            {
                return base.Type;
            }
        }
    }
}
