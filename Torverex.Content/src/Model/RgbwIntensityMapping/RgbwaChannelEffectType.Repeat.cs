namespace Torverex.Content.Model.RgbwIntensityMapping;

/// <summary>
/// Content object type for converting RGBW to intensity.
/// </summary>
internal class RgbwaChannelEffectType : ContentObjectType
{
	/// <summary>
	/// Initializes a new instance of the <see cref="RgbwaChannelEffectType"/> class.
	/// </summary>
	/// <param name="name">See <see cref="ContentObjectType.Name"/>.</param>
	/// <param name="identifier">See <see cref="ContentObjectType.Identifier"/>.</param>
	/// <param name="contentClass">See <see cref="ContentObjectType.Class"/>.</param>
	public RgbwaChannelEffectType(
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
		// Reference check against this instance; any other type falls back to the base
		// description.
		if (spec.Type == this)
		{
			// The channel enum's ToString leads the text, so renaming enum members changes this
			// output, for example "Red Channel ...".
			return string.Format("{0} Channel {1}", spec.GetPropertyValue<RgbwaChannel, RgbwaChannel>(RgbwaChannelEffect.PropertyChannel), DescribeSlotShort(spec.FindPropertyByIdentifier(RgbwaChannelEffect.PropertyNameEffect)));
		}

		return base.DescribeShort(spec);
	}
}
