/*
 * Supplies the short description for Decolorize RGBW effect objects, built from a fixed prefix and
 * the short text of the object's Effect slot.
 */
using Torverex.Content.Model.Attributes;


namespace Torverex.Content.Model.RgbwIntensityMapping
{
    internal sealed class DecolorizeEffectType : ContentObjectType
    {
        public DecolorizeEffectType(string name, string identifier, ContentClass contentClass)
            : base(name, identifier, contentClass)
        {
        }

        public override string DescribeShort(DesignTimeContentObject spec)
        {
            // This is a reference comparison, so only objects of exactly this type get the custom
            // text; all others use the base description.
            if (spec.Type == this)
            {
                return "A:Decolorize " + DescribeSlotShort(spec.FindPropertyByIdentifier(DecolorizeRgbwEffect.PropertyNameEffect));
            }
            return base.DescribeShort(spec);
        }
    }
}
