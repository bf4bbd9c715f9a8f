/*
 * Turns a nested intensity effect into RGBW output. The factory hands its manufactured type and
 * RGBW buffer manager to each instance. The instance renders the prepared intensity child held by
 * its base class. It then builds every colour from three zeros, the intensity clamped to 0..1, and
 * the intensity's alpha. The RGBW buffer is returned to the caller, and the intensity buffer is
 * released after conversion.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.RgbwEffects;
using Torverex.Content.Model.RgbwEffects.Effects;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Effects.Engine.RgbwEffects;
using Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.Effects;
using Torverex.OldRenderEngine.Effects.Engine;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.Effects
{
    public class IntensityAsWEffectFactory<TPositionType> : EffectFactory<RgbwColor>
    {
        public IntensityAsWEffectFactory(
            ContentObjectType type,

            IValueBufferManager<RgbwColor> bufferManager)
            : base(type, bufferManager)
        {
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new A.IntensityAsWEffectImpl<TPositionType>(owner, base.ManufacturedType, id, base.BufferManager, designTimeObjectIdentificator);
        }
    }
}

namespace A
{
    internal sealed class IntensityAsWEffectImpl<TPositionType> : NestedPositionDependentEffectImpl<TPositionType>, Torverex.OldRenderEngine.Effects.Engine.IRenderEffect<TPositionType, RgbwColor>,
        Torverex.OldRenderEngine.Effects.Engine.IPositionDependentEffect<TPositionType>,
        Torverex.OldRenderEngine.Effects.Engine.IEffect, Torverex.Content.Model.IRuntimeContentObject
    {
        /// <summary>
        /// Supplies the RGBW buffers that Render fills and returns.
        /// </summary>
        private readonly IValueBufferManager<RgbwColor> rgbwBufferManager;

        public IntensityAsWEffectImpl(
            RuntimeContent owner,
            ContentObjectType type,
            Guid id,
            IValueBufferManager<RgbwColor> bufferManager,
            object designTimeObjectIdentificator)
            : base(owner, type, id, IntensityAsWEffect.PropertyNameEffect, designTimeObjectIdentificator)
        {
            this.rgbwBufferManager = bufferManager;
        }
        public unsafe IValueBuffer<RgbwColor> Render(long position, long length, int startChannel, int channelCount)
        {
            IValueBuffer<RgbwColor> result = null;
            // A prepared child of another effect type makes this cast throw. With no child, Render
            // returns null.
            Torverex.OldRenderEngine.Effects.Engine.IRenderEffect<TPositionType, HdrIntensity> renderEffect = (Torverex.OldRenderEngine.Effects.Engine.IRenderEffect<TPositionType, HdrIntensity>)this.PreparedEffect;
            if (renderEffect != null)
            {
                result = this.rgbwBufferManager.AllocateBuffer(channelCount);
                IValueBuffer<HdrIntensity> intensityBuffer = renderEffect.Render(position, length, startChannel, channelCount);
                // When the child renders nothing, the RGBW buffer taken above goes back to its
                // manager and the result is null.
                if (intensityBuffer == null)
                {
                    result.Release();
                    result = null;
                }
                else
                {
                    fixed (RgbwColor* colors = result.Data)
                    {
                        fixed (HdrIntensity* hdrIntensity = intensityBuffer.Data)
                        {
                            // The loop runs to channelCount, so both buffers must hold at least
                            // that many entries.
                            for (int i = 0; i < channelCount; i++)
                            {
                                // Example: intensity 1.3 is clamped to 1.0 and -0.2 to 0, while
                                // 0.6 passes through unchanged.
                                float i2 = hdrIntensity[i].I;
                                if (i2 < 0f)
                                {
                                    i2 = 0f;
                                }
                                if (i2 > 1f)
                                {
                                    i2 = 1f;
                                }
                                RgbwColor rgbwColor = new RgbwColor(0f, 0f, 0f, i2, hdrIntensity[i].A);
                                colors[i] = rgbwColor;
                            }
                        }
                    }
                    intensityBuffer.Release();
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
