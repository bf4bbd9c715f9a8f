/*
 * Object type for the decolorize classes whose short description is built from the effect stored
 * in the decolorize effect slot.
 */
using static Torverex.Content.Resources;

namespace Torverex.Content.Model.ColorIntensityMapping
{
	internal sealed class DecolorizeEffectContentObjectType : ContentObjectType
	{
		public DecolorizeEffectContentObjectType(string identifier, string name, ContentClass type)
			: base(identifier, name, type)
		{
		}

		public override string DescribeShort(DesignTimeContentObject spec)
		{
			// Applies only when the object's type is this exact instance; any other type falls
			// back to the base text.
			if (spec.Type == this)
			{
				return StringTable.Get(44387) + ContentObjectType.DescribeSlotShort(spec.FindPropertyByIdentifier(ColorIntensityMapping.DecolorizeEffect.PropertyNameEffect));
			}
			return base.DescribeShort(spec);
		}
	}
}
