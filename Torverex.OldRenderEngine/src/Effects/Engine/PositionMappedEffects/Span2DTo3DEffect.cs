/*
 * Turns 3D positions into 2D ones for a wrapped effect by dropping Z, and the size likewise loses
 * its depth. A factory builds the effect for its manufactured type, and the class adds no property
 * handling of its own.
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
	public sealed class Span2DTo3DEffectFactory<TValueType> : EffectFactory<TValueType>
	{
		public Span2DTo3DEffectFactory(ContentObjectType type, IValueBufferManager<TValueType> bufferManager)
			: base(type, bufferManager)
		{
		}

		public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
		{
			return new Span2DTo3DEffect<TValueType>(owner, ManufacturedType, id, designTimeObjectIdentificator);
		}
	}
// ReSharper restore UnusedMember.Global

	sealed class Span2DTo3DEffect<TValueType> : MappedEffect<Vector3D, Vector2D>, IRenderEffect<Vector3D, TValueType>
	{
		public Span2DTo3DEffect(RuntimeContent owner, ContentObjectType type, Guid id, object identificator)
			: base(owner, type, id, Span2DTo3DEffect.PropertyNameEffect, identificator)
		{
		}

		/// <summary>
		/// The wrapped effect is looked up as a 2D renderer while this class exposes a 3D one; a
		/// mismatch yields null.
		/// </summary>
		public IValueBuffer<TValueType> Render(long time, long length, int start, int count)
		{
			var renderEffect = PreparedEffect as IRenderEffect<Vector2D, TValueType>;

			return renderEffect == null ? null : renderEffect.Render(time, length, start, count);
		}

		protected override Vector2D[] PreparePositions(Vector3D[] positions)
		{
			var posArray = new Vector2D[positions.Length];
			for (int i = 0, count = posArray.Length; i < count; i++)
			{
				// Example: (0.2, 0.4, 0.9) becomes (0.2, 0.4).
				posArray[i] = new Vector2D(positions[i].X, positions[i].Y);
			}

			return posArray;
		}

		protected override Vector2D PrepareSize(Vector3D size)
		{
			// Depth is dropped from the size the same way.
			return new Vector2D(size.X, size.Y);
		}

		ContentObjectType IEffect.Type => Type;
	}
}
