namespace Torverex.Content.Model.PositionMappedEffects;

/// <summary>
/// Content object type for a flip effect.
/// </summary>
internal sealed class FlipEffectType : ContentObjectType
{
	/// <summary>
	/// Initializes a new instance of the <see cref="FlipEffectType"/> class.
	/// </summary>
	/// <param name="name">See <see cref="ContentObjectType.Name"/>.</param>
	/// <param name="identifier">See <see cref="ContentObjectType.Identifier"/>.</param>
	/// <param name="contentClass">See <see cref="ContentObjectType.Class"/>.</param>
	public FlipEffectType(
		string name,
		string identifier,
		ContentClass contentClass)
		: base(name, identifier, contentClass)
	{
	}

	/// <summary>
	/// Describes a design time content object short.
	/// </summary>
	/// <param name="spec">The design time content object.</param>
	/// <returns>A short description of the design time content object.</returns>
	public override string DescribeShort(DesignTimeContentObject spec)
	{
		// Custom text applies only when the object's type is this exact instance.
		if (spec.Type == this)
		{
			// Prefixes the nested effect's short description with "Flipped".
			return "Flipped " + DescribeSlotShort(spec.FindPropertyByIdentifier(FlipEffect.PropertyNameEffect));
		}

		return base.DescribeShort(spec);
	}
}
