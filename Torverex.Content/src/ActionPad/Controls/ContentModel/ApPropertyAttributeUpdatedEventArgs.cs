/*
 * Event data pairing a property descriptor with a property attribute; both are set once in the
 * constructor, exposed read-only and not checked for null.
 */
using Torverex.Content.Model;
using System;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
   public class ApPropertyAttributeUpdatedEventArgs : EventArgs
   {
        public ApPropertyAttributeUpdatedEventArgs(ContentObjectPropertyDescriptor descriptor, ContentObjectPropertyAttribute propertyAttribute)
        {
            Descriptor = descriptor;
            PropertyAttribute = propertyAttribute;
        }

        public ContentObjectPropertyDescriptor Descriptor { get; }
        public ContentObjectPropertyAttribute PropertyAttribute { get; }
    }
}
