namespace Torverex.Content.Model.Attributes
{
    /// <summary>
    /// Marks a property that the inspector shows for editing.
    /// </summary>
    public sealed class ContentObjectPropertyInspectableAttribute : ContentObjectPropertyAttribute
    {
        private static readonly int AttributeTypeID = RegisterAttributeType(typeof(ContentObjectPropertyInspectableAttribute));

        /// <summary>
        /// An explicit static constructor makes the registration above run before the first
        /// instance is built, which the base constructor checks.
        /// </summary>
        static ContentObjectPropertyInspectableAttribute()
        {
        }

        public ContentObjectPropertyInspectableAttribute()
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
