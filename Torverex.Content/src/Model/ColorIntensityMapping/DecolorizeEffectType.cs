/*
 * Content object type that describes its own objects as "Decolorized " followed by the short
 * description of the object's effect slot. An object of any other type gets the base description
 * instead.
 */
namespace Torverex.Content.Model.ColorIntensityMapping
{
    internal sealed class DecolorizeEffectType : ContentObjectType
    {
        public DecolorizeEffectType(string name, string identifier, ContentClass contentClass)
            : base(name, identifier, contentClass)
        {
        }

        #region ContentObjectType Members

        public override string DescribeShort(DesignTimeContentObject spec)
        {
            if (spec.Type == this)
            {
                return "Decolorized " + ContentObjectType.DescribeSlotShort(spec.FindPropertyByIdentifier(DecolorizeEffect.PropertyNameEffect));
            }

            return base.DescribeShort(spec);
        }

        #endregion
    }
}
