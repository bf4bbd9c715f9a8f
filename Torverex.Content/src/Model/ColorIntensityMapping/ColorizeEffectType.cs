/*
 * Content object type that describes its own objects as "Colorized " followed by the short
 * description of the object's effect slot. An object of any other type gets the base description
 * instead.
 */
namespace Torverex.Content.Model.ColorIntensityMapping
{
    internal sealed class ColorizeEffectType : ContentObjectType
    {
        public ColorizeEffectType(string name, string identifier, ContentClass contentClass)
            : base(name, identifier, contentClass)
        {
        }

        #region ContentObjectType Members

        public override string DescribeShort(DesignTimeContentObject spec)
        {
            if (spec.Type == this)
            {
                return "Colorized " + ContentObjectType.DescribeSlotShort(spec.FindPropertyByIdentifier(ColorizeEffect.PropertyNameEffect));
            }

            return base.DescribeShort(spec);
        }

        #endregion
    }
}
