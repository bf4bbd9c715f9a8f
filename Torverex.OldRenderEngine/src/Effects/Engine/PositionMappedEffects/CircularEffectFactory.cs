namespace Torverex.OldRenderEngine.Effects.Engine.PositionMappedEffects
{
	using System;
	using Torverex.Content.Model;
	using Torverex.Content.Model.PositionMappedEffects;
	using Torverex.Contracts.Internal.Utils;
	using Torverex.Scripting.Compatibility;

	/// <summary>
	/// Implements the content object factory for position map effect.
	/// </summary>
	/// <typeparam name="TValueType">The type of the value.</typeparam>
	public sealed class CircularEffectFactory<TValueType> : EffectFactory<TValueType>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CircularEffectFactory&lt;TValueType&gt;"/> class.
		/// </summary>
		/// <param name="type">The content object type to create.</param>
		/// <param name="bufferManager">The buffer manager.</param>
		public CircularEffectFactory(ContentObjectType type, IValueBufferManager<TValueType> bufferManager)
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
			// The buffer manager is passed on to the base class of the circular effect.
			return new CircularEffect<TValueType>(owner, this.ManufacturedType, id, this.BufferManager, designTimeObjectIdentificator);
		}
		#endregion
	}
}
