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
    internal sealed class Span2DTo3DEffectImpl<TValueType> : NestedPositionMappedEffectImpl<Vector3D, Vector2D>, IRenderEffect<Vector3D, TValueType>
    {
        public Span2DTo3DEffectImpl(RuntimeContent owner, ContentObjectType type, Guid id, object designTimeObjectIdentificator)
            : base(owner, type, id, Span2DTo3DEffect.PropertyNameEffect, designTimeObjectIdentificator)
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
            // The nested effect must accept 2D positions; otherwise this returns null.
            return (PreparedEffect as IRenderEffect<Vector2D, TValueType>)?.Render(time, length, start, count);
        }

        /// <summary>
        /// Drops Z, so fixtures stacked along Z share one 2D position.
        /// </summary>
        protected override Vector2D[] MapPositions(Vector3D[] positions)
        {
            var result = new Vector2D[positions.Length];
            for (int i = 0, numPositions = result.Length; i < numPositions; i++)
                result[i] = new Vector2D(positions[i].X, positions[i].Y);
            return result;
        }

        protected override Vector2D MapSize(Vector3D size)
        {
            return new Vector2D(size.X, size.Y);
        }
    }
}
