/*
 * Describes the IFrame control for the content model. It defines a ContentClass "apc:ap_iframe"
 * derived from ApControl.Class, which adds one inspectable, fully accessible string property, url,
 * and a matching ContentObjectType.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;
using Torverex.Contracts.Internal.Content;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    public static class ApIFrame
    {
        public static readonly ContentClass Class;
        public static readonly ContentObjectType Type;
        public static readonly StringPropertyDescriptor PropertyUrl;

        static ApIFrame()
        {
            // The url defaults to an empty string rather than null.
            PropertyUrl = new StringPropertyDescriptor(
                "url", "url",
                ContentObjectPropertyAccess.FullAccess,
                "", ApDisplayNames.Url, null);

            Class = new ContentClass(
                "IFrame制御", "apc:ap_iframe",
                ApContentResources.IFrame,
                ApControl.Class,
                new ContentObjectPropertyDescriptor[]
                {
                    PropertyUrl.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute()),
                },
                null);

            // Created after Class because it reuses the class's display name and identifier.
            Type = new ContentObjectType(Class.DisplayName, Class.Identifier, Class);
        }
    }
}
