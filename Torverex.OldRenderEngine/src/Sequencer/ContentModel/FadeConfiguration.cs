using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.OldRenderEngine.Sequencer.ContentModel
{
    /// <summary>
    /// Defines the content model for a single fade item within a sequence.
    /// </summary>
    public static class FadeConfiguration
    {
        /// <summary>
        /// Duration of the fade in microseconds.
        /// </summary>
        public static readonly TimePropertyDescriptor PropertyLength =
            new TimePropertyDescriptor("Length", "Length", ContentObjectPropertyAccess.Public | ContentObjectPropertyAccess.Readonly, 2000000L, Methods.SequenceProperties.GetFadeLength);
        /// <summary>
        /// Defines the interpolation algorithm.
        /// </summary>
        public static readonly EnumPropertyType<InterpolationType> InterpolationType = new EnumPropertyType<InterpolationType>("Interpolation");
        /// <summary>
        /// Defines the interpolation algorithm.
        /// </summary>
        public static readonly EnumPropertyDescriptor<InterpolationType> PropertyInterpolation =
            new EnumPropertyDescriptor<InterpolationType>(
                    "Interpolation", "Interpolation",
                    ContentObjectPropertyAccess.Public,
                    InterpolationType, ContentModel.InterpolationType.Linear, Methods.SequenceProperties.GetFadeInterpolation);
        /// <summary>
        /// Enables this item (will be ignored if false).
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyIsEnabled = new BoolPropertyDescriptor(nameof(RuntimeFadeConfiguration.IsEnabled), "Enable", ContentObjectPropertyAccess.Public | ContentObjectPropertyAccess.Readonly, true, Methods.SequenceProperties.GetFadeIsEnabled);

        /// <summary>
        /// Class of the fade configuration.
        /// </summary>
        public static readonly ContentClass Class = new ContentClass(
            nameof(RuntimeFadeConfiguration), nameof(RuntimeFadeConfiguration),
            RuntimeClassSource.Get<RuntimeFadeConfiguration>(),
            BaseContentClass.Instance,
            new ContentObjectPropertyDescriptor[]
            {
                PropertyLength.AddAttributes(
                    new ContentObjectPropertyInspectableAttribute(),
                    new ContentObjectPropertyTimelineRepresentedAttribute(),
                    new ContentObjectPropertyValueRangeAttribute(0L, long.MaxValue)),
                PropertyInterpolation.AddAttributes(
                    new ContentObjectPropertyInspectableAttribute()),
                PropertyIsEnabled.AddAttributes(
                    new ContentObjectPropertyInspectableAttribute(),
                    new ContentObjectPropertyTimelineRepresentedAttribute()),
            });
        /// <summary>
        /// Type of the fade configuration.
        /// </summary>
        public static readonly ContentObjectType Type = new ContentObjectType(nameof(RuntimeFadeConfiguration), nameof(RuntimeFadeConfiguration), Class);
    }
}
