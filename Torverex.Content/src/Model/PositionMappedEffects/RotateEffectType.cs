namespace Torverex.Content.Model.PositionMappedEffects;

/// <summary>
/// Content object type for a rotation effect.
/// </summary>
internal sealed class RotateEffectType : ContentObjectType
{
	/// <summary>
	/// Initializes a new instance of the <see cref="RotateEffectType"/> class.
	/// </summary>
	/// <param name="name">See <see cref="ContentObjectType.Name"/>.</param>
	/// <param name="identifier">See <see cref="ContentObjectType.Identifier"/>.</param>
	/// <param name="contentClass">See <see cref="ContentObjectType.Class"/>.</param>
	public RotateEffectType(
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
			// Prefixes the nested effect's short description with "Rotated".
			return "Rotated " + DescribeSlotShort(spec.FindPropertyByIdentifier(RotateEffect.PropertyNameEffect));
		}

		return base.DescribeShort(spec);
	}
}
