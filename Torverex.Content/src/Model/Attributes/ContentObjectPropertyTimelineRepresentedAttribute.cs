namespace Torverex.Content.Model.Attributes
{
    /// <summary>
    /// Marks a property that the timeline shows on its item.
    /// </summary>
    public sealed class ContentObjectPropertyTimelineRepresentedAttribute : ContentObjectPropertyAttribute
    {
        private static readonly int AttributeTypeID = RegisterAttributeType(typeof(ContentObjectPropertyTimelineRepresentedAttribute));

        /// <summary>
        /// An explicit static constructor makes the registration above run before the first
        /// instance is built, which the base constructor checks.
        /// </summary>
        static ContentObjectPropertyTimelineRepresentedAttribute()
        {
        }

        public ContentObjectPropertyTimelineRepresentedAttribute()
        {
        }

        public static int AttributeID
        {
            get { return AttributeTypeID; }
        }

        public override int ID
        {
            get { return AttributeID; }
        }
    }
}
