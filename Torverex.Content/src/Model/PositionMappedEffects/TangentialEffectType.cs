/*
 * Content object type that describes its own objects as "Circle with mapped " followed by the
 * short description of the object's effect slot. An object of any other type gets the base
 * description instead.
 */
namespace Torverex.Content.Model.PositionMappedEffects
{
    internal sealed class TangentialEffectType : ContentObjectType
    {
        public TangentialEffectType(string name, string identifier, ContentClass contentClass)
            : base(name, identifier, contentClass)
        {
        }

        #region ContentObjectType Members

        public override string DescribeShort(DesignTimeContentObject spec)
        {
            if (spec.Type == this)
            {
                return "Circle with mapped " + ContentObjectType.DescribeSlotShort(spec.FindPropertyByIdentifier(TangentialEffect.PropertyNameEffect));
            }

            return base.DescribeShort(spec);
        }

        #endregion
    }
}
