/*
 * Defines a content class for ActionPad items, and a collection property type whose entries refer
 * to objects of that class.
 */
using System;

using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    internal static class ApItems
    {
        public static readonly ContentClass Class = new ContentClass(
            "ActionPad Items", "ApItems", ControlsClassDescriptions.ApItems, null, null);
    }

    internal static class ApItemsProperty
    {
        /// <summary>
        /// Reading ApItems.Class runs that class's static initialization first, so this type is
        /// never built with a null class.
        /// </summary>
        public static readonly ObjectRefCollectionPropertyType Type = new ObjectRefCollectionPropertyType("ActionPad Items", ApItems.Class);
    }
}
