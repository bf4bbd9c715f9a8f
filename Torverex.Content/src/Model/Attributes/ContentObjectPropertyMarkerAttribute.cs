namespace Torverex.Content.Model.Attributes
{
    /// <summary>
    /// Marker attribute with no data; its presence alone carries the meaning. All instances share
    /// one registered type ID.
    /// </summary>
    internal sealed class ContentObjectPropertyMarkerAttribute : ContentObjectPropertyAttribute
    {
        /// <summary>
        /// Registered once per attribute type when the class is first used.
        /// </summary>
        private static readonly int AttributeTypeID = RegisterAttributeType(typeof(ContentObjectPropertyMarkerAttribute));

        /// <summary>
        /// Keeps the registration above ahead of the first instance, which the base constructor checks.
        /// </summary>
        static ContentObjectPropertyMarkerAttribute()
        {
        }

        public ContentObjectPropertyMarkerAttribute()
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
