namespace Torverex.Content.Model.Attributes
{
    /// <summary>
    /// Marks a text property that is edited over several lines.
    /// </summary>
    public sealed class ContentObjectPropertyMultiLineAttribute : ContentObjectPropertyAttribute
    {
        private static readonly int AttributeTypeID = RegisterAttributeType(typeof(ContentObjectPropertyMultiLineAttribute));

        /// <summary>
        /// An explicit static constructor makes the registration above run before the first
        /// instance is built, which the base constructor checks.
        /// </summary>
        static ContentObjectPropertyMultiLineAttribute()
        {
        }

        public ContentObjectPropertyMultiLineAttribute()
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
