/*
 * Feeds a wrapped effect a clipped and zoomed view of 2D positions. Each incoming position is
 * divided by the size factors and then shifted back by the offsets, while the reported size is
 * multiplied by the same factors. The four values are read in the constructor and refreshed on
 * property changes. Each change invalidates the prepared effect so the next preparation applies
 * it.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.PositionMappedEffects;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Effects.Engine;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.PositionMappedEffects
{
	sealed class ClippingEffect<TValueType> : MappedEffect<Vector2D, Vector2D>, IRenderEffect<Vector2D, TValueType>
	{
		public ClippingEffect(RuntimeContent owner, ContentObjectType type, Guid id, object identificator)
			: base(owner, type, id, ClippingEffect.PropertyNameEffect, identificator)
		{
			_offsetX = GetPropertyValue(ClippingEffect.PropertyOffsetX);
			_offsetY = GetPropertyValue(ClippingEffect.PropertyOffsetY);

			_sizeX = GetPropertyValue(ClippingEffect.PropertySizeX);
			_sizeY = GetPropertyValue(ClippingEffect.PropertySizeY);

			// A size of zero would make PreparePositions divide by zero, so it falls back to 1.
			// Double.Epsilon is the smallest positive double, so only an exact zero is replaced
			// and negative sizes pass through.
			if (Math.Abs(_sizeX) < Double.Epsilon)
			{
				_sizeX = 1;
			}
			if (Math.Abs(_sizeY) < Double.Epsilon)
			{
				_sizeY = 1;
			}
		}

		/// <summary>
		/// Forwards to the prepared effect only when it renders 2D positions to TValueType;
		/// otherwise returns null.
		/// </summary>
		public IValueBuffer<TValueType> Render(long time, long length, int start, int count)
		{
			var renderEffect = PreparedEffect as IRenderEffect<Vector2D, TValueType>;

			return renderEffect == null ? null : renderEffect.Render(time, length, start, count);
		}

		protected override void OnPropertyChanged(RuntimeProperty property)
		{
			base.OnPropertyChanged(property);

			if (property.Description == ClippingEffect.PropertyOffsetX)
			{
				_offsetX = ((RuntimeProperty<double>)property).Value;
				InvalidatePreparedEffect();
			}
			else if (property.Description == ClippingEffect.PropertyOffsetY)
			{
				_offsetY = ((RuntimeProperty<double>)property).Value;
				InvalidatePreparedEffect();
			}
			else if (property.Description == ClippingEffect.PropertySizeX)
			{
				// Only size changes call OnRatioChanged; offsets leave the result of PrepareSize
				// unchanged.
				_sizeX = ((RuntimeProperty<double>)property).Value;
				if (Math.Abs(_sizeX) < Double.Epsilon)
				{
					_sizeX = 1;
				}
				OnRatioChanged();
				InvalidatePreparedEffect();
			}
			else if (property.Description == ClippingEffect.PropertySizeY)
			{
				_sizeY = ((RuntimeProperty<double>)property).Value;
				if (Math.Abs(_sizeY) < Double.Epsilon)
				{
					_sizeY = 1;
				}
				OnRatioChanged();
				InvalidatePreparedEffect();
			}
		}

		protected override Vector2D[] PreparePositions(Vector2D[] positions)
		{
			var newPositions = new Vector2D[positions.Length];
			for (int i = 0, count = newPositions.Length; i < count; i++)
			{
				// Example: X 0.4 with size 0.5 and offset 0.25 becomes 0.4 / 0.5 - 0.25 = 0.55.
				newPositions[i] = new Vector2D(positions[i].X / _sizeX - _offsetX, positions[i].Y / _sizeY - _offsetY);
			}
			return newPositions;
		}

		protected override Vector2D PrepareSize(Vector2D size)
		{
			return new Vector2D(size.X * _sizeX, size.Y * _sizeY);
		}

		ContentObjectType IEffect.Type => Type;

		#region Fields

		double _offsetY;

		double _offsetX;

		double _sizeY;

		double _sizeX;

		#endregion
	}
}
