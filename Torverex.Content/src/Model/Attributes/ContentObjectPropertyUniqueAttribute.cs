/*
 * Property attribute whose numeric ID is obtained once, in the static constructor, by registering
 * this type. Every instance then returns that same ID.
 */
namespace Torverex.Content.Model.Attributes
{
    internal class ContentObjectPropertyUniqueAttribute : ContentObjectPropertyAttribute
    {
        static ContentObjectPropertyUniqueAttribute()
        {
            AttributeID = RegisterAttributeType(typeof(ContentObjectPropertyUniqueAttribute));
        }

        public static int AttributeID { get; }

        public override int ID
        {
            get { return AttributeID; }
        }
    }
}
