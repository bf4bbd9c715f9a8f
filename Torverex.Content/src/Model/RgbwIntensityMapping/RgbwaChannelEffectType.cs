/*
 * Builds the short description of RGBW channel effect objects from the chosen channel and the
 * short text of their Effect slot. Objects of any other type get the base description instead.
 */
using Torverex.Content.Model.Attributes;

using System;


namespace Torverex.Content.Model.RgbwIntensityMapping
{
    internal sealed class RgbwaChannelEffectType : ContentObjectType
    {
        public RgbwaChannelEffectType(string name, string identifier, ContentClass contentClass)
            : base(name, identifier, contentClass)
        {
        }

        public override string DescribeShort(DesignTimeContentObject spec)
        {
            if (spec.Type == this)
            {
                // Placeholder {0} receives the channel value and {1} the slot's short text. For
                // example, if the channel formats as its enum name, White with slot text S gives
                // "_White:White S".
                return String.Format("_{0}:White {1}",
                    spec.GetPropertyValue(RgbwaChannelEffect.PropertyChannel),
                    DescribeSlotShort(spec.FindPropertyByIdentifier(RgbwaChannelEffect.PropertyNameEffect)));
            }
            return base.DescribeShort(spec);
        }
    }
}
