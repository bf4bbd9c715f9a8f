/*
 * Renders a wipe across channels positioned by doubles: an edge moves through the position range
 * as the time offset goes from 0 to length, leaving the new intensity behind it and the old one
 * ahead of it, with a linear ramp of width _edgeWidth in between. Prepare reads the edge width and
 * both intensities from properties, DoUpdateTargetPositions keeps the positions array, and
 * DoRender reads it starting at the start channel.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.IntensityEffects.Effects;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.Effects
{
    internal sealed unsafe class WipeEffectImpl : RenderEffectImpl<double, HdrIntensity>
    {
        #region Fields

        private HdrIntensity _targetValue;
        private HdrIntensity _sourceValue;
        private double _edgeWidth;
        private double[] _positions;
        
        #endregion Fields

        #region Construction

        public WipeEffectImpl(RuntimeContent owner, Guid id, IValueBufferManager<HdrIntensity> manager, object designTimeObjectIdentificator)
            : base(owner, WipeEffect.Type, id, manager, designTimeObjectIdentificator)
        {
            // Defaults that apply until Prepare overwrites them from the properties.
            _edgeWidth = 0.1;
            _targetValue = new HdrIntensity(1f);
            _sourceValue = new HdrIntensity(0f);
        }

        #endregion Construction

        #region Overrides of RenderEffectImpl<PixelColor,HdrIntensity>

        public override void Prepare(long time, long length)
        {
            base.Prepare(time, length);
            _edgeWidth = GetPropertyValue(WipeEffect.PropertyEdgeWidth);
            _targetValue = GetPropertyValue(WipeEffect.PropertyNewIntensity);
            _sourceValue = GetPropertyValue(WipeEffect.PropertyOldIntensity);
        }

        protected override void DoUpdateTargetPositions(double[] positions)
        {
            _positions = positions;
        }

        /// <summary>
        /// The wipe depends only on per-channel positions, so size updates are ignored.
        /// </summary>
        protected override void DoUpdateSize(double size)
        {
        }

        protected override bool DoRender(long timeOffset, long length, int start, IValueBuffer<HdrIntensity> resultBuffer)
        {
            HdrIntensity startValue = _sourceValue;
            HdrIntensity endValue = _targetValue;

            float effectStartIntensity = startValue.I;
            float effectStartOpacity = startValue.A;
            float effectEndIntensity = endValue.I;
            float effectEndOpacity = endValue.A;

            // Start minus end, so adding ratio times this delta to the end value moves from end
            // (ratio 0) to start (ratio 1).
            float deltaIntensity = (effectStartIntensity - effectEndIntensity);
            float deltaOpacity = (effectStartOpacity - effectEndOpacity);

            double edgeWidth = _edgeWidth;

            // The edge moves from [-w, 0] at time 0 to [1, 1 + w] at the end, so positions in 0..1
            // go from all old to all new; for example w = 0.1 halfway through gives a bottom of
            // 0.5 * 1.1 - 0.1 = 0.45 and a top of 0.55.
            double edgeBottom = (double) timeOffset / length * (1 + edgeWidth) - edgeWidth;
            double edgeTop = edgeBottom + edgeWidth;

            // Pinned from index start, so _positions must hold at least start + channelCount
            // entries.
            fixed (double* pptr = &_positions[start])
            fixed (HdrIntensity* targetBuffer = resultBuffer.Data)
            {
                int channelCount = resultBuffer.Length;
                for (int i = 0; i < channelCount; i++)
                {
                    double relativePosition = *(pptr + i);
                    // Positions below the edge have been passed by the wipe and take the new
                    // value.
                    if(relativePosition < edgeBottom)
                    {
                        targetBuffer[i] = endValue;
                    }
                    else if (relativePosition < edgeTop)
                    {
                        // For example, with bottom 0.45, width 0.1, new intensity 1 and old
                        // intensity 0, a position of 0.5 gives ratio 0.5 and intensity 1 + 0.5 *
                        // (-1) = 0.5.
                        float ratio = (float) ((relativePosition - edgeBottom)/edgeWidth);
                        targetBuffer[i].I = endValue.I + ratio*deltaIntensity;
                        targetBuffer[i].A = endValue.A + ratio*deltaOpacity;
                    }
                    else
                    {
                        // Positions at or above the top of the edge have not been reached yet and
                        // keep the old value.
                        targetBuffer[i] = startValue;
                    }
                }
            }
            return true;
        }

        #endregion Overrides of RenderEffectImpl<PixelColor,HdrIntensity>
    }
}
