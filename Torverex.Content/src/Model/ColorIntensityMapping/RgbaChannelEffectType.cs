/*
 * Content object type that describes its own objects by their RGBA channel and effect slot. An
 * object of any other type gets the base description instead.
 */
namespace Torverex.Content.Model.ColorIntensityMapping
{
    internal sealed class RgbaChannelEffectType : ContentObjectType
    {
        public RgbaChannelEffectType(string name, string identifier, ContentClass contentClass)
            : base(name, identifier, contentClass)
        {
        }

        #region ContentObjectType Members

        public override string DescribeShort(DesignTimeContentObject spec)
        {
            if (spec.Type == this)
            {
                // Formatting the channel enum gives its member name. That name is followed by "
                // Channel " and the effect slot's short description.
                return string.Format("{0} Channel {1}",
                                     spec.GetPropertyValue<RgbaChannel, RgbaChannel>(RgbaChannelEffect.PropertyChannel),
                                     ContentObjectType.DescribeSlotShort(spec.FindPropertyByIdentifier(
                                                                             RgbaChannelEffect.
                                                                                 PropertyNameEffect)));
            }

            return base.DescribeShort(spec);
        }

        #endregion
    }
}
