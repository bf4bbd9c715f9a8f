namespace Torverex.Content.Model.PositionMappedEffects;

/// <summary>
/// Content object type for a rectangle effect.
/// </summary>
internal sealed class RectangleEffectType : ContentObjectType
{
	/// <summary>
	/// Initializes a new instance of the <see cref="RectangleEffectType"/> class.
	/// </summary>
	/// <param name="name">See <see cref="ContentObjectType.Name"/>.</param>
	/// <param name="identifier">See <see cref="ContentObjectType.Identifier"/>.</param>
	/// <param name="contentClass">See <see cref="ContentObjectType.Class"/>.</param>
	public RectangleEffectType(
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
			// Names the shape first, then the nested effect mapped onto it.
			return "Rectangle with mapped " + DescribeSlotShort(spec.FindPropertyByIdentifier(RectangleEffect.PropertyNameEffect));
		}

		return base.DescribeShort(spec);
	}
}
