/*
 * Combines two child effects into one RGBW result: an intensity effect that supplies W and alpha,
 * and a colour effect that supplies R, G and B. The factory carries the extra intensity and
 * ProPhotoColor buffer managers and passes them, with the RGBW manager, to each instance. The
 * instance finds its two child-effect properties once and resolves the children from them whenever
 * target positions or size are updated. It forwards Prepare to the resolved children. In Render it
 * runs each present child into a cleared buffer and copies the child's values into one shared RGBW
 * buffer.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.RgbwEffects;
using Torverex.Content.Model.RgbwEffects.Effects;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Effects.Engine;
using Torverex.OldRenderEngine.Effects.Engine.RgbwEffects;
using Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.Effects;
using Torverex.Scripting.Compatibility;
using Math = System.Math;

namespace Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.Effects
{
    public class ColorAndIntensityAsRgbwEffectFactory<TPositionType> : EffectFactory<RgbwColor>
    {
        /// <summary>
        /// Held only so that every instance created below gets the same intensity and colour buffer
        /// managers.
        /// </summary>
        private readonly IValueBufferManager<HdrIntensity> intensityBufferManager;
        private readonly IValueBufferManager<ProPhotoColor> colorBufferManager;

        public ColorAndIntensityAsRgbwEffectFactory(
            ContentObjectType type,
            IValueBufferManager<RgbwColor> bufferManager,
            IValueBufferManager<HdrIntensity> intensityBufferManager,
            IValueBufferManager<ProPhotoColor> colorBufferManager)
            : base(type, bufferManager)
        {
            this.intensityBufferManager = intensityBufferManager;
            this.colorBufferManager = colorBufferManager;
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            // Each call yields a new instance sharing this factory's three buffer managers.
            return new ColorAndIntensityAsRgbwEffectImpl<TPositionType>(owner, base.ManufacturedType, id, base.BufferManager, this.intensityBufferManager, this.colorBufferManager, designTimeObjectIdentificator);
        }
    }
}

namespace A
{
    internal sealed class ColorAndIntensityAsRgbwEffectImpl<TPositionType> : RenderEffectImpl<TPositionType, RgbwColor>
    {
        private readonly IValueBufferManager<HdrIntensity> intensityBufferManager;
        private readonly IValueBufferManager<ProPhotoColor> colorBufferManager;
        private readonly IValueBufferManager<RgbwColor> rgbwBufferManager;
        private readonly RuntimeProperty<RuntimeContentObject> intensityEffectProperty;
        private readonly RuntimeProperty<RuntimeContentObject> colorEffectProperty;
        /// <summary>
        /// Cached children, null when the property is empty or holds an object of a different NHD
        /// type; set only by UpdateEffects.
        /// </summary>
        private NHD<TPositionType, HdrIntensity> intensityEffect;
        private NHD<TPositionType, ProPhotoColor> colorEffect;

        public ColorAndIntensityAsRgbwEffectImpl(
            RuntimeContent owner,
            ContentObjectType type,
            Guid id,
            IValueBufferManager<RgbwColor> rgbwBufferManager,
            IValueBufferManager<HdrIntensity> intensityBufferManager,
            IValueBufferManager<ProPhotoColor> colorBufferManager,
            object designTimeObjectIdentificator)
            : base(owner, type, id, rgbwBufferManager, designTimeObjectIdentificator)
        {
            this.intensityBufferManager = intensityBufferManager;
            this.colorBufferManager = colorBufferManager;
            this.rgbwBufferManager = rgbwBufferManager;
            // The child-effect properties are looked up once here. The effects themselves are
            // resolved again in DoUpdateTargetPositions and DoUpdateSize, because the property values can change.
            this.intensityEffectProperty = (RuntimeProperty<RuntimeContentObject>)base.FindPropertyByIdentifier(ColorAndIntensityAsRgbwEffect.PropertyIdentifierIntensityEffect);
            this.colorEffectProperty = (RuntimeProperty<RuntimeContentObject>)base.FindPropertyByIdentifier(ColorAndIntensityAsRgbwEffect.PropertyIdentifierColorEffect);
        }

        /// <summary>
        /// Children are prepared after the base, and only those resolved by the most recent
        /// UpdateEffects. A child assigned to a property since then is not prepared here.
        /// </summary>
        public override void Prepare(long time, long length)
        {
            base.Prepare(time, length);
            NHD<TPositionType, HdrIntensity> @object = this.intensityEffect;
            if (@object != null)
            {
                @object.Prepare(time, length);
            }
            NHD<TPositionType, ProPhotoColor> object2 = this.colorEffect;
            if (object2 != null)
            {
                object2.Prepare(time, length);
            }
        }

        /// <summary>
        /// The as casts turn a property value of the wrong type into null, so such a child is
        /// treated as absent rather than throwing.
        /// </summary>
        private void UpdateEffects()
        {
            if (this.intensityEffectProperty.Value != null)
            {
                this.intensityEffect = (this.intensityEffectProperty.Value as NHD<TPositionType, HdrIntensity>);
            }
            else
            {
                this.intensityEffect = null;
            }
            if (this.colorEffectProperty.Value != null)
            {
                this.colorEffect = (this.colorEffectProperty.Value as NHD<TPositionType, ProPhotoColor>);
                return;
            }
            this.colorEffect = null;
        }

        /// <summary>
        /// The children receive the positions before the base class handles them.
        /// </summary>
        protected override void DoUpdateTargetPositions(TPositionType[] positions)
        {
            this.UpdateEffects();
            NHD<TPositionType, HdrIntensity> @object = this.intensityEffect;
            if (@object != null)
            {
                @object.UpdateTargetPositions(positions);
            }
            NHD<TPositionType, ProPhotoColor> object2 = this.colorEffect;
            if (object2 != null)
            {
                object2.UpdateTargetPositions(positions);
            }
            base.DoUpdateTargetPositions(positions);
        }

        /// <summary>
        /// Follows the same pattern as DoUpdateTargetPositions, with the colour child updated
        /// before the intensity child and the base last.
        /// </summary>
        protected override void DoUpdateSize(TPositionType size)
        {
            this.UpdateEffects();
            NHD<TPositionType, ProPhotoColor> object2 = this.colorEffect;
            if (object2 != null)
            {
                object2.UpdateSize(size);
            }
            NHD<TPositionType, HdrIntensity> @object = this.intensityEffect;
            if (@object != null)
            {
                @object.UpdateSize(size);
            }
            base.DoUpdateSize(size);
        }

        public override IValueBuffer<RgbwColor> Render(long position, long length, int startChannel, int channelCount)
        {
            // With neither child present there is nothing to merge, and no buffer is allocated.
            if (this.intensityEffect == null && this.colorEffect == null)
            {
                return null;
            }
            // Sized by channelCount; both copy loops use this buffer's length as their bound.
            IValueBuffer<RgbwColor> valueBuffer = this.rgbwBufferManager.AllocateBuffer(channelCount);
            if (this.intensityEffect != null)
            {
                // The intensity and colour input buffers start cleared, since pooled buffers keep
                // their last values, and are released with the results they return.
                IValueBuffer<HdrIntensity> valueBuffer2 = this.intensityBufferManager.AllocateBuffer(channelCount);
                Array.Clear(valueBuffer2.Data, 0, channelCount);
                IValueBuffer<HdrIntensity> valueBuffer3 = this.intensityEffect.T(position, length, startChannel, valueBuffer2);
                valueBuffer2.Release();
                if (valueBuffer3 != null)
                {
                    // Only W and A are taken from the intensity result; R, G and B of the output
                    // are left for the colour pass. The loop is bounded by the output buffer's
                    // length, so the child's result must be at least that long.
                    for (int i = 0; i < valueBuffer.Length; i++)
                    {
                        HdrIntensity hdrIntensity = valueBuffer3.Data[i];
                        RgbwColor rgbwColor = valueBuffer.Data[i];
                        rgbwColor.W = hdrIntensity.I;
                        rgbwColor.A = hdrIntensity.A;
                        valueBuffer.Data[i] = rgbwColor;
                    }
                    valueBuffer3.Release();
                }
            }
            // The colour pass runs second so that its alpha can be compared with the one the
            // intensity pass wrote.
            if (this.colorEffect != null)
            {
                IValueBuffer<ProPhotoColor> valueBuffer4 = this.colorBufferManager.AllocateBuffer(channelCount);
                Array.Clear(valueBuffer4.Data, 0, channelCount);
                IValueBuffer<ProPhotoColor> valueBuffer5 = this.colorEffect.T(position, length, startChannel, valueBuffer4);
                valueBuffer4.Release();
                if (valueBuffer5 != null)
                {
                    for (int j = 0; j < valueBuffer.Length; j++)
                    {
                        ProPhotoColor proPhotoColor = valueBuffer5.Data[j];
                        RgbwColor rgbwColor2 = valueBuffer.Data[j];
                        // The colour components are copied across unchanged, with no conversion
                        // between the ProPhoto and RGBW values.
                        rgbwColor2.R = proPhotoColor.R;
                        rgbwColor2.G = proPhotoColor.G;
                        rgbwColor2.B = proPhotoColor.B;
                        // Alpha is the larger of the two, so either child can make an entry
                        // visible. Example: intensity alpha 0.4 and colour alpha 0.7 give 0.7, and
                        // 0.9 and 0.2 give 0.9.
                        rgbwColor2.A = Math.Max(rgbwColor2.A, proPhotoColor.A);
                        valueBuffer.Data[j] = rgbwColor2;
                    }
                    valueBuffer5.Release();
                }
            }
            return valueBuffer;
        }
    }
}
