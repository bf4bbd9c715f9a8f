namespace Torverex.OldRenderEngine.Effects.Engine.RgbwColorMapping
{
	using System;
	using Torverex.Content.Model;

	/// <summary>
	/// Base of the mapping effects that filter the values of one nested effect of the same
	/// position type (the nested effect property is named by the caller).
	/// </summary>
	/// <typeparam name="TPositiontype">The effect position depended type.</typeparam>
	internal abstract class FilterEffect<TPositiontype> : NestedPositionDependentEffectImpl<TPositiontype>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FilterEffect&lt;TPositiontype&gt;"/> class.
		/// </summary>
		/// <param name="owner">The owner.</param>
		/// <param name="type">The type.</param>
		/// <param name="id">The id.</param>
		/// <param name="effectPropertyName">The name of the nested effect property.</param>
		/// <param name="designTimeObjectIdentificator">The design time object identificator.</param>
		protected FilterEffect(RuntimeContent owner, ContentObjectType type, Guid id, string effectPropertyName, object designTimeObjectIdentificator)
			: base(owner, type, id, effectPropertyName, designTimeObjectIdentificator)
		{
		}
	}
}
