/*
 * Rotates 2D positions about the point (0.5, 0.5) before a wrapped effect renders them, and
 * provides a factory that builds the effect for its manufactured type. The angle is read at
 * construction and refreshed on change, each change invalidating the prepared effect. The size
 * passes through unchanged.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.PositionMappedEffects;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Effects.Engine;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.PositionMappedEffects
{
// ReSharper disable UnusedMember.Global
	public sealed class RotateEffectFactory<TValueType> : EffectFactory<TValueType>
	{
		public RotateEffectFactory(ContentObjectType type, IValueBufferManager<TValueType> bufferManager)
			: base(type, bufferManager)
		{
		}

		public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
		{
			return new RotateEffect<TValueType>(owner, ManufacturedType, id, designTimeObjectIdentificator);
		}
	}
// ReSharper restore UnusedMember.Global

	sealed class RotateEffect<TValueType> : MappedEffect<Vector2D, Vector2D>, IRenderEffect<Vector2D, TValueType>
	{
		public RotateEffect(RuntimeContent owner, ContentObjectType type, Guid id, object identificator)
			: base(owner, type, id, RotateEffect.PropertyNameEffect, identificator)
		{
			_angle = GetPropertyValue(RotateEffect.PropertyAngle);

		}

		/// <summary>
		/// Returns null when the prepared effect does not render 2D positions to TValueType.
		/// </summary>
		public IValueBuffer<TValueType> Render(long time, long length, int start, int count)
		{
			var renderEffect = PreparedEffect as IRenderEffect<Vector2D, TValueType>;

			return renderEffect == null ? null : renderEffect.Render(time, length, start, count);
		}

		protected override void OnPropertyChanged(RuntimeProperty property)
		{
			base.OnPropertyChanged(property);

			if (property.Description == RotateEffect.PropertyAngle)
			{
				_angle = ((RuntimeProperty<double>)property).Value;
				InvalidatePreparedEffect();
			}
		}

		protected override Vector2D[] PreparePositions(Vector2D[] positions)
		{
			// Cosine and sine are computed once per call and shared by every position.
			var cosAngle = Math.Cos(_angle);
			var sinAngle = Math.Sin(_angle);

			var posArray = new Vector2D[positions.Length];
			for (int i = 0, count = posArray.Length; i < count; i++)
			{
				// Rotation about the centre with the angle in radians. With angle pi/2, (1, 0.5)
				// shifts to (0.5, 0), turns to (0, 0.5) and shifts back to (0.5, 1).
				posArray[i] = new Vector2D((positions[i].X - 0.5) * cosAngle - (positions[i].Y - 0.5) * sinAngle + 0.5, (positions[i].X - 0.5) * sinAngle + (positions[i].Y - 0.5) * cosAngle + 0.5);
			}

			return posArray;
		}

		protected override Vector2D PrepareSize(Vector2D size)
		{
			return size;
		}

		ContentObjectType IEffect.Type => Type;

		#region Fields

		double _angle;

		#endregion
	}
}
