/*
 * Content object type that describes its own objects as "Span ", the effect slot's short
 * description, then " to 3D". An object of any other type gets the base description instead.
 */
namespace Torverex.Content.Model.PositionMappedEffects
{
    internal sealed class Span2DTo3DEffectType : ContentObjectType
    {
        public Span2DTo3DEffectType(string name, string identifier, ContentClass contentClass)
            : base(name, identifier, contentClass)
        {
        }

        #region ContentObjectType Members

        public override string DescribeShort(DesignTimeContentObject spec)
        {
            if (spec.Type == this)
            {
                return "Span " + ContentObjectType.DescribeSlotShort(spec.FindPropertyByIdentifier(Span2DTo3DEffect.PropertyNameEffect)) + " to 3D";
            }

            return base.DescribeShort(spec);
        }

        #endregion
    }
}
