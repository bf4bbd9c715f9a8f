/*
 * Turns 2D positions into 1D ones for a wrapped effect by keeping only X, and the size likewise
 * becomes its width. A factory builds the effect for its manufactured type, and the class adds no
 * property handling of its own.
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
	public sealed class Span1DTo2DEffectFactory<TValueType> : EffectFactory<TValueType>
	{
		public Span1DTo2DEffectFactory(ContentObjectType type, IValueBufferManager<TValueType> bufferManager)
			: base(type, bufferManager)
		{
		}

		public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
		{
			return new Span1DTo2DEffect<TValueType>(owner, ManufacturedType, id, designTimeObjectIdentificator);
		}
	}
// ReSharper restore UnusedMember.Global

	sealed class Span1DTo2DEffect<TValueType> : MappedEffect<Vector2D, double>, IRenderEffect<Vector2D, TValueType>
	{
		public Span1DTo2DEffect(RuntimeContent owner, ContentObjectType type, Guid id, object identificator)
			: base(owner, type, id, Span1DTo2DEffect.PropertyNameEffect, identificator)
		{
		}

		/// <summary>
		/// The wrapped effect receives 1D positions, so it is looked up as a double-position
		/// renderer even though this class exposes a 2D one. A mismatch yields null.
		/// </summary>
		public IValueBuffer<TValueType> Render(long time, long length, int start, int count)
		{
			var renderEffect = PreparedEffect as IRenderEffect<double, TValueType>;

			return renderEffect == null ? null : renderEffect.Render(time, length, start, count);
		}

		protected override double[] PreparePositions(Vector2D[] positions)
		{
			var posArray = new double[positions.Length];
			for (int i = 0, count = posArray.Length; i < count; i++)
			{
				// Y is dropped: (0.3, 0.9) becomes 0.3.
				posArray[i] = positions[i].X;
			}

			return posArray;
		}

		protected override double PrepareSize(Vector2D size)
		{
			return size.X;
		}

		ContentObjectType IEffect.Type => Type;
	}
}
