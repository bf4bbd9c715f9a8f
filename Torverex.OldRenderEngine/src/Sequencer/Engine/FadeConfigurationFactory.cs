/*
 * Builds the runtime counterpart of a fade configuration. The factory creates a
 * FadeConfigurationImpl, which copies the length, enabled flag and interpolation mode from its
 * design-time specification when it is initialized. Later property-change notifications keep those
 * settings current, and Interpolate uses them to blend two values over the fade's length.
 */
using System;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects;

namespace Torverex.OldRenderEngine.Sequencer.Engine
{
    /// <summary>
    /// Deprecated and needs to be removed once we have cleaned the old render engine of deprecated content model class creation.
    /// Screens no longer use this type of object.
    /// </summary>
    public sealed class FadeConfigurationFactory : ContentObjectFactory
    {
        public FadeConfigurationFactory() : base(FadeConfiguration.Type)
        {
        }

        /// <summary>
        /// Each call returns a new object whose settings stay at their defaults (zero length,
        /// disabled, default interpolation mode) until OnInitializing runs.
        /// </summary>
        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
            => new FadeConfigurationImpl(owner, id, designTimeObjectIdentificator);
    }

    internal sealed class FadeConfigurationImpl : RuntimeContentObject
    {
        /// <summary>
        /// Selects the formula used by Interpolate; it is set only from the specification or from a
        /// property change.
        /// </summary>
        private InterpolationType m_interpolation;
        /// <summary>
        /// Divisor of the fade progress, in the same units as the position passed to Interpolate.
        /// </summary>
        private long m_length;
        private bool m_isEnabled;

        public FadeConfigurationImpl(RuntimeContent owner, Guid id, object designTimeObjectIdentificator) : base(owner, FadeConfiguration.Type, id, designTimeObjectIdentificator)
        {
        }

        public long Length
        {
            get => m_length;
            private set => m_length = value;
        }

        public bool IsEnabled
        {
            get => m_isEnabled;
            private set => m_isEnabled = value;
        }

        /// <summary>
        /// Alpha is position divided by Length. For position 250, Length 1000, value1 0 and value2
        /// 1, alpha is 0.25, giving 0.25 for Linear, 0.0625 for PositiveSquared and 0.4375 for NegativeSquared.
        /// </summary>
        public float Interpolate(long position, float value1, float value2)
        {
            // Float division with no clamping, so a position past Length extrapolates: position
            // 1500 with Length 1000 gives alpha 1.5, and Linear from 0 to 1 returns 1.5.
            var alpha = (float) position / Length;
            switch (m_interpolation)
            {
                case InterpolationType.Linear:
                    return value1 * (1 - alpha) + value2 * alpha;
                case InterpolationType.PositiveSquared:
                    return value1 * (1 - alpha) * (1 - alpha) + value2 * alpha * alpha;
                case InterpolationType.NegativeSquared:
                    return value2 * (1 - (1 - alpha) * (1 - alpha)) + value1 * (1 - alpha * alpha);
                // Any other mode returns value2 whatever the position, so the fade jumps straight
                // to its end value.
                default:
                    return value2;
            }
        }

        protected override void OnInitializing(DesignTimeContentObject specification)
        {
            base.OnInitializing(specification);

            // The base class initializes first, then all three settings are read from the
            // specification.
            Length = specification.GetPropertyValue(FadeConfiguration.PropertyLength);
            IsEnabled = specification.GetPropertyValue(FadeConfiguration.PropertyIsEnabled);
            m_interpolation = specification.GetPropertyValue(FadeConfiguration.PropertyInterpolation);
        }

        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            base.OnPropertyChanged(property);

            // Each branch casts to the typed property that matches its descriptor, and a
            // mismatched type throws InvalidCastException. Other properties reach only the base
            // handler.
            if (property.Description == FadeConfiguration.PropertyLength)
            {
                Length = ((RuntimeProperty<long>) property).Value;
            }
            else if (property.Description == FadeConfiguration.PropertyInterpolation)
            {
                m_interpolation = ((RuntimeProperty<InterpolationType>) property).Value;
            }
            else if (property.Description == FadeConfiguration.PropertyIsEnabled)
            {
                IsEnabled = ((RuntimeProperty<bool>) property).Value;
            }
        }
    }
}
