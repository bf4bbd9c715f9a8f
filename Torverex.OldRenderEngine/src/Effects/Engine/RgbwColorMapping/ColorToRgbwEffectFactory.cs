namespace Torverex.OldRenderEngine.Effects.Engine.RgbwColorMapping
{
	using System;
	using Torverex.Content.Model;
	using Torverex.Contracts.Internal.Utils;
	using Torverex.Scripting.Compatibility;

	/// <summary>
	/// Implements the content object factory for effects creating color mapped values.
	/// </summary>
	/// <typeparam name="TPositiontype">The type of Ttargetpositiontype.</typeparam>
	public sealed class ColorToRgbwEffectFactory<TPositiontype> : EffectFactory
	<
		RgbwColor
	>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ColorToRgbwEffectFactory&lt;TPositiontype&gt;"/> class.
		/// </summary>
		/// <param name="type">The type of the effect.</param>
		/// <param name="bufferManager">The buffer manager of the source value type.</param>
		public ColorToRgbwEffectFactory(ContentObjectType type, IValueBufferManager<RgbwColor> bufferManager)
			: base(type, bufferManager)
		{
		}

		#region ContentObjectFactory Members

		/// <summary>
		/// Creates a new  <see cref="RuntimeContentObject"/> instance of a specific type and with a specified ID.
		/// </summary>
		/// <param name="owner">The owner to use for the object.</param>
		/// <param name="id">The design time object ID to use for the new instance.</param>
		/// <param name="designTimeObjectIdentificator">The c# binding specific design time object identification.</param>
		/// <returns>A new <see cref="RuntimeContentObject"/> instance.</returns>
		public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
		{
			// The buffer manager handed to the effect allocates the RGBW output buffers.
			return new ColorToRgbwEffect<TPositiontype>(owner, this.ManufacturedType, id, this.BufferManager, designTimeObjectIdentificator);
		}
		#endregion
	}
}
