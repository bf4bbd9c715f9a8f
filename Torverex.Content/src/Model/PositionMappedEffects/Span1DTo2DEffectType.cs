using Torverex.Scripting;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model.PositionMappedEffects;

/// <summary>
/// Content object type for an effect that spans a 1D effect over a 2D space.
/// </summary>
internal sealed class Span1DTo2DEffectType : ContentObjectType
{
	/// <summary>
	/// Initializes a new instance of the <see cref="Span1DTo2DEffectType"/> class.
	/// </summary>
	/// <param name="name">See <see cref="ContentObjectType.Name"/>.</param>
	/// <param name="identifier">See <see cref="ContentObjectType.Identifier"/>.</param>
	/// <param name="contentClass">See <see cref="ContentObjectType.Class"/>.</param>
	public Span1DTo2DEffectType(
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
			// The nested slot description sits between "Span" and "to 2D", giving "Span <effect>
			// to 2D".
			return "Span " + DescribeSlotShort(spec.FindPropertyByIdentifier(Span1DTo2DEffect.PropertyNameEffect)) + " to 2D";
		}

		return base.DescribeShort(spec);
	}
}
