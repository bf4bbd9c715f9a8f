/*
 * Describes a property that holds a ContentObjectPropertyAction and passes all settings to
 * ValueTypePropertyDescriptor, with the type always taken from
 * ContentObjectPropertyActionProperty.Type. One constructor takes a separate identifier and
 * display name, and the other takes a single name. Both make the initial value, description and
 * category optional, and both put access before initialValue when calling the base.
 */
using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls
{
    /// <summary>
    /// Descriptor wrapper for a ContentObjectPropertyAction content object property.
    /// </summary>
    internal sealed class ContentObjectPropertyActionPropertyDescriptor : ValueTypePropertyDescriptor<ContentObjectPropertyAction>
    {
        #region Construction

        public ContentObjectPropertyActionPropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access, ContentObjectPropertyAction initialValue = default(ContentObjectPropertyAction), string description = null, string category = null) 
            : base(identifier, displayName, ContentObjectPropertyActionProperty.Type, initialValue, access, description, category)
        {
        }

        public ContentObjectPropertyActionPropertyDescriptor(string name, ContentObjectPropertyAccess access, ContentObjectPropertyAction initialValue = default(ContentObjectPropertyAction), string description = null, string category = null) 
            : base(name, ContentObjectPropertyActionProperty.Type, initialValue, access, description, category)
        {
        }

        #endregion
    }
}
