namespace Torverex.Content.Model.Attributes
{
    /// <summary>
    /// Marks a property whose value is kept the same in all objects that share it (for example the layers of a blended effect).
    /// </summary>
    public sealed class ContentObjectPropertySynchronizedAttribute : ContentObjectPropertyAttribute
    {
        private static readonly int AttributeTypeID = RegisterAttributeType(typeof(ContentObjectPropertySynchronizedAttribute));

        /// <summary>
        /// An explicit static constructor makes the registration above run before the first
        /// instance is built, which the base constructor checks.
        /// </summary>
        static ContentObjectPropertySynchronizedAttribute()
        {
        }

        public ContentObjectPropertySynchronizedAttribute(bool isSynchronized = true)
        {
            IsSynchronized = isSynchronized;
        }

        /// <summary>Gets whether the value is kept the same.</summary>
        public bool IsSynchronized { get; }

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
