/*
 * Event data pairing a property descriptor with an untyped object value; both are fixed at
 * construction and not checked for null.
 */
using Torverex.Content.Model;
using System;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    public class ApPropertyUpdatedEventArgs : EventArgs
    {
        public ApPropertyUpdatedEventArgs(ContentObjectPropertyDescriptor descriptor, object value)
        {
            Descriptor = descriptor;
            Value = value;
        }

        public ContentObjectPropertyDescriptor Descriptor { get; }
        public object Value { get; }
    }
}
