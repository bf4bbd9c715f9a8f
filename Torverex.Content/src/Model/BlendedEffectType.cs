/*
 * Content object type for blended effects, whose short description joins the blend mode and effect
 * slots.
 */
namespace Torverex.Content.Model
{
    sealed class BlendedEffectType : ContentObjectType
    {
        public BlendedEffectType(string name, string identifier, ContentClass contentClass) : base(name, identifier, contentClass) { }

        public override string DescribeShort(DesignTimeContentObject spec)
        {
            // Only specs of exactly this type get the "<blend mode> Blended <effect>" form; any
            // other spec falls back to the base description.
            if (spec.Type == this)
            {
                return ContentObjectType.DescribeSlotShort(spec.FindPropertyByIdentifier(BlendedEffect.PropertyNameBlendmode))
                    + " Blended " + ContentObjectType.DescribeSlotShort(spec.FindPropertyByIdentifier(BlendedEffect.PropertyNameEffect));
            }
            return base.DescribeShort(spec);
        }
    }
}
