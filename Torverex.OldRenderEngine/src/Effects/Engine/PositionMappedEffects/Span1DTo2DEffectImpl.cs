using System;
using Torverex.Content.Model;
using Torverex.Content.Model.PositionMappedEffects;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;
using log4net;

namespace Torverex.OldRenderEngine.Effects.Engine.PositionMappedEffects
{
    /// <summary>
    /// Implements the render effect for the generation of pixel effects.
    /// </summary>
    internal sealed class Span1DTo2DEffectImpl<TValueType> : NestedPositionMappedEffectImpl<Vector2D, double>, IRenderEffect<Vector2D,TValueType>
    {
        public Span1DTo2DEffectImpl(RuntimeContent owner, ContentObjectType type, Guid id, object designTimeObjectIdentificator)
            : base(owner, type, id, Span1DTo2DEffect.PropertyNameEffect, designTimeObjectIdentificator)
        {
        }

        ContentObjectType IEffect.Type
        {
            get { return base.Type; }
        }

        /// <summary>
        /// Renders an attribute buffer for the given time, length and channel configuration.
        /// </summary>
        /// <param name="time">the point in time on which to render the buffer (in microseconds)</param>
        /// <param name="length">the length of the buffer to render (in microseconds)</param>
        /// <param name="start">the first channel in the channel buffer</param>
        /// <param name="count">the number of channels in the channel buffer</param>
        /// <returns>the channel buffer or null if no buffer could be generated</returns>
        public IValueBuffer<TValueType> Render(long time, long length, int start, int count)
        {
            // The nested effect is asked for the one-dimensional interface, because positions are
            // reduced to doubles before being passed on.
            return (PreparedEffect as IRenderEffect<double, TValueType>)?.Render(time, length, start, count);
        }

        /// <summary>
        /// Projects each 2D position onto its X coordinate and drops Y, so positions that share an
        /// X receive the same value.
        /// </summary>
        protected override double[] MapPositions(Vector2D[] positions)
        {
            var result = new double[positions.Length];
            for (int i = 0, numPositions = result.Length; i < numPositions; i++)
                result[i] = positions[i].X;
            return result;
        }

        /// <summary>
        /// Size follows the projection: only the X extent reaches the nested effect.
        /// </summary>
        protected override double MapSize(Vector2D size)
        {
            return size.X;
        }
    }
}
