using System;
using Torverex.Content.Model;
using Torverex.Content.Model.PositionMappedEffects;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;
using log4net;

namespace Torverex.OldRenderEngine.Effects.Engine.PositionMappedEffects
{
    /// <summary>
    /// Implements a render effect that maps the effect coordinates into a tiled grid of cells.
    /// </summary>
    internal sealed class TilingEffectImpl<TValueType> : NestedPositionMappedEffectImpl<Vector2D, Vector2D>, IRenderEffect<Vector2D, TValueType>
    {
        private int _columns;
        private int _rows;

        public TilingEffectImpl(RuntimeContent owner, ContentObjectType type, Guid id, object designTimeObjectIdentificator)
            : base(owner, type, id, TilingEffect.PropertyNameEffect, designTimeObjectIdentificator)
        {
            _columns = GetPropertyValue<int, int>(TilingEffect.PropertyColumns);
            _rows = GetPropertyValue<int, int>(TilingEffect.PropertyRows);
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
            return (PreparedEffect as IRenderEffect<Vector2D, TValueType>)?.Render(time, length, start, count);
        }

        protected override void OnHandlePropertyChanged(RuntimeProperty property)
        {
            base.OnHandlePropertyChanged(property);

            if (ReferenceEquals(property.Description, TilingEffect.PropertyColumns))
            {
                _columns = ((RuntimeProperty<int>)property).Value;
                InvalidatePositions();
                InvalidateSize();
            }
            else if (ReferenceEquals(property.Description, TilingEffect.PropertyRows))
            {
                _rows = ((RuntimeProperty<int>)property).Value;
                InvalidatePositions();
                InvalidateSize();
            }
        }

        protected override Vector2D[] MapPositions(Vector2D[] positions)
        {
            var result = new Vector2D[positions.Length];
            for (var i = 0; i < positions.Length; i++)
            {
                // The 0.9999 factor stops X == 1 from starting a new cell, so the edge stays in
                // the last cell. For example, with 4 columns, X = 0.6 falls in cell 2 and maps to
                // 0.4.
                var floatX = (int)(positions[i].X * _columns * 0.9999);
                var floatY = (int)(positions[i].Y * _rows * 0.9999);
                // Each position is rescaled to a 0..1 coordinate inside its own cell. Zero columns
                // or rows yields NaN.
                result[i] = new Vector2D((positions[i].X - floatX / (double)_columns) * _columns, (positions[i].Y - floatY / (double)_rows) * _rows);
            }
            return result;
        }

        protected override Vector2D MapSize(Vector2D size)
        {
            // The nested effect sees the size of one cell.
            return new Vector2D(size.X / _columns, size.Y / _rows);
        }
    }
}
