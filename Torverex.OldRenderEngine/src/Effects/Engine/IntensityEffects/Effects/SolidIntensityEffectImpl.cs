using System;
using Torverex.Contracts.Internal.Utils;
using Torverex.Content.Model;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.Effects
{
    /// <summary>
    /// Renders a solid static intensity.
    /// </summary>
    /// <typeparam name="TPositionType">The type of the positions to process.</typeparam>
    internal sealed class SolidIntensityEffectImpl<TPositionType> : RenderEffectImpl<TPositionType, HdrIntensity>
    {
        /// <summary>
        /// Intensity property
        /// </summary>
        private readonly RuntimeProperty<HdrIntensity> _intensityProperty;

        /// <summary>
        /// Current intensity value
        /// </summary>
        private HdrIntensity _intensity;

        /// <summary>
        /// Creates a new solid intensity effect instance.
        /// </summary>
        public SolidIntensityEffectImpl(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<HdrIntensity> manager, object designTimeObjectIdentificator)
            : base(owner, type, id, manager, designTimeObjectIdentificator)
        {
            // The property is looked up once here; the constructor fails if the type has no value
            // property of type HdrIntensity.
            _intensityProperty = (RuntimeProperty<HdrIntensity>)FindPropertyByIdentifier(SolidChannelValueEffect.PropertyNameValue);
        }

        /// <summary>
        /// Prepares this effect for rendering.
        /// </summary>
        public override void Prepare(long time, long length)
        {
            base.Prepare(time, length);
            // The value is copied on Prepare so a whole frame renders with one intensity.
            _intensity = _intensityProperty.Value;
        }

        /// <summary>
        /// Renders this effect.
        /// </summary>
        protected override bool DoRender(long position, long length, int start, IValueBuffer<HdrIntensity> resultBuffer)
        {
            HdrIntensity[] buffer = resultBuffer.Data;
            // Unlike the other effects, the whole buffer is filled regardless of start, since
            // every channel gets the same value.
            for(int i = 0; i < buffer.Length; i++)
            {
                buffer[i] = _intensity;
            }

            return true;
        }
    }
}
