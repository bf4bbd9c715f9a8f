namespace Torverex.OldRenderEngine.Effects.Engine.PositionMappedEffects
{
	using System;
	using Torverex.Content.Model;
	using Torverex.Contracts.Internal.Utils;
	using Torverex.Scripting.Compatibility;

	/// <summary>
	/// Base of the 2D position mapped effects whose mapping adapts to the ratio of the effect
	/// rectangle (<see cref="Torverex.Content.Model.PositionMappedEffects.RatioAdaptable"/>).
	/// </summary>
	/// <typeparam name="TValueType">The type of the value.</typeparam>
	internal abstract class PositionMappedEffect2DRatioAdaptable<TValueType> : RenderEffectImpl<Vector2D, TValueType>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PositionMappedEffect2DRatioAdaptable&lt;TValueType&gt;"/> class.
		/// </summary>
		/// <param name="owner">The owner.</param>
		/// <param name="type">The type.</param>
		/// <param name="id">The id.</param>
		/// <param name="bufferManager">The buffer manager.</param>
		/// <param name="designTimeObjectIdentificator">The design time object identificator.</param>
		protected PositionMappedEffect2DRatioAdaptable(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<TValueType> bufferManager, object designTimeObjectIdentificator)
			: base(owner, type, id, bufferManager, designTimeObjectIdentificator)
		{
		}

		/// <summary>
		/// Will get called upon an update of the target position values.
		/// </summary>
		/// <param name="positions">The new position values, normalized from 0.0 to 1.0 for x and y axes.</param>
		protected new abstract void UpdateTargetPositions(Vector2D[] positions);

		/// <summary>
		/// Will get called upon an update of the effect's board size.
		/// </summary>
		/// <param name="size">The new effect size, normalized but persisting the ratio.</param>
		protected new abstract void UpdateSize(Vector2D size);

		/// <summary>
		/// Renders the values for on specific position.
		/// </summary>
		/// <param name="positionTime">The position time.</param>
		/// <param name="length">The length.</param>
		/// <param name="startChannel">The start LED.</param>
		/// <param name="buffer">The buffer where the values should be written into.</param>
		/// <returns>Whether a rendering into the buffer was succesful.</returns>
		protected abstract bool RenderInternal(long positionTime, long length, int startChannel, IValueBuffer<TValueType> buffer);

		/// <inheritdoc />
		protected override void DoUpdateTargetPositions(Vector2D[] positions)
		{
			UpdateTargetPositions(positions);
		}

		/// <inheritdoc />
		protected override void DoUpdateSize(Vector2D size)
		{
			UpdateSize(size);
		}

		/// <inheritdoc />
		protected override bool DoRender(long position, long length, int startChannel, IValueBuffer<TValueType> values)
		{
			return RenderInternal(position, length, startChannel, values);
		}
	}
}
