/*
 * Runtime fade settings that turn a position within a fade into an opacity. Length, the enabled
 * flag and the interpolation type are loaded from the design-time specification on initialization
 * and kept current as properties change. Interpolate maps a position in 0..Length onto a mix of
 * start and end opacity.
 */
using System;
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Sequencer.Engine
{
    /// <summary>
    /// Implements FadeConfiguration.
    /// </summary>
    internal sealed class FadeConfigurationImpl : RuntimeContentObject
    {
        /// <summary>
        /// Selects the curve used by Interpolate; it is set only during initialization or by a
        /// property change.
        /// </summary>
        private InterpolationType _interpolation;

        #region Construction

        public FadeConfigurationImpl(RuntimeContent owner, Guid id, object designTimeObjectIdentificator) :
            base(owner, FadeConfiguration.Type, id, designTimeObjectIdentificator)
        {

        }

        #endregion

        #region Public properties

        public long Length { get; private set; }

        public bool IsEnabled { get; private set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Interpolates the given start and end values using the current interpolation algorithm.
        /// </summary>
        /// <param name="position">The position in the sequence.</param>
        /// <param name="startOpacity">The start opacity.</param>
        /// <param name="endOpacity">The end opacity.</param>
        /// <returns></returns>
        public float Interpolate(long position, float startOpacity, float endOpacity)
        {
            // Calculate 0.0 .. 1.0 range
            var relativePos = position / (float)Length;

            // Worked example with Length 100, position 25, start 0 and end 1: relativePos is 0.25,
            // so Linear gives 0.25, PositiveSquared 0.0625 and NegativeSquared 0.4375.
            switch (_interpolation)
            {
                case InterpolationType.Linear:
                    return startOpacity * (1.0f - relativePos) + endOpacity * relativePos;

                case InterpolationType.PositiveSquared:
                    return startOpacity * (1.0f - relativePos) * (1.0f - relativePos) + endOpacity * relativePos * relativePos;

                case InterpolationType.NegativeSquared:
                    return endOpacity * (1.0f - (1.0f - relativePos) * (1.0f - relativePos)) + startOpacity * (1.0f - relativePos * relativePos);

                // Any other interpolation type jumps straight to the end opacity, with no gradual
                // change.
                default:
                    return endOpacity;

            }
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// The base initialization runs first, then the three fade values are read from the
        /// specification.
        /// </summary>
        protected override void OnInitializing(DesignTimeContentObject specification)
        {
            base.OnInitializing(specification);

            Length = specification.GetPropertyValue(FadeConfiguration.PropertyLength);
            IsEnabled = specification.GetPropertyValue(FadeConfiguration.PropertyIsEnabled);
            _interpolation = specification.GetPropertyValue(FadeConfiguration.PropertyInterpolation);
        }

        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            base.OnPropertyChanged(property);

            // Only the three fade properties are tracked here; any other property change reaches
            // only the base handler.
            if (property.Description == FadeConfiguration.PropertyLength)
            {
                Length = ((RuntimeProperty<long>)property).Value;
            }
            else if (property.Description == FadeConfiguration.PropertyInterpolation)
            {
                _interpolation = ((RuntimeProperty<InterpolationType>)property).Value;
            }
            else if (property.Description == FadeConfiguration.PropertyIsEnabled)
            {
                IsEnabled = ((RuntimeProperty<bool>)property).Value;
            }
        }

        #endregion
    }
}
