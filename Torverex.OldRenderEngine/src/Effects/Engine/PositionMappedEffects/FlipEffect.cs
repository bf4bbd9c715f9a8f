/*
 * Mirrors 2D positions before a wrapped effect renders them, flipping X, Y or both according to
 * two boolean properties. The flags are read at construction and refreshed on change, each change
 * invalidating the prepared effect, while the size passes through untouched.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.PositionMappedEffects;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Effects.Engine;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.PositionMappedEffects
{
	sealed class FlipEffect<TValueType> : MappedEffect<Vector2D, Vector2D>, IRenderEffect<Vector2D, TValueType>
	{
		public FlipEffect(RuntimeContent owner, ContentObjectType type, Guid id, object identificator)
			: base(owner, type, id, FlipEffect.PropertyNameEffect, identificator)
		{
			_horizontally = GetPropertyValue(FlipEffect.PropertyFlipHorizontally);
			_vertically = GetPropertyValue(FlipEffect.PropertyFlipVertically);
		}

		/// <summary>
		/// Returns null when the prepared effect is missing or does not render 2D positions to
		/// TValueType.
		/// </summary>
		public IValueBuffer<TValueType> Render(long time, long length, int start, int count)
		{
			var renderEffect = PreparedEffect as IRenderEffect<Vector2D, TValueType>;

			return renderEffect == null ? null : renderEffect.Render(time, length, start, count);
		}

		protected override void OnPropertyChanged(RuntimeProperty property)
		{
			base.OnPropertyChanged(property);

			if (property.Description == FlipEffect.PropertyFlipHorizontally)
			{
				_horizontally = ((RuntimeProperty<bool>)property).Value;
				InvalidatePreparedEffect();
			}
			else if (property.Description == FlipEffect.PropertyFlipVertically)
			{
				_vertically = ((RuntimeProperty<bool>)property).Value;
				InvalidatePreparedEffect();
			}
		}

		protected override Vector2D[] PreparePositions(Vector2D[] positions)
		{
			var newPositions = new Vector2D[positions.Length];
			for (int i = 0, count = newPositions.Length; i < count; i++)
			{
				// Mirroring uses 1 - v, which reflects about 0.5: X 0.2 becomes 0.8 and the ends 0
				// and 1 swap.
				newPositions[i] = new Vector2D(_horizontally ? 1 - positions[i].X : positions[i].X, _vertically ? 1 - positions[i].Y : positions[i].Y);
			}
			return newPositions;
		}

		/// <summary>
		/// Flipping leaves the extent unchanged, so the size is returned as is.
		/// </summary>
		protected override Vector2D PrepareSize(Vector2D size)
		{
			return size;
		}

		ContentObjectType IEffect.Type => Type;

		#region Fields

		bool _horizontally;

		bool _vertically;

		#endregion
	}
}
