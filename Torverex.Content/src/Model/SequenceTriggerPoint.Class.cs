using Torverex.Content.Model.Attributes;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Provides a representation and definition for sequence trigger points.
    /// </summary>
    public static class SequenceTriggerPoint
    {
        #region Properties

        /// <summary>
        /// The class associated with sequence trigger point content objects.
        /// </summary>
        public static readonly ContentClass Class;

        /// <summary>
        /// The content object type associated with sequence trigger point content objects.
        /// </summary>
        public static readonly ContentObjectType Type;

        /// <summary>
        /// Property for retrieving the trigger point's position.
        /// </summary>
        public static readonly TimePropertyDescriptor PropertyPosition;
        #endregion
        #region Construction

        /// <summary>
        /// Static constructor.
        /// </summary>
        static SequenceTriggerPoint()
        {
            // The property name resource is also passed as the description argument, so the
            // description shows the property name.
            PropertyPosition = new TimePropertyDescriptor(Resources.SequenceTriggerPoint.PropertyNamePosition, Resources.SequenceTriggerPoint.PropertyDisplayNamePosition, ContentObjectPropertyAccess.FullAccess, 0L, Resources.SequenceTriggerPoint.PropertyNamePosition);

            // Array of property descriptors.
            var properties = new ContentObjectPropertyDescriptor[]
            {
                PropertyPosition.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyTimelineRepresentedAttribute(), new ContentObjectPropertyValueRangeAttribute(0L, long.MaxValue))
            };

            // Unlike SequenceItem, this class is built with no base class argument.
            Class = new ContentClass(
                Resources.SequenceTriggerPoint.ClassName,
                Resources.SequenceTriggerPoint.ClassIdentifier,
                Resources.SequenceTriggerPoint.ClassDescription,
                properties: properties);

            // The type reuses the class name resource as its identifier and must be created after
            // Class, which it wraps.
            Type = new ContentObjectType(
                Resources.SequenceTriggerPoint.ContentObjectTypeName,
                Resources.SequenceTriggerPoint.ClassName,
                Class);
        }
        #endregion
    }
}
