namespace Torverex.Content.Model.RgbwIntensityMapping;

/// <summary>
/// Content object type for converting RGBW to intensity.
/// </summary>
internal class DecolorizeRgbwEffectType : ContentObjectType
{
	/// <summary>
	/// Initializes a new instance of the <see cref="DecolorizeRgbwEffectType"/> class.
	/// </summary>
	/// <param name="name">See <see cref="ContentObjectType.Name"/>.</param>
	/// <param name="identifier">See <see cref="ContentObjectType.Identifier"/>.</param>
	/// <param name="contentClass">See <see cref="ContentObjectType.Class"/>.</param>
	public DecolorizeRgbwEffectType(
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
		// Only objects of exactly this type get the custom text; objects of any other type,
		// including other instances, fall back to the base description.
		if (spec.Type == this)
		{
			// Describes the wrapped effect slot; a rename of PropertyNameEffect changes what is
			// looked up here.
			return "Decolorized " + DescribeSlotShort(spec.FindPropertyByIdentifier(DecolorizeRgbwEffect.PropertyNameEffect));
		}

		return base.DescribeShort(spec);
	}
}
