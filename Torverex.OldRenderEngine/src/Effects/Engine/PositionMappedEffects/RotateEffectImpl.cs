/*
 * Rotates the 2D coordinates handed to a nested effect around the point (0.5, 0.5) by an angle
 * property and leaves the size unchanged. Rendering is delegated to the nested prepared effect.
 * The angle is read once at construction and refreshed whenever its property changes, which also
 * invalidates the mapped positions.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.PositionMappedEffects;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;
using log4net;

namespace Torverex.OldRenderEngine.Effects.Engine.PositionMappedEffects
{
    /// <summary>
    /// Implements a render effect that rotates the effect coordinates around the center.
    /// </summary>
    internal sealed class RotateEffectImpl<TValueType> : NestedPositionMappedEffectImpl<Vector2D, Vector2D>, IRenderEffect<Vector2D, TValueType>
    {
        /// <summary>
        /// The rotation angle is passed to Math.Cos and Math.Sin, so it is in radians.
        /// </summary>
        private double _angle;

        public RotateEffectImpl(RuntimeContent owner, ContentObjectType type, Guid id, object designTimeObjectIdentificator)
            : base(owner, type, id, RotateEffect.PropertyNameEffect, designTimeObjectIdentificator)
        {
            _angle = GetPropertyValue<double, double>(RotateEffect.PropertyAngle);
        }

        ContentObjectType IEffect.Type
        {
            get { return base.Type; }
        }

        public IValueBuffer<TValueType> Render(long time, long length, int start, int count)
        {
            // Returns null when no nested effect is prepared or when that effect doesn't render
            // Vector2D positions to TValueType.
            return (PreparedEffect as IRenderEffect<Vector2D, TValueType>)?.Render(time, length, start, count);
        }

        protected override void OnHandlePropertyChanged(RuntimeProperty property)
        {
            base.OnHandlePropertyChanged(property);
            if (ReferenceEquals(property.Description, RotateEffect.PropertyAngle))
            {
                _angle = ((RuntimeProperty<double>)property).Value;
                // Invalidating after the angle is stored means any re-mapping uses the new value.
                InvalidatePositions();
            }
        }

        protected override Vector2D[] MapPositions(Vector2D[] positions)
        {
            /* v' = v - c
             * v'' = [v'x * cos(a) - v'y * sin(a), v'x * sin(a) + v'y * cos(a)]
             * v''' = v'' + c
             */
            var cos = Math.Cos(_angle);
            var sin = Math.Sin(_angle);
            var result = new Vector2D[positions.Length];
            // Example: an angle of π/2 maps (1, 0.5) to (0.5, 1), and the centre (0.5, 0.5) always
            // maps to itself.
            for (int i = 0, numPositions = result.Length; i < numPositions; i++)
                result[i] = new Vector2D((positions[i].X - 0.5) * cos - (positions[i].Y - 0.5) * sin + 0.5, (positions[i].X - 0.5) * sin + (positions[i].Y - 0.5) * cos + 0.5);
            return result;
        }

        protected override Vector2D MapSize(Vector2D size)
        {
            return size;
        }
    }
}
