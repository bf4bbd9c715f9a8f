namespace Torverex.Content.Model.Attributes
{
    /// <summary>
    /// Marks a property whose value is published to other parts (scripts, web UI, workflow).
    /// </summary>
    public sealed class ContentObjectPropertyPublishedAttribute : ContentObjectPropertyAttribute
    {
        private static readonly int AttributeTypeID = RegisterAttributeType(typeof(ContentObjectPropertyPublishedAttribute));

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
