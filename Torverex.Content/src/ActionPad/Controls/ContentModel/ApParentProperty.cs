/*
 * Object-reference property type targeting ApTab.Class; first access runs ApTab's static
 * constructor.
 */
using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{ 
    public static class ApParentProperty
    {
        public static readonly ObjectRefPropertyType Type = new ObjectRefPropertyType("ApParentProperty", ApTab.Class);
    }
}
