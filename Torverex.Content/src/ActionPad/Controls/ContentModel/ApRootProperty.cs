/*
 * Object-reference property type targeting ApContent.Class; first access runs ApContent's type
 * initialization.
 */
using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{ 
    public static class ApRootProperty
    {
        public static readonly ObjectRefPropertyType Type = new ObjectRefPropertyType("ApRootProperty", ApContent.Class);
    }
}
