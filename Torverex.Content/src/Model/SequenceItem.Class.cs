using System;

using Torverex.Content.Model.Animation;
using Torverex.Content.Model.Attributes;
using Torverex.Contracts.Content;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Static holder of the sequence item class and its property descriptors. All fields are
    /// assigned once in the static constructor, so reading any of them runs that constructor first.
    /// </summary>
    public static class SequenceItem
    {
        #region Members

        /// <summary>
        /// The class associated with sequence item content objects.
        /// </summary>
        public static readonly ContentClass Class;

        /// <summary>
        /// Start time of item.
        /// </summary>
        public static readonly TimePropertyDescriptor PropertyStart;

        /// <summary>
        /// Length of item.
        /// </summary>
        public static readonly TimePropertyDescriptor PropertyLength;

        /// <summary>
        /// Property that indicates how far after the 
        /// beginning of the sequence item playback the item can start
        /// playing.
        /// </summary>
        public static readonly TimePropertyDescriptor PropertyOffset;

        /// <summary>
        /// Indicates whether the item is in effect during the playback of 
        /// modified sequences.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyIsEnabled;

        /// <summary>
        /// Contains a reference to the object that is used to configure the object's fade-in
        /// effect.
        /// </summary>
        public static readonly ObjectRefPropertyDescriptor PropertyFadeInConfiguration;

        /// <summary>
        /// Contains a reference to the object that is used to configure the object's fade-out
        /// effect.
        /// </summary>
        public static readonly ObjectRefPropertyDescriptor PropertyFadeOutConfiguration;

        #endregion
        #region Construction

        /// <summary>
        /// Static constructor.
        /// </summary>
        static SequenceItem()
        {
            // Descriptors are created before the attribute array below, because the array calls
            // AddAttributes on these same instances and the public fields must hold the decorated
            // descriptors.
            PropertyStart = new TimePropertyDescriptor(Resources.SequenceItem.PropertyNameStart, Resources.SequenceItem.PropertyDisplayNameStart, ContentObjectPropertyAccess.FullAccess, 0L, Resources.SequenceItem.PropertyDescriptionStart);
            // Default length is 1000000 time units, while start and offset default to zero.
            PropertyLength = new TimePropertyDescriptor(Resources.SequenceItem.PropertyNameLength, Resources.SequenceItem.PropertyDisplayNameLength, ContentObjectPropertyAccess.FullAccess, 1000000L, Resources.SequenceItem.PropertyDescriptionLength);
            PropertyOffset = new TimePropertyDescriptor(Resources.SequenceItem.PropertyNameOffset, Resources.SequenceItem.PropertyDisplayNameOffset, ContentObjectPropertyAccess.FullAccess, 0L, Resources.SequenceItem.PropertyDescriptionOffset);
            PropertyIsEnabled = new BoolPropertyDescriptor(Resources.SequenceItem.PropertyNameIsEnabled, Resources.SequenceItem.PropertyDisplayNameIsEnabled, ContentObjectPropertyAccess.FullAccess, true, Resources.SequenceItem.PropertyDescriptionIsEnabled);
            // Fade configurations start unset, so a new item has no fade-in or
            // fade-out object until one is assigned.
            PropertyFadeInConfiguration = new ObjectRefPropertyDescriptor(Resources.SequenceItem.PropertyNameFadeInConfiguration, Resources.SequenceItem.PropertyDisplayNameFadeInConfiguration, ContentObjectPropertyAccess.FullAccess, FadeConfigurationProperty.Type, Resources.SequenceItem.PropertyDescriptionFadeInConfiguration);
            PropertyFadeOutConfiguration = new ObjectRefPropertyDescriptor(Resources.SequenceItem.PropertyNameFadeOutConfiguration, Resources.SequenceItem.PropertyDisplayNameFadeOutConfiguration, ContentObjectPropertyAccess.FullAccess, FadeConfigurationProperty.Type, Resources.SequenceItem.PropertyDescriptionFadeOutConfiguration);

            // Array of property descriptors.
            var properties = new ContentObjectPropertyDescriptor[]
            {
                PropertyStart.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyTimelineRepresentedAttribute(), new ContentObjectPropertyValueRangeAttribute(0L, new TimeSpan(31, 0, 0, 0).Ticks / 10)),
                PropertyLength.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyTimelineRepresentedAttribute(), new ContentObjectPropertyValueRangeAttribute(0L, new TimeSpan(31, 0, 0, 0).Ticks / 10)),
                PropertyOffset.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyTimelineRepresentedAttribute(), new ContentObjectPropertyValueRangeAttribute(0L, long.MaxValue)),
                PropertyIsEnabled.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyTimelineRepresentedAttribute()),
                PropertyFadeInConfiguration.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyTimelineRepresentedAttribute()),
                PropertyFadeOutConfiguration.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyTimelineRepresentedAttribute())
            };

            // The class derives from PropertyAnimator.Class, so that class must be initialized
            // first; the range on start and length is 31 days in TimeSpan ticks divided by 10,
            // that is 26784000000000 / 10 = 2678400000000.
            Class = new ContentClass(
                Resources.SequenceItem.ClassName,
                Resources.SequenceItem.ClassIdentifier,
                Resources.SequenceItem.ClassDescription,
                PropertyAnimator.Class,
                properties: properties);
        }
        #endregion
    }
}
