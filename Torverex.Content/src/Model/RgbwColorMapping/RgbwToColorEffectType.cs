namespace Torverex.Content.Model.RgbwColorMapping;

/// <summary>
/// Content object type for converting RGBW to color.
/// </summary>
internal sealed class RgbwToColorEffectType : ContentObjectType
{
	/// <summary>
	/// Initializes a new instance of the <see cref="RgbwToColorEffectType"/> class.
	/// </summary>
	/// <param name="name">See <see cref="ContentObjectType.Name"/>.</param>
	/// <param name="identifier">See <see cref="ContentObjectType.Identifier"/>.</param>
	/// <param name="contentClass">See <see cref="ContentObjectType.Class"/>.</param>
	public RgbwToColorEffectType(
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
			// The prefix reads "To RGB" and is followed by the nested slot's short description.
			return "To RGB " + DescribeSlotShort(spec.FindPropertyByIdentifier(RgbwToColorEffect.PropertyNameEffect));
		}

		return base.DescribeShort(spec);
	}
}
