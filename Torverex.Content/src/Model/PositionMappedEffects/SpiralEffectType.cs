/*
 * Content object type that describes its own objects as "Spiral with Tangential " followed by the
 * short description of the slot with identifier "TangentialEffect". An object of any other type
 * gets the base description instead.
 */
namespace Torverex.Content.Model.PositionMappedEffects
{
    internal sealed class SpiralEffectType : ContentObjectType
    {
        public SpiralEffectType(string name, string identifier, ContentClass contentClass)
            : base(name, identifier, contentClass)
        {
        }

        #region ContentObjectType Members

        public override string DescribeShort(DesignTimeContentObject spec)
        {
            if (spec.Type == this)
            {
                return "Spiral with Tangential " + ContentObjectType.DescribeSlotShort(spec.FindPropertyByIdentifier("TangentialEffect"));
            }

            return base.DescribeShort(spec);
        }

        #endregion
    }
}
