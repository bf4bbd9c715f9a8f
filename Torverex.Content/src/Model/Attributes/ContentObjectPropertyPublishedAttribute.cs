namespace Torverex.Content.Model.Attributes
{
    /// <summary>
    /// Marks a property whose value is published to other parts (scripts, web UI, workflow).
    /// </summary>
    public sealed class ContentObjectPropertyPublishedAttribute : ContentObjectPropertyAttribute
    {
        private static readonly int AttributeTypeID = RegisterAttributeType(typeof(ContentObjectPropertyPublishedAttribute));

        /// <summary>
        /// An explicit static constructor makes the registration above run before the first
        /// instance is built, which the base constructor checks.
        /// </summary>
        static ContentObjectPropertyPublishedAttribute()
        {
        }

        public ContentObjectPropertyPublishedAttribute()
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
