/*
 * Defines the sequence item content class, a child of the property animator class, with
 * descriptors for start, length, offset, enabled state, and the fade in and fade out
 * configurations. The static constructor creates the descriptors first, then the class that lists
 * them. Unlike the cue, it defines no ContentObjectType of its own.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;
using Torverex.Content.Model.Animation;

namespace Torverex.OldRenderEngine.Sequencer.ContentModel
{
    /// <summary>
    /// 	This class contains the constants and utility methods to access the elements of the 
    /// 	class "SequenceItem".
    /// </summary>
    public static class SequenceItem
    {
        /// <summary>
        /// 	Contains the static singleton instance that represents the class "sequence item" within the
        /// 	type management of the content model.
        /// </summary>
        public static readonly ContentClass Class;

        // Property descriptors
        public static readonly TimePropertyDescriptor PropertyStart;
        public static readonly TimePropertyDescriptor PropertyLength;
        public static readonly TimePropertyDescriptor PropertyOffset;
        public static readonly BoolPropertyDescriptor PropertyIsEnabled;
        public static readonly ObjectRefPropertyDescriptor PropertyFadeInConfiguration;
        public static readonly ObjectRefPropertyDescriptor PropertyFadeOutConfiguration;

        /// <summary>
        /// Start and length share an upper bound of TimeSpan.FromDays(31).Ticks / 10. Thirty-one
        /// days are 26,784,000,000,000 ticks of 100 ns, so the bound is 2,678,400,000,000, which is
        /// 31 days counted in microseconds. Offset is bounded only by long.MaxValue, so an offset
        /// may exceed anything start or length can hold. The descriptors come before Class because
        /// Class lists them.
        /// </summary>
        static SequenceItem()
        {
            // Start defaults to 0, the lower end of its range.
            PropertyStart =
                new TimePropertyDescriptor(ContentObjectPropertyNames.Start, ContentObjectPropertyNames.Start,
                    ContentObjectPropertyAccess.RuntimePersistentReadWrite, 0, ContentObjectPropertyDescriptions.SeqItem_Start);

            // Length defaults to 1000000, well inside the 0 to 2,678,400,000,000 range.
            PropertyLength =
                new TimePropertyDescriptor(ContentObjectPropertyNames.Length, ContentObjectPropertyNames.Length,
                    ContentObjectPropertyAccess.RuntimePersistentReadWrite, 1000000L, ContentObjectPropertyDescriptions.SeqItem_Length);

            // Offset defaults to 0, with a range of 0 through long.MaxValue.
            PropertyOffset =
                new TimePropertyDescriptor(ContentObjectPropertyNames.SeqItem_Offset, ContentObjectPropertyNames.SeqItem_Offset,
                    ContentObjectPropertyAccess.RuntimePersistentReadWrite, 0, ContentObjectPropertyDescriptions.SeqItem_Offset);
            // Defaults to true. Like every item descriptor, it uses RuntimePersistentReadWrite
            // access and is both inspectable and marked for the timeline.
            PropertyIsEnabled = new BoolPropertyDescriptor(ContentObjectPropertyNames.IsEnabled, ContentObjectPropertyNames.IsEnabled, 
                ContentObjectPropertyAccess.RuntimePersistentReadWrite, true,ContentObjectPropertyDescriptions.SeqItem_IsEnabled);
            // Both fade configuration references take SeqFadeConfiguration.Type. Reading that
            // field here runs SeqFadeConfiguration's static initialization first, if it has not
            // run yet.
            PropertyFadeInConfiguration = new ObjectRefPropertyDescriptor(ContentObjectPropertyNames.SeqItem_FadeInConfiguration, ContentObjectPropertyNames.SeqItem_FadeInConfiguration,
                ContentObjectPropertyAccess.RuntimePersistentReadWrite, SeqFadeConfiguration.Type, ContentObjectPropertyDescriptions.SeqItem_FadeInConfiguration);
            PropertyFadeOutConfiguration = new ObjectRefPropertyDescriptor(ContentObjectPropertyNames.SeqItem_FadeOutConfiguration, ContentObjectPropertyNames.SeqItem_FadeOutConfiguration, 
                ContentObjectPropertyAccess.RuntimePersistentReadWrite, SeqFadeConfiguration.Type, ContentObjectPropertyDescriptions.SeqItem_FadeInConfiguration);
            
            // Define the content class singleton
            Class = new ContentClass(ContentObjectClassNames.SequenceItem,
                ContentObjectClassIdentifiers.SequenceItem, ContentObjectClassDescriptions.SequenceItem,
                PropertyAnimator.Class, new ContentObjectPropertyDescriptor[]
                {
                    PropertyStart.AddAttributes(new ContentObjectPropertyInspectableAttribute(),
                    new ContentObjectPropertyTimelineRepresentedAttribute(),
                    new ContentObjectPropertyValueRangeAttribute(0L, TimeSpan.FromDays(31).Ticks/10L)),
                
                    PropertyLength.AddAttributes(new ContentObjectPropertyInspectableAttribute(),
                    new ContentObjectPropertyTimelineRepresentedAttribute(),
                    new ContentObjectPropertyValueRangeAttribute(0L, TimeSpan.FromDays(31).Ticks/10L)),

                    PropertyOffset.AddAttributes(new ContentObjectPropertyInspectableAttribute(),
                    new ContentObjectPropertyTimelineRepresentedAttribute(),
                    new ContentObjectPropertyValueRangeAttribute(0L, long.MaxValue)),

                    PropertyIsEnabled.AddAttributes(new ContentObjectPropertyInspectableAttribute(),
                    new ContentObjectPropertyTimelineRepresentedAttribute()),
                    PropertyFadeInConfiguration.AddAttributes(new ContentObjectPropertyInspectableAttribute(),
                    new ContentObjectPropertyTimelineRepresentedAttribute()),
                    PropertyFadeOutConfiguration.AddAttributes(new ContentObjectPropertyInspectableAttribute(),
                    new ContentObjectPropertyTimelineRepresentedAttribute())
               }, null);
        }

 
    }
}
