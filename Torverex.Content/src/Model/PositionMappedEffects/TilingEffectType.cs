/*
 * Content object type that describes its own objects as "Tiled " followed by the short description
 * of the object's effect slot. An object of any other type gets the base description instead.
 */
namespace Torverex.Content.Model.PositionMappedEffects
{
    internal sealed class TilingEffectType : ContentObjectType
    {
        public TilingEffectType(string name, string identifier, ContentClass contentClass)
            : base(name, identifier, contentClass)
        {
        }

        #region ContentObjectType Members

        public override string DescribeShort(DesignTimeContentObject spec)
        {
            if (spec.Type == this)
            {
                return "Tiled " + ContentObjectType.DescribeSlotShort(spec.FindPropertyByIdentifier(TilingEffect.PropertyNameEffect));
            }

            return base.DescribeShort(spec);
        }

        #endregion
    }
}
