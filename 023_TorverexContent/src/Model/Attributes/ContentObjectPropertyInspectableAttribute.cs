namespace Torverex.Content.Model.Attributes
{
    /// <summary>
    /// Marks a property that the inspector shows for editing.
    /// </summary>
    public sealed class ContentObjectPropertyInspectableAttribute : ContentObjectPropertyAttribute
    {
        private static readonly int AttributeTypeID = RegisterAttributeType(typeof(ContentObjectPropertyInspectableAttribute));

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
