using System;
using Torverex.Content.Model.Attributes;

namespace Torverex.Content.Model.PositionMappedEffects
{
    /// <summary>
    /// A base class for all <see cref="PositionMappedEffect"/>s that can be adapted to different render resolution ratios.
    /// </summary>
    public static class RatioAdaptable
    {
        /// <summary>
        /// Defines the <see cref="ContentPropertyDescriptor"/> of the <see cref="RatioUsagesType"/> property that determines
        /// what render resolution ratio is used.
        /// </summary>
        public static readonly EnumPropertyDescriptor<RatioUsages> PropertyRatio = new EnumPropertyDescriptor<RatioUsages>(
                "Ratio", ContentObjectPropertyAccess.FullAccess, RatioUsagesType.Type, RatioUsages.None, PropertyDescriptions.RatioAdaptable_Ratio, null);

        /// <summary>
        /// The <see cref="ContentClass"/> for <see cref="RatioAdaptable"/>.
        /// </summary>
        public static readonly ContentClass Class;

        /// <summary>
        /// PropertyRatio is a field initializer, so it is already set when this static constructor
        /// runs and the descriptor array can use it.
        /// </summary>
        static RatioAdaptable()
        {
            // The only shared property is Ratio, which defaults to RatioUsages.None and is shown
            // in the editor.
            var properties = new ContentObjectPropertyDescriptor[]
            {
                #region PropertyRatio

                PropertyRatio.AddAttributes(new ContentObjectPropertyInspectableAttribute()), // We want to be able to show/edit this property in the UI
                #endregion
            };

            // This class has its own name and identifier and derives from PositionMappedEffect.
            Class = new ContentClass("RatioAdaptable", "TORVEREX.RatioAdaptable", "Base class for all PositionMappedEffects that can adapt to render resolution ratios.", PositionMappedEffect.Class, properties);
        }
    }

    /// <summary>
    /// Contains the <see cref="ContentPropertyType"/> that describes the <see cref="RatioUsages"/> type.
    /// </summary>
    public static class RatioUsagesType
    {
        /// <summary>
        /// The <see cref="EnumPropertyType"/> description of the <see cref="RatioUsages"/> type.
        /// </summary>
        public static readonly EnumPropertyType<RatioUsages> Type = new EnumPropertyType<RatioUsages>("RatioUsagesType");
    }
}
